// Stand-in for SQL Server: an ADO.NET provider that hands the project's T-SQL on to SQLite
// (Mono.Data.Sqlite). Register it in DbProviderFactories under the invariant name Stubs.SqlServer.
using System.Data.Common;

namespace Stubs.SqlServer
{
	/// <summary>
	/// Creates the stand-in's connections and commands.
	/// </summary>
	public sealed class SqlServerFactory : DbProviderFactory
	{
		public static readonly SqlServerFactory Instance = new SqlServerFactory();

		public override DbConnection CreateConnection()
		{
			return new SqlServerConnection();
		}

		public override DbCommand CreateCommand()
		{
			return new SqlServerCommand(null);
		}
	}
}
