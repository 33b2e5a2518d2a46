using System.Configuration;
using System.Data.Common;
using System.IO;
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
	}
}
