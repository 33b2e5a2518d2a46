/*
 * Names the database table that a class is stored in.
 */
using System;

namespace Seagull.Librarian.Core.DataAccess
{
	[AttributeUsage(AttributeTargets.Class)]
	sealed class VaultTableAttribute : Attribute
	{
		private string _name;

		public VaultTableAttribute(string name)
		{
			_name = name;
		}

		public string TableName
		{
			get { return _name; }
		}
	}
}
