// Stand-in for SQL Server: a connection to a SQLite file named by the connection string's Data Source.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
	/// <summary>
	/// Wraps a SQLite connection; the commands it creates rewrite T-SQL for SQLite.
	/// </summary>
	public sealed class SqlServerConnection : DbConnection
	{
		private SqliteConnection _inner = new SqliteConnection();

		internal SqliteConnection Inner
		{
			get { return _inner; }
		}

		public override string ConnectionString
		{
			get { return _inner.ConnectionString; }
			set { _inner.ConnectionString = value; }
		}

		public override string Database
		{
			get { return _inner.Database; }
		}

		public override string DataSource
		{
			get { return _inner.DataSource; }
		}

		public override string ServerVersion
		{
			get { return _inner.ServerVersion; }
		}

		public override ConnectionState State
		{
			get { return _inner.State; }
		}

		public override void ChangeDatabase(string databaseName)
		{
			_inner.ChangeDatabase(databaseName);
		}

		public override void Open()
		{
			_inner.Open();
		}

		public override void Close()
		{
			_inner.Close();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return _inner.BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			return new SqlServerCommand(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
