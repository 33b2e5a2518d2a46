// Stand-in for SQL Server: a command whose T-SQL is rewritten into SQLite's dialect before it runs.
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
	/// <summary>
	/// Rewrites only the T-SQL the vault sends: the dbo. prefix, N'..' strings, 0x.. binary literals,
	/// 'True'/'False' for bit columns, SELECT @@Identity, IDENTITY and (MAX) columns, SET IDENTITY_INSERT.
	/// </summary>
	public sealed class SqlServerCommand : DbCommand
	{
		private static readonly Regex Literal = new Regex("N?'(?:[^']|'')*'");
		private static readonly Regex Dbo = new Regex(@"\bdbo\.", RegexOptions.IgnoreCase);
		private static readonly Regex Identity = new Regex(@"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);
		private static readonly Regex Max = new Regex(@"\(\s*MAX\s*\)", RegexOptions.IgnoreCase);
		private static readonly Regex Binary = new Regex(@"\b0x([0-9a-fA-F]*)");
		private static readonly Regex LastIdentity = new Regex(@"\bSELECT\s+@@Identity\b", RegexOptions.IgnoreCase);
		private static readonly Regex IdentityInsert = new Regex(@"\bSET\s+IDENTITY_INSERT\s+\S+\s+(ON|OFF)\s*;?", RegexOptions.IgnoreCase);

		private SqlServerConnection _connection;
		private SqliteCommand _inner = new SqliteCommand();
		private string _commandText;

		public SqlServerCommand(SqlServerConnection connection)
		{
			_connection = connection;
		}

		public override string CommandText
		{
			get { return _commandText; }
			set { _commandText = value; }
		}

		public override int CommandTimeout
		{
			get { return _inner.CommandTimeout; }
			set { _inner.CommandTimeout = value; }
		}

		public override CommandType CommandType
		{
			get { return _inner.CommandType; }
			set { _inner.CommandType = value; }
		}

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource
		{
			get { return _inner.UpdatedRowSource; }
			set { _inner.UpdatedRowSource = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return _connection; }
			set { _connection = (SqlServerConnection)value; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return _inner.Parameters; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return _inner.Transaction; }
			set { _inner.Transaction = (SqliteTransaction)value; }
		}

		public override void Cancel()
		{
			_inner.Cancel();
		}

		/// <summary>
		/// Does nothing in this stub, unlike SqlCommand.Prepare, which creates a prepared version
		/// of the command on the server.
		/// </summary>
		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return _inner.CreateParameter();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return Prepared().ExecuteReader(behavior);
		}

		public override int ExecuteNonQuery()
		{
			return Prepared().ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			return Prepared().ExecuteScalar();
		}

		/// <summary>
		/// SQL Server runs the text as given, but this stub hands SQLite a rewritten copy on each
		/// execution, so CommandText still reads back the unrewritten T-SQL.
		/// </summary>
		private SqliteCommand Prepared()
		{
			_inner.Connection = _connection.Inner;
			_inner.CommandText = Rewrite(_commandText);
			return _inner;
		}

		/// <summary>
		/// Rewrites the code between string literals; literals keep their text, but N is dropped and
		/// an unprefixed 'True' or 'False' (a bit value) becomes 1 or 0.
		/// </summary>
		internal static string Rewrite(string sql)
		{
			StringBuilder sb = new StringBuilder();
			int start = 0;
			foreach (Match literal in Literal.Matches(sql))
			{
				sb.Append(RewriteCode(sql.Substring(start, literal.Index - start)));
				string text = literal.Value.TrimStart('N');
				if (literal.Value[0] != 'N' && (text == "'True'" || text == "'False'"))
				{
					text = text == "'True'" ? "1" : "0";
				}
				sb.Append(text);
				start = literal.Index + literal.Length;
			}
			sb.Append(RewriteCode(sql.Substring(start)));
			return sb.ToString();
		}

		private static string RewriteCode(string code)
		{
			code = Dbo.Replace(code, "");
			code = Identity.Replace(code, "INTEGER");
			code = Max.Replace(code, "");
			code = IdentityInsert.Replace(code, "");
			code = LastIdentity.Replace(code, "; SELECT last_insert_rowid()");
			return Binary.Replace(code, delegate(Match m)
			{
				string hex = m.Groups[1].Value;
				return "X'" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'";
			});
		}
	}
}
