using System.Security;
using Seagull.Librarian.Core;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Security
{
	/// <summary>
	/// The permissions a caller may be asked for.
	/// </summary>
	internal enum LibrarianSecurityPermissionType
	{
		RunTime,
	}

	/// <summary>
	/// Run-time permission checks; with validation off every check passes, with it on the current
	/// user must be an administrator, but for opening a revision in a published state.
	/// </summary>
	internal static class SecuritySupport
	{
		private static bool _validationEnabled;

		public static bool ValidationEnabled
		{
			get { return _validationEnabled; }
			set { _validationEnabled = value; }
		}

		public static void ValidatePermission(LibrarianSecurityPermissionType type)
		{
			if (_validationEnabled && !RepositoryUser.GetCurrentUser(Repository.Connection).IsAdministrator)
			{
				throw new SecurityException(Resources.ErrorPermissionDenied);
			}
		}

		public static void ValidateOpenPermission(RepositoryRevision revision)
		{
			if (_validationEnabled && !WorkflowSupport.IsStatePublished(revision.State) &&
				!RepositoryUser.GetCurrentUser(revision.Entity.Connection).IsAdministrator)
			{
				throw new SecurityException(Resources.ErrorPermissionDenied);
			}
		}
	}
}
