/*
 * Marks entity properties as keys: a primary key, or a foreign key that names the entity type its
 * value refers to. The abstract base lets both be treated as one attribute kind.
 */
using System;

namespace Seagull.Librarian.Core.DataAccess
{
	[AttributeUsage(AttributeTargets.Property)]
	abstract class VaultKeyAttribute : Attribute
	{
		protected VaultKeyAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	sealed class VaultPrimaryKeyAttribute : VaultKeyAttribute
	{
		public VaultPrimaryKeyAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	sealed class VaultForeignKeyAttribute : VaultKeyAttribute
	{
		private Type _type;

		public VaultForeignKeyAttribute(Type type)
		{
			_type = type;
		}

		public Type PrimaryKeyTable
		{
			get { return _type; }
		}
	}
}
