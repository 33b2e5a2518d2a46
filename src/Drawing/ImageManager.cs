/*
 * Supplies shared UI icons from one instance built in the static constructor: eight built-in
 * resource icons, plus icons the Windows shell reports for file extensions. Each icon added goes
 * into parallel lists and both ImageLists at the same position, so one index selects the original,
 * small, large and menu form of the same picture. GetIconIndex turns an extension into that index.
 * It adds the shell icon on first request and caches the result under a lock that GetMenuImage
 * also takes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Seagull.Librarian.Core.Properties;
using System.Runtime.InteropServices;

namespace Seagull.Librarian.Core.Drawing
{
	public sealed class ImageManager
	{
		/// <summary>
		/// Used with SHGFI_USEFILEATTRIBUTES below, so the path passed only needs an extension and
		/// no file on disk is read; the icon handle comes back in the hIcon field.
		/// </summary>
		[DllImport("shell32.dll")]
		public static extern IntPtr SHGetFileInfo(string pszPath,
													uint dwFileAttributes,
													ref SHFILEINFO psfi,
													uint cbSizeFileInfo,
													uint uFlags);

		[DllImport("User32.dll")]
		public static extern int DestroyIcon(IntPtr hIcon);

		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public IntPtr iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		};

		private const uint SHGFI_ICON = 0x000000100;     // get icon
		/// <summary>
		/// Zero, so leaving out SHGFI_SMALLICON asks for the large icon, which the second shell
		/// query relies on.
		/// </summary>
		private const uint SHGFI_LARGEICON = 0x000000000;    // get large icon
		private const uint SHGFI_SMALLICON = 0x000000001;    // get small icon

		private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
		private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

		/// <summary>
		/// Indexes of the built-in icons; each value is the position at which the constructor adds
		/// that icon, so reordering either side changes which picture an index shows.
		/// </summary>
		public class Images
		{
			public const int Directory = 0;
			public const int DirectorySelected = 1;
			public const int DirectoryDeleted = 2;
			public const int DirectorySelectedAndDeleted = 3;
			public const int File = 4;
			public const int LockedFile = 5;
			public const int Drive = 6;
			public const int Check = 7;
		}

		#region Singleton Pattern

		private static readonly ImageManager instance;

		static ImageManager()
		{
			instance = new ImageManager();
		}

		public static ImageList LargeImageList
		{
			get { return instance._largeImageList; }
		}

		public static ImageList SmallImageList
		{
			get { return instance._smallImageList; }
		}

		public static Icon GetIcon(int iconIndex)
		{
			return instance._icons[iconIndex];
		}

		public static Icon GetLargeIcon(int iconIndex)
		{
			return instance._largeIcons[iconIndex];
		}

		public static Icon GetSmallIcon(int iconIndex)
		{
			return instance._smallIcons[iconIndex];
		}

		public static Image GetMenuImage(int iconIndex)
		{
			// Menu bitmaps are created on first request and cached; the slot was reserved as null
			// when the icon was added. The lock is the one GetIconIndex takes while it adds icons.
			lock (instance._icons)
			{
				if (instance._menuImages[iconIndex] == null)
				{
					Icon icon = ImageManager.GetSmallIcon(iconIndex);
					instance._menuImages[iconIndex] = icon.ToBitmap();
				}

				return instance._menuImages[iconIndex];
			}
		}

		#endregion Singleton Pattern

		private List<Icon> _icons = new List<Icon>();

		private List<Icon> _largeIcons = new List<Icon>();
		private List<Icon> _smallIcons = new List<Icon>();
		private List<Image> _menuImages = new List<Image>();
		/// <summary>
		/// Maps each extension already looked up to its icon index, including lookups that failed
		/// and fell back to the default; case is ignored, so ".TXT" and ".txt" share one entry.
		/// </summary>
		private Dictionary<string, int> _extensions = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		private ImageList _largeImageList;
		private ImageList _smallImageList;

		private ImageManager()
		{
			// set image lists
			this._largeImageList = new ImageList();
			// These sizes are also the sizes AddIcon(Icon) resizes built-in icons to, so they must
			// be set before any icon is added.
			this._largeImageList.ImageSize = new Size(32, 32);
			this._largeImageList.ColorDepth = ColorDepth.Depth32Bit;
			this._smallImageList = new ImageList();
			this._smallImageList.ImageSize = new Size(16, 16);
			this._smallImageList.ColorDepth = ColorDepth.Depth32Bit;

			// load resource icons
			Icon deleted = ImageUtility.CreateDimmedIcon(Properties.Resources.DirectoryIcon);
			// The deleted directory states use dimmed copies of the two directory icons, filling
			// slots 2 and 3.
			Icon selectedAndDeleted = ImageUtility.CreateDimmedIcon(Properties.Resources.DirectorySelectedIcon);

			AddIcon(Properties.Resources.DirectoryIcon);
			AddIcon(Properties.Resources.DirectorySelectedIcon);
			AddIcon(deleted);
			AddIcon(selectedAndDeleted);
			AddIcon(Properties.Resources.FileIcon);
			AddIcon(Properties.Resources.LockedIcon);
			AddIcon(Properties.Resources.DriveIcon);
			AddIcon(Properties.Resources.check);
		}

		private void AddIcon(Icon icon)
		{
			_icons.Add(icon);
			AddIcon(new Icon(icon, this._smallImageList.ImageSize), new Icon(icon, this._largeImageList.ImageSize));
		}

		private void AddIcon(Icon smallIcon, Icon largeIcon)
		{
			_largeIcons.Add(largeIcon);
			_smallIcons.Add(smallIcon);
			// GetMenuImage fills this slot later; the null keeps _menuImages the same length as
			// the icon lists.
			_menuImages.Add(null);
			this._largeImageList.Images.Add(largeIcon);
			this._smallImageList.Images.Add(smallIcon);
		}

		/// <summary>
		/// Returns the new index, or defaultIndex if the shell lookup throws, and records either in
		/// _extensions so a failed extension is not retried. For example, the first extension added
		/// after the eight built-ins gets index 8.
		/// </summary>
		private int AddIcon(string fileExtension, int defaultIndex)
		{
			int ret = defaultIndex;

			try
			{
				SHFILEINFO shfi = new SHFILEINFO();

				// small icon
				uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_SMALLICON;

				SHGetFileInfo(fileExtension, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
				// The clone is taken before DestroyIcon so the kept Icon does not depend on the
				// released native handle.
				Icon small = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
				DestroyIcon(shfi.hIcon);

				// large icon
				flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES;

				SHGetFileInfo(fileExtension, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
				Icon large = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
				DestroyIcon(shfi.hIcon);

				// Now add it to our collection
				_icons.Add(large);
				// For shell icons the large one also serves as the icon GetIcon returns; the lists
				// change only after both clones succeed, so a throw above adds nothing to them.
				AddIcon(small, large);

				ret = _icons.Count - 1;
			}
			catch (Exception)
			{
				// bad icon - not a problem - use default icon
			}

			_extensions[fileExtension] = ret;
			return ret;
		}

		/// <summary>
		/// existed is also true when an earlier lookup failed and stored defaultIndex; the lock
		/// covers both the check and the add, so two callers cannot add the same extension twice.
		/// </summary>
		public static int GetIconIndex(string fileExtension, int defaultIndex, out bool existed)
		{
			int ret;

			lock (instance._icons)
			{
				existed = instance._extensions.TryGetValue(fileExtension, out ret);

				if (!existed)
				{
					// go get it
					ret = instance.AddIcon(fileExtension, defaultIndex);
				}
			}
			return ret;
		}
	}
}
