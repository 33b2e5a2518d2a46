/*
 * Gives database entities a shared base. Per-type metadata (table name, fields, primary and
 * foreign keys) is built once by reflection and cached in a static dictionary. Each instance holds
 * a connection and a list of properties chosen for a where clause. Query methods fill that list
 * from field names, then pass the entity itself to the connection. The generic subclass binds the
 * entity type so that finds return typed results. Entities are meant to be made through Create or
 * Initialize, so that the key and integer foreign keys start at the int.MinValue sentinel.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seagull.Librarian.Core.DataAccess
{
	abstract class VaultEntity
	{
		#region Properties

		#region Reflection Helpers

		/// <summary>
		/// Filled on the first read of EntityTypes and kept for the life of the process.
		/// </summary>
		static private Type[] _entityTypes = null;

		[VaultNonField]
		static public Type[] EntityTypes
		{
			get 
			{
				if (_entityTypes == null)
				{
					List<Type> types = new List<Type>();

					Module m = Assembly.GetExecutingAssembly().GetModules()[0];
					// FilterTypeName with "*" matches every type name, so the subclass and
					// abstract checks alone decide what is kept; abstract bases such as
					// GenericEntity are skipped.
					foreach (Type t in m.FindTypes(Module.FilterTypeName, "*"))
					{
						if (t.IsSubclassOf(typeof(VaultEntity)) && !t.IsAbstract)
						{
							types.Add(t);
						}
					}

					_entityTypes = types.ToArray();
				}

				return _entityTypes; 
			}
		}

		/// <summary>
		/// Shared by all instances and all types; InitializeInfo adds at most one entry per entity
		/// type.
		/// </summary>
		static private Dictionary<Type, VaultEntityInfo> _entityInfoByType = new Dictionary<Type, VaultEntityInfo>();

		[VaultNonField]
		static public Dictionary<Type, VaultEntityInfo> InfoByEntity
		{
			get { return _entityInfoByType; }
		}

		static public void InitializeInfo(Type entityType)
		{
			// Without this guard, a repeated call for the same type would make Dictionary.Add
			// throw on the duplicate key.
			if (!_entityInfoByType.ContainsKey(entityType))
			{
				_entityInfoByType.Add(entityType, new VaultEntityInfo(entityType));
			}
		}

		VaultConnection _connection;
		VaultEntityInfo _entityInfo;

		[VaultNonField]
		public PropertyInfo[] FieldInfo
		{
			get { return EntityInfo.Fields; }
		}

		[VaultNonField]
		public Dictionary<string, PropertyInfo> FieldInfoByName
		{
			get { return EntityInfo.FieldsByName; }
		}

		[VaultNonField]
		public int ID
		{
			// Reads the primary-key property by reflection. The cast requires that property to be
			// an int, and Initialize sets it to int.MinValue to mark a row not yet saved.
			get { return (int)PrimaryKey.GetValue(this, null); }
			set { PrimaryKey.SetValue(this, value, null); }
		}

		[VaultNonField]
		public PropertyInfo PrimaryKey
		{
			get { return EntityInfo.PrimaryKey; }
		}

		[VaultNonField]
		public Dictionary<PropertyInfo, Type> ForeignKeys
		{
			get { return EntityInfo.ForeignKeys; }
		}

		#endregion

		[VaultNonField]
		public string TableName
		{
			get { return EntityInfo.TableName; }
		}

		[VaultNonField]
		public VaultConnection Connection
		{
			get { return _connection; }
			set { _connection = value; }
		}

		[VaultNonField]
		protected VaultEntityInfo EntityInfo
		{
			get
			{
				// Uses the runtime type, so a ClientEntity reached through a base reference still
				// gets ClientEntity's table and fields.
				if (_entityInfo == null)
				{
					Type entityType = this.GetType();
					InitializeInfo(entityType);

					_entityInfo = _entityInfoByType[entityType];
				}

				return _entityInfo;
			}
		}

		List<PropertyInfo> _selectedForWhere = new List<PropertyInfo>();
		[VaultNonField]
		public List<PropertyInfo> SelectedForWhere
		{
			get { return _selectedForWhere; }
		}

		#endregion

		#region Methods

		public int Save()
		{
			return Connection.Save(this);
		}
		
		public int Delete(params string[] whereFields)
		{
			if (whereFields == null || whereFields.Length == 0)
				return 0;  // in case they pass something like null for no where fields, we will not do a delete all!

			// Only the named fields form the filter, replacing any earlier selection.
			this.SelectForWhere(whereFields);
			return Connection.Delete(this);
		}

		public T FindOwner<T>(string foreignKey) where T : VaultEntity, new()
		{
			// When the foreign-key property holds null, the result stays default(T), which is null
			// for these reference types.
			T objout = default(T);

			// The indexer throws KeyNotFoundException if foreignKey is not a field name of this
			// entity.
			PropertyInfo pi = this.EntityInfo.FieldsByName[foreignKey];
			object o = pi.GetValue(this, null);

			if (o != null)
			{
				objout = Connection.FindByID<T>((int)o);
			}

			return objout;
		}

		public List<T> FindAssociated<T>(string foreignKey) where T : VaultEntity, new()
		{
			// A fresh T serves as the query template: its foreign-key field is set to this
			// entity's ID and made the only where field, then FindAll runs on it.
			T obj = new T();
			obj.Connection = this.Connection;
			obj.Initialize();

			PropertyInfo pi = obj.EntityInfo.FieldsByName[foreignKey];
			pi.SetValue(obj, this.ID, null);

			obj.SelectForWhere(foreignKey);

			List<T> list = Connection.FindAll<T>(obj);
			return list;
		}

		public void SelectForWhere(params string[] whereFields)
		{
			// Each call replaces the selection. An unknown name throws from the dictionary
			// indexer, leaving the list holding only the fields added before it.
			this.SelectedForWhere.Clear();

			foreach (string whereField in whereFields)
			{
				PropertyInfo pi = FieldInfoByName[whereField];
				SelectedForWhere.Add(pi);
			}
		}

		public void Initialize()
		{
			// Resets to the unsaved state: no where fields, and the primary key and every int
			// foreign key at int.MinValue. RepositorySupport and RepositoryTransaction test for
			// that value to detect missing rows.
			_selectedForWhere.Clear();
			this.ID = int.MinValue;
			foreach (PropertyInfo pi in this.ForeignKeys.Keys)
			{
				// Foreign-key properties of other types keep their current value.
				if (pi.PropertyType == typeof(int))
				{
					pi.SetValue(this, int.MinValue, null);
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Binds T so that the instance finds can pass "this as T" to the connection; that cast yields
	/// null unless the entity derives as ClientEntity : GenericEntity&lt;ClientEntity&gt; does.
	/// </summary>
	abstract class GenericEntity<T> : VaultEntity where T : VaultEntity, new()
	{
		#region Methods

		public List<T> FindAll(params string[] whereFields)
		{
			this.SelectForWhere(whereFields);
			// Uses the named fields as the filter.
			return Connection.FindAll<T>(this as T);
		}

		public List<T> FindAll()
		{
			// Reuses whatever where fields were selected earlier on this instance.
			return Connection.FindAll<T>(this as T);
		}

		static public T FindByID(VaultConnection cn, int ID)
		{
			return cn.FindByID<T>(ID);
		}

		static public T Create(VaultConnection cn)
		{
			T t = new T();
			// Initialize runs before the connection is set; it needs only the reflection metadata.
			t.Initialize();
			t.Connection = cn;

			return t;
		}

		public int Find(params string[] whereFields)
		{
			SelectForWhere(whereFields);
			// Returns the connection's result, which callers in this program compare to
			// int.MinValue to detect no match.
			return Connection.Find<T>(this as T);
		}

		public int Find()
		{
			return Connection.Find<T>(this as T);
		}

		public T FindParent(string foreignKey)
		{
			return FindOwner<T>(foreignKey);
		}

		public List<T> FindChildren(string foreignKey)
		{
			return FindAssociated<T>(foreignKey);
		}

		static public bool DeleteByID(VaultConnection cn, int ID)
		{
			return cn.DeleteByID<T>(ID);
		}

		#endregion
	}
}
