using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Mapping data of one entity type, read once from its attributes: the table, its columns and keys.
	/// </summary>
	internal class VaultEntityInfo
	{
		private string _tableName;
		private PropertyInfo[] _fields;
		private Dictionary<string, PropertyInfo> _fieldsByName = new Dictionary<string, PropertyInfo>();
		private PropertyInfo _primaryKey;
		private Dictionary<PropertyInfo, Type> _foreignKeys = new Dictionary<PropertyInfo, Type>();

		public VaultEntityInfo(Type entityType)
		{
			VaultTableAttribute table = (VaultTableAttribute)Attribute.GetCustomAttribute(entityType, typeof(VaultTableAttribute));
			_tableName = table.TableName;

			List<PropertyInfo> fields = new List<PropertyInfo>();
			foreach (PropertyInfo pi in entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (Attribute.IsDefined(pi, typeof(VaultNonFieldAttribute)))
				{
					continue;
				}

				_fieldsByName[pi.Name] = pi;
				VaultForeignKeyAttribute foreignKey = (VaultForeignKeyAttribute)Attribute.GetCustomAttribute(pi, typeof(VaultForeignKeyAttribute));
				if (foreignKey != null)
				{
					_foreignKeys[pi] = foreignKey.PrimaryKeyTable;
				}

				if (Attribute.IsDefined(pi, typeof(VaultPrimaryKeyAttribute)))
				{
					_primaryKey = pi;
				}
				else
				{
					fields.Add(pi);
				}
			}
			_fields = fields.ToArray();
		}

		public string TableName
		{
			get { return _tableName; }
		}

		/// <summary>
		/// Columns but the primary key: the ones an insert or update writes.
		/// </summary>
		public PropertyInfo[] Fields
		{
			get { return _fields; }
		}

		/// <summary>
		/// Every column by name, the primary key included.
		/// </summary>
		public Dictionary<string, PropertyInfo> FieldsByName
		{
			get { return _fieldsByName; }
		}

		public PropertyInfo PrimaryKey
		{
			get { return _primaryKey; }
		}

		public Dictionary<PropertyInfo, Type> ForeignKeys
		{
			get { return _foreignKeys; }
		}
	}
}
