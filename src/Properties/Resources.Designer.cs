namespace Seagull.Librarian.Core.Properties
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.Resources;

	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					resourceMan = new ResourceManager("Seagull.Librarian.Core.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		///   Looks up a localized string similar to The action could not be saved.
		/// </summary>
		internal static string ErrorActionNotSaved
		{
			get { return ResourceManager.GetString("ErrorActionNotSaved", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The client could not be saved.
		/// </summary>
		internal static string ErrorClientNotSaved
		{
			get { return ResourceManager.GetString("ErrorClientNotSaved", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The folder {0} is not empty.
		/// </summary>
		internal static string ErrorDirectoryNotEmpty
		{
			get { return ResourceManager.GetString("ErrorDirectoryNotEmpty", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} is not a vault path of the form root:/folder/file.
		/// </summary>
		internal static string ErrorInvalidPath
		{
			get { return ResourceManager.GetString("ErrorInvalidPath", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} is locked by another user.
		/// </summary>
		internal static string ErrorItemLocked
		{
			get { return ResourceManager.GetString("ErrorItemLocked", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} is not in draft.
		/// </summary>
		internal static string ErrorNotInDraft
		{
			get { return ResourceManager.GetString("ErrorNotInDraft", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} was not found in the vault.
		/// </summary>
		internal static string ErrorPathNotFound
		{
			get { return ResourceManager.GetString("ErrorPathNotFound", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The requested revision was not found.
		/// </summary>
		internal static string ErrorRevisionNotFound
		{
			get { return ResourceManager.GetString("ErrorRevisionNotFound", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The user {0} could not be saved.
		/// </summary>
		internal static string ErrorUserNotSaved
		{
			get { return ResourceManager.GetString("ErrorUserNotSaved", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to A vault can only be restored into an empty vault.
		/// </summary>
		internal static string ErrorVaultNotEmpty
		{
			get { return ResourceManager.GetString("ErrorVaultNotEmpty", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The current user is not permitted to do this.
		/// </summary>
		internal static string ErrorPermissionDenied
		{
			get { return ResourceManager.GetString("ErrorPermissionDenied", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Unpublished
		/// </summary>
		internal static string StateUnpublished
		{
			get { return ResourceManager.GetString("StateUnpublished", resourceCulture); }
		}

		internal static Icon check
		{
			get { return (Icon)ResourceManager.GetObject("check", resourceCulture); }
		}

		internal static Icon DirectoryIcon
		{
			get { return (Icon)ResourceManager.GetObject("DirectoryIcon", resourceCulture); }
		}

		internal static Icon DirectorySelectedIcon
		{
			get { return (Icon)ResourceManager.GetObject("DirectorySelectedIcon", resourceCulture); }
		}

		internal static Icon DriveIcon
		{
			get { return (Icon)ResourceManager.GetObject("DriveIcon", resourceCulture); }
		}

		internal static Icon FileIcon
		{
			get { return (Icon)ResourceManager.GetObject("FileIcon", resourceCulture); }
		}

		internal static Icon LockedIcon
		{
			get { return (Icon)ResourceManager.GetObject("LockedIcon", resourceCulture); }
		}
	}
}
