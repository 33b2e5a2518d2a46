/*
 * Maps rows of the LibClients table to typed properties, with ClientID as the primary key. Lookups
 * and saves come from the generic entity base, which works through the connection each instance
 * holds.
 */
namespace Seagull.Librarian.Core.DataAccess
{
	[VaultTable("LibClients")]
	class ClientEntity : GenericEntity<ClientEntity>
	{
		int _clientID;
		string _domain;
		string _ipAddress;
		string _name;
		string _workgroup;

		[VaultPrimaryKey]
		public int ClientID
		{
			get { return _clientID; }
			set { _clientID = value; }
		}

		public string Domain
		{
			get { return _domain; }
			set { _domain = value; }
		}

		public string IPAddress
		{
			get { return _ipAddress; }
			set { _ipAddress = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Workgroup
		{
			get { return _workgroup; }
			set { _workgroup = value; }
		}

		/// <summary>
		/// Column-name constants to pass to Find, FindAll, Delete or SelectForWhere, which look
		/// them up by property name.
		/// </summary>
		public class Field
		{
			public const string ClientID = "ClientID";
			public const string Domain = "Domain";
			public const string IPAddress = "IPAddress";
			public const string Name = "Name";
			public const string Workgroup = "Workgroup";
		}
	}
}
