using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Globalization;
using System.Reflection;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Opens the vault database named in the host program's config file and maps entities to its rows;
	/// every statement comes from SqlBuilderSql.
	/// </summary>
	internal class VaultConnection
	{
		/// <summary>
		/// Name of the connectionStrings entry, with its providerName, that holds the vault database.
		/// </summary>
		public const string ConnectionStringName = "Vault";

		private DbConnection _dbConnection;
		private EntityJanitor _janitor;

		public VaultConnection()
		{
			ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionStringName];
			_dbConnection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
			_dbConnection.ConnectionString = settings.ConnectionString;
			_dbConnection.Open();

			// users, clients and previews are shared rows that a delete may leave orphaned
			_janitor = new EntityJanitor(this);
			_janitor.RegisterForCleanup(typeof(UserEntity));
			_janitor.RegisterForCleanup(typeof(ClientEntity));
			_janitor.RegisterForCleanup(typeof(ItemPreviewEntity));
		}

		public DbConnection DbConnection
		{
			get { return _dbConnection; }
		}

		/// <summary>
		/// Tracks this connection's deletes; its Cleanup removes the rows they left orphaned.
		/// </summary>
		public EntityJanitor Janitor
		{
			get { return _janitor; }
		}

		/// <summary>
		/// Inserts an entity with an unset key, else updates it; returns its ID, or int.MinValue when
		/// the save failed.
		/// </summary>
		public int Save(VaultEntity entity)
		{
			bool insert = (entity.ID == int.MinValue);
			try
			{
				using (DbCommand command = CreateCommand(GetBuilder(entity).GetSaveQuery()))
				{
					if (insert)
					{
						entity.ID = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
					}
					else if (command.ExecuteNonQuery() == 0)
					{
						return int.MinValue;
					}
				}
			}
			catch (DbException)
			{
				return int.MinValue;
			}
			return entity.ID;
		}

		/// <summary>
		/// Deletes the rows matching the entity's where fields and registers the delete with the janitor.
		/// </summary>
		public int Delete(VaultEntity entity)
		{
			_janitor.RegisterDeleted(entity);
			using (DbCommand command = CreateCommand(GetBuilder(entity).GetDeleteQuery()))
			{
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns a new entity of the same type for every row matching the entity's where fields.
		/// </summary>
		public List<VaultEntity> FindAll(VaultEntity entity)
		{
			List<VaultEntity> list = new List<VaultEntity>();
			using (DbCommand command = CreateCommand(GetBuilder(entity).GetFindQuery()))
			using (DbDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					VaultEntity found = (VaultEntity)Activator.CreateInstance(entity.GetType());
					found.Connection = this;
					Fill(found, reader);
					list.Add(found);
				}
			}
			return list;
		}

		public List<T> FindAll<T>(T entity) where T : VaultEntity
		{
			return FindAll((VaultEntity)entity).ConvertAll(delegate(VaultEntity found) { return (T)found; });
		}

		/// <summary>
		/// Fills the entity from the first row matching its where fields; returns its ID, or
		/// int.MinValue and leaves it unchanged when no row matches.
		/// </summary>
		public int Find<T>(T entity) where T : VaultEntity
		{
			using (DbCommand command = CreateCommand(GetBuilder(entity).GetFindQuery()))
			using (DbDataReader reader = command.ExecuteReader())
			{
				if (!reader.Read())
				{
					return int.MinValue;
				}
				Fill(entity, reader);
			}
			return entity.ID;
		}

		/// <summary>
		/// Returns the entity with the given primary key, or null.
		/// </summary>
		public T FindByID<T>(int id) where T : VaultEntity, new()
		{
			T entity = new T();
			entity.Connection = this;
			entity.ID = id;
			entity.SelectForWhere(entity.PrimaryKey.Name);
			return (Find(entity) == int.MinValue) ? null : entity;
		}

		public bool DeleteByID<T>(int id) where T : VaultEntity, new()
		{
			T entity = FindByID<T>(id);
			return entity != null && entity.Delete(entity.PrimaryKey.Name) > 0;
		}

		private SqlBuilder GetBuilder(VaultEntity entity)
		{
			SqlBuilder builder = new SqlBuilderSql();
			builder.Entity = entity;
			return builder;
		}

		private DbCommand CreateCommand(string sql)
		{
			DbCommand command = _dbConnection.CreateCommand();
			command.CommandText = sql;
			return command;
		}

		/// <summary>
		/// Copies a row's columns into the properties of the same name, converted to their types.
		/// </summary>
		private static void Fill(VaultEntity entity, DbDataReader reader)
		{
			for (int i = 0; i < reader.FieldCount; i++)
			{
				PropertyInfo pi;
				if (entity.FieldInfoByName.TryGetValue(reader.GetName(i), out pi))
				{
					object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
					if (value != null && !(value is byte[]))
					{
						Type type = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
						value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
					}
					pi.SetValue(entity, value, null);
				}
			}
		}
	}
}
