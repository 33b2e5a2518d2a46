using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Text;
using Seagull.Librarian.Core.DataAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seagull.Librarian.Core.Tests
{
	/// <summary>
	/// Makes the database that App.config names anew from src/'s schema.
	/// </summary>
	static class TestDatabase
	{
		public static void Create()
		{
			ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[VaultConnection.ConnectionStringName];
			File.Delete(new DbConnectionStringBuilder { ConnectionString = settings.ConnectionString }["Data Source"].ToString());
			using (DbConnection cn = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection())
			{
				cn.ConnectionString = settings.ConnectionString;
				cn.Open();
				DbCommand command = cn.CreateCommand();
				command.CommandText = File.ReadAllText("Schema.sql");
				command.ExecuteNonQuery();
			}
		}

		public static VaultConnection Connect()
		{
			Create();
			return new VaultConnection();
		}

		public static VaultItem Content(string text)
		{
			VaultItem item = new VaultItem();
			item[VaultItem.Property.Bytes] = Encoding.UTF8.GetBytes(text);
			return item;
		}

		/// <summary>
		/// Gets a file of the vault to disk and reads it back.
		/// </summary>
		public static string Read(Vault vault, string path, VaultItem criteria)
		{
			vault.Get(path, "got.txt", criteria);
			return File.ReadAllText("got.txt");
		}

		/// <summary>
		/// A vault connected to a new database, holding the folder "vault:/docs".
		/// </summary>
		public static Vault Vault()
		{
			Create();
			Vault vault = new Vault();
			vault.Connect();
			vault.MakeDirectory("vault:/");
			vault.MakeDirectory("vault:/docs");
			return vault;
		}
	}
}
