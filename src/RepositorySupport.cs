/*
 * Resolves database IDs for the current machine and user. Clients are looked up by name and
 * inserted if missing, while user lookups go to RepositoryUser.
 */
using System.Net;

using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
	internal class RepositorySupport 
	{
		public static int GetClientID(VaultConnection cn)
		{
			return GetClientID(cn, Dns.GetHostName());
		}

		public static int GetClientID(VaultConnection cn, string name)
		{
			ClientEntity entity = ClientEntity.Create(cn);
			entity.Name = name;
			// A Find result of int.MinValue means no client has this name, so a new row is saved
			// and its ClientID is read back; a failed save throws VaultException.
			if (entity.Find(ClientEntity.Field.Name) == int.MinValue)
			{
				if (entity.Save() == int.MinValue)
					throw new VaultException(Resources.ErrorClientNotSaved);
			}

			return entity.ClientID;
		}

		public static int GetUserID(VaultConnection cn)
		{
			return RepositoryUser.GetCurrentUser(cn).Entity.UserID;
		}

		public static int GetUserID(VaultConnection cn, string domainUserName, string userName, string userPrincipalName, string displayName)
		{
			return RepositoryUser.GetUser(cn, domainUserName, userName, userPrincipalName, displayName).Entity.UserID;
		}
	}
}
