using System;
using System.Reflection;
using System.Text;
using System.Collections.Generic;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Provides MSSQL Server implementation of the SqlBuilder base class.
	/// </summary>
	internal class SqlBuilderSql : SqlBuilder
	{
		private const string FormatSelect = "SELECT {0} FROM dbo.{1}{2}";
		private const string FormatInsert = "INSERT INTO dbo.{0} ({1}) VALUES ({2}) SELECT @@Identity"; 
		private const string FormatUpdate = "UPDATE dbo.{0} SET {1}{2}";
		private const string FormatDelete = "DELETE FROM dbo.{0}{1}";
		private const string FormatWhere = " WHERE {0}";

		private const string DelimiterComma = ", ";
		private const string DelimiterAnd = " AND ";

		/// <summary>
		/// Gets either the insert or update statement depending on the existance of a synchronized primary key value.
		/// </summary>
		/// <returns>SQL.</returns>
		public override string GetSaveQuery()
		{
			string query = null; 
			if (_entity != null)
			{
				// int.MinValue marks an entity that was never saved, so it gets an INSERT. Any
				// other ID updates the row with that key.
				query = (_entity.ID != int.MinValue)? GetUpdateQuery() : GetInsertQuery();
			}
			return query;
		}

		/// <summary>
		/// Gets a Select statement using the WHERE list from the associated entity.
		/// </summary>
		/// <returns>SQL.</returns>
		public override string GetFindQuery()
		{
			string query = null;
			if (_entity != null)
			{
				// An empty WHERE list yields null, which string.Format renders as nothing, so
				// every row is selected.
				string where = GetWhereClause(_entity.SelectedForWhere);
				query = string.Format(FormatSelect, "*", _entity.TableName, where);
			}
			return query;
		}

		/// <summary>
		/// Gets a Delete statement using the WHERE list from the associated entity.
		/// </summary>
		/// <returns>SQL.</returns>
		public override string GetDeleteQuery()
		{
			string query = null;
			// The same rule applies here: with no fields selected, the statement deletes every row
			// in the table.
			string where = GetWhereClause(_entity.SelectedForWhere);
			query = string.Format(FormatDelete, _entity.TableName, where);
			return query;
		}

		/// <summary>
		/// Constructs an Insert statement.
		/// </summary>
		/// <returns>SQL.</returns>
		private string GetInsertQuery()
		{
			string query = null;

			string names  = GetFieldsString(_entity.FieldInfo, true,  false, DelimiterComma, false);
			string values = GetFieldsString(_entity.FieldInfo, false, true,  DelimiterComma, false);

			query = string.Format(FormatInsert, _entity.TableName, names, values);

			return query;
		}

		/// <summary>
		/// Constructs an Update statement.
		/// </summary>
		/// <returns>SQL.</returns>
		private string GetUpdateQuery()
		{
			string query = null;
			string set	 = GetFieldsString(_entity.FieldInfo,	 true,  true, DelimiterComma, false);
			// Updates by primary key alone, whatever SelectedForWhere holds.
			string where = GetWhereClause(new PropertyInfo[] {_entity.PrimaryKey});
			
			query = string.Format(FormatUpdate, _entity.TableName, set, where);
			return query;
		}

		/// <summary>
		/// Constructs a Where clause using the supplied field info.
		/// </summary>
		/// <param name="fields">Fields or properties used to build a Where clause.</param>
		/// <returns>Where clause.</returns>
		private string GetWhereClause(IEnumerable<PropertyInfo> fields)
		{
			string query = null;
			string where = GetFieldsString(fields, true, true, DelimiterAnd, true);
			if (!string.IsNullOrEmpty(where))
			{
				query = string.Format(FormatWhere, where);
			}
			return query;
		}

		/// <summary>
		/// Converts a list of field info objects to Sql that can be used to form field lists for predicates and values.
		/// </summary>
		/// <param name="fields">Reflection field info objects to convert to Sql.</param>
		/// <param name="names">True to include field names in the output.</param>
		/// <param name="values">True to include field values in the output.</param>
		/// <param name="delimiter">String that is embedded between each field in the output.</param>
		/// <returns>String output converted to valid Sql.</returns>
		private string GetFieldsString(IEnumerable<PropertyInfo> fields, bool names, bool values, string delimiter, bool find)
		{
			StringBuilder sb = new StringBuilder();
			bool first = true;
			object value;

			foreach (PropertyInfo field in fields)
			{
				value = field.GetValue(_entity, null);
				if (first)
				{
					first = false;
				}
				else
				{
					sb.Append(delimiter);
				}
				if (names)
				{
					sb.Append(field.Name);
				}
				if (names && values)
				{
					// Only WHERE clauses turn null into IS NULL, as in "LockUserID IS NULL". SET
					// clauses keep =NULL, which assigns null.
					if (value == null && find != false)
					{
						sb.Append(" IS ");
					}
					else
					{
						sb.Append("=");
					}
				}
				if (values)
				{
					if (value != null)
					{
						if (field.PropertyType == typeof(byte[]))
						{
							PrepareBlob(sb, value as byte[]);
						}
						else
						{
							if (field.PropertyType == typeof(string))
							{
								// The N prefix makes string literals Unicode.
								sb.Append("N");
							}
							// Numbers and booleans are quoted too, as in '5' or 'True', and the
							// server converts them.
							sb.Append("'");
							// Quotes are doubled, so it's becomes N'it''s'.
							sb.Append(value.ToString().Replace("'", "''"));
							sb.Append("'");
						}
					}
					else
					{
						sb.Append("NULL");
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Converts a blob to a Sql friendly text string.
		/// </summary>
		/// <param name="sb">Stringbuilder to output converted blob.</param>
		/// <param name="data">Blob data.</param>
		private void PrepareBlob(StringBuilder sb, byte[] data)
		{
			if (data != null && data.Length > 0)
			{
				sb.Append("0x");
				for (int i=0; i< data.Length; i++)
				{
					// Two lowercase hex digits per byte, so bytes 10 and 255 give 0x0aff.
					sb.Append(string.Format("{0:x2}", data[i]));
				}
			}
			else
			{
				// A null array never reaches this point, because GetFieldsString writes NULL
				// first.
				sb.Append("0x0");
			}
		}
	}
}
