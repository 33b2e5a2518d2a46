/*
 * Marks a property that is not a table column.
 */
using System;

namespace Seagull.Librarian.Core.DataAccess
{
	[AttributeUsage(AttributeTargets.Property)]
	sealed class VaultNonFieldAttribute : Attribute
	{
		public VaultNonFieldAttribute()
		{
		}
	}
}
