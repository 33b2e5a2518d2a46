namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Builds the SQL statements of one entity; each database gets its own implementation.
	/// </summary>
	internal abstract class SqlBuilder
	{
		protected VaultEntity _entity;

		/// <summary>
		/// The entity whose fields, where list and key the queries are built from.
		/// </summary>
		public VaultEntity Entity
		{
			get { return _entity; }
			set { _entity = value; }
		}

		public abstract string GetSaveQuery();

		public abstract string GetFindQuery();

		public abstract string GetDeleteQuery();
	}
}
