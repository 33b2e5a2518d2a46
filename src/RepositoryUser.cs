using System.Security.Principal;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
	internal class RepositoryUser
	{
		VaultConnection _cn;
		UserEntity _entity;
		bool _isAdmin;

		public UserEntity Entity { get { return _entity; } }
		public bool IsAdministrator { get { return _isAdmin; } }

		private RepositoryUser(VaultConnection cn)
		{
			_cn = cn;
			_entity = GenericEntity<UserEntity>.Create(cn);
		}
		
		public static RepositoryUser GetCurrentUser(VaultConnection cn)
		{
			// get the current windows user and let it throw if this can't be done
			using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
			{
				WindowsPrincipal principal = new WindowsPrincipal(identity);

				RepositoryUser user = GetUser(cn, identity.Name, 
												Utility.GetUserName(), 
												Utility.GetUserPrincipalName(), 
												Utility.GetDisplayName());

				// Admin status comes from the Windows built-in Administrators role, not from the
				// vault tables.
				user._isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
				return user;
			}
		}

		/// <summary>
		/// Gets or creates a RepositoryUser from the unique user name.
		/// </summary>
		/// <param name="cn"></param>
		/// <param name="domainUserName"></param>
		/// <param name="userName"></param>
		/// <param name="userPrincipalName"></param>
		/// <param name="displayName"></param>
		/// <returns></returns>
		public static RepositoryUser GetUser(VaultConnection cn, 
												string domainUserName, 
												string userName,
												string userPrincipalName,
												string displayName)
		{
			RepositoryUser ru = new RepositoryUser(cn);

			// search on the unique name
			ru.Entity.DomainUserName = domainUserName;
			// The other names are set before the lookup so that a newly saved row carries them.
			// They play no part in the search.
			ru.Entity.UserName = userName;
			ru.Entity.UserPrincipalName = userPrincipalName;
			ru.Entity.DisplayName = displayName;
			// Find returns int.MinValue when no row matches on DomainUserName, and only then is
			// the row saved. A save that also returns int.MinValue throws.
			if (ru.Entity.Find(UserEntity.Field.DomainUserName) == int.MinValue &&
					ru.Entity.Save() == int.MinValue)
			{
				throw new VaultException(
					string.Format(Resources.ErrorUserNotSaved, domainUserName));
			}
			return ru;
		}
	}
}
