using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Tracks deleted entries that have potentially orphaned child references and removes them.
	/// </summary>
	internal class EntityJanitor
	{
		/// <summary>
		/// Computed on the first read of TypesByDependency and then shared by every instance.
		/// </summary>
		private static Type[] _typesByDependency;
		/// <summary>
		/// Maps each referenced entity type to every foreign key property, in any entity type, that
		/// points at it. Built on the first GetForeignKeys call.
		/// </summary>
		private static Dictionary<Type, List<PropertyInfo>> _foreignKeysByPrimaryKeyTable = null;
		/// <summary>
		/// While this is set, RegisterDeleted returns at once, so rows removed during Purge are not
		/// tracked for orphan cleanup.
		/// </summary>
		private static bool _purging = false;

		/// <summary>
		/// Gets a list of entity types ordered so that referenced tables come before the tables that refer to them.
		/// </summary>
		public static Type[] TypesByDependency 
		{
			get
			{
				if (_typesByDependency == null)
				{
					_typesByDependency = GetTypesByDependency();
				}
				return _typesByDependency;
			}
		}
		
		private VaultConnection _cn;
		/// <summary>
		/// For each watched parent type, the IDs of parent rows that lost a child. Only the keys
		/// matter; the values are always null.
		/// </summary>
		private Dictionary<Type, Dictionary<int, object>> _possibleOrphansByTable = new Dictionary<Type, Dictionary<int, object>>();
		/// <summary>
		/// Set once a deleted child pointed at a watched parent type, so Cleanup runs no queries
		/// when nothing was recorded.
		/// </summary>
		private bool _performCleanup = false;

		public EntityJanitor(VaultConnection cn)
		{
			_cn = cn;
		}

		/// <summary>
		/// Registers an entity type to watch for deletion.
		/// </summary>
		/// <param name="entityType"></param>
		public void RegisterForCleanup(Type entityType)
		{
			// Registering a type again replaces its set and drops any IDs already tracked for it.
			_possibleOrphansByTable[entityType] = new Dictionary<int,object>();
		}

		/// <summary>
		/// Removes a corresponding entry in tracking for soon to be deleted parent entries by virtue of foreign key assignment.
		/// </summary>
		/// <param name="entity">Soon to be orphaned child record.</param>
		public void RegisterDeleted(VaultEntity entity)
		{
			if (_purging)
			{
				return;
			}
			// no need to trak delete on any children of this entity
			if (_possibleOrphansByTable.ContainsKey(entity.GetType()))
			{
				Dictionary<int, object> parentTable = _possibleOrphansByTable[entity.GetType()];
				// The deleted entry is itself a tracked parent, so it no longer needs an orphan
				// check.
				if (parentTable.ContainsKey(entity.ID))
				{
					parentTable.Remove(entity.ID);
				}
			}

			// add to the list of addresses that may result in the deletion of a parent record
			foreach (PropertyInfo field in entity.ForeignKeys.Keys)
			{
				Type parentEntityType = entity.ForeignKeys[field];
				// Self references are skipped, so deleting a node never queues a parent of its own
				// type.
				if (parentEntityType != entity.GetType() && _possibleOrphansByTable.ContainsKey(parentEntityType))
				{
					_performCleanup = true;
					object key = field.GetValue(entity, null);
					// int.MinValue marks an unassigned key, and null comes from an unset nullable
					// key. Neither names a parent row.
					if (key != null && (int)key != int.MinValue)
					{
						Dictionary<int, object> parentTable = _possibleOrphansByTable[parentEntityType];
						// Assigning through the indexer collapses duplicate IDs into one entry.
						parentTable[(int)key] = null;
					}
				}
			}
		}

		/// <summary>
		/// Goes down each table checking each entry in the _possibleOrphans list to see if a parent table record is orphaned.
		/// </summary>
		public void Cleanup()
		{
			if (!_performCleanup)
			{
				return;
			}
			// Only the inner sets are cleared, not the outer dictionary, so enumerating Keys stays
			// valid.
			foreach (Type parentEntityType in _possibleOrphansByTable.Keys)
			{
				List<PropertyInfo> foreignKeys = GetForeignKeys(parentEntityType);
				Dictionary<int, object> parentTable = _possibleOrphansByTable[parentEntityType];
				List<int> deadKeys = new List<int>();

				// search for all children with assigned values
				foreach (int key in parentTable.Keys)
				{
					// A parent survives if any one foreign key column, in any child table, still
					// holds its ID. The first match ends the search.
					bool noChildren = true;
					foreach (PropertyInfo field in foreignKeys)
					{
						// A blank instance of the child type serves as a query by example that
						// filters on this one column.
						VaultEntity child = Activator.CreateInstance(field.ReflectedType) as VaultEntity;
						child.Connection = _cn;
						field.SetValue(child, key, null);
						child.SelectedForWhere.Add(field);
						List<VaultEntity> children = _cn.FindAll(child);

						if (children.Count > 0)
						{
							noChildren = false;
							break;
						}
					}
					
					if (noChildren)
					{
						deadKeys.Add(key);
					}
				}

				if (deadKeys.Count > 0)
				{
					// One instance is reused for every dead key; only its ID changes between
					// deletes.
					VaultEntity entity = Activator.CreateInstance(parentEntityType) as VaultEntity;
					foreach (int deadKey in deadKeys)
					{
						if (entity != null)
						{
							entity.ID = deadKey;
							entity.SelectedForWhere.Add(entity.PrimaryKey);
							_cn.Delete(entity);
						}
					}
				}

				// Tracked IDs are dropped whether or not they were deleted, so each parent is
				// checked only once.
				_possibleOrphansByTable[parentEntityType].Clear();
			}
			_performCleanup = false;
		}

		/// <summary>
		/// Purges all the data from the archive.
		/// </summary>
		public static void Purge(VaultConnection cn)
		{
			_purging = true; 
			try
			{
				// Walks from the most dependent types back to the referenced ones, so child rows
				// are deleted before the parents they point at.
				for (int i = TypesByDependency.Length - 1; i >= 0; i--)
				{
					Type entityType = TypesByDependency[i];

					VaultEntity entity = Activator.CreateInstance(entityType) as VaultEntity;
					entity.Connection = cn;
					List<VaultEntity> list = cn.FindAll(entity);

					for (int k = list.Count - 1; k >= 0; k--)
					{
						VaultEntity e = list[k];
						e.Delete(e.PrimaryKey.Name);
					}
				}
			}
			finally
			{
				// Reset in finally so a failed purge does not leave delete tracking switched off.
				_purging = false;
			}
		}

		/// <summary>
		/// Returns a bool value representing whether the vault is empty.
		/// </summary>
		/// <param name="cn"></param>
		/// <returns></returns>
		public static bool IsVaultEmpty(VaultConnection cn)
		{
			// Stops at the first type that has any row. An empty EntityTypes list returns true.
			foreach (Type entityType in VaultEntity.EntityTypes)
			{
				VaultEntity entity = Activator.CreateInstance(entityType) as VaultEntity;
				entity.Connection = cn;
				List<VaultEntity> list = cn.FindAll(entity);

				if (list.Count != 0)
				{
					return false;
				}
			}
			return true;
		}

		private List<PropertyInfo> GetForeignKeys(Type entityType)
		{
			if (_foreignKeysByPrimaryKeyTable == null)
			{
				InitializeForeignKeys();
			}
			return _foreignKeysByPrimaryKeyTable[entityType];
		}

		private void InitializeForeignKeys()
		{
			_foreignKeysByPrimaryKeyTable = new Dictionary<Type, List<PropertyInfo>>();
			foreach (Type type in VaultEntity.EntityTypes)
			{
				VaultEntity.InitializeInfo(type);
			}
			foreach (Type parentEntityType in VaultEntity.InfoByEntity.Keys)
			{
				// Every known type gets a list, even an empty one, so lookups for types without
				// children still succeed.
				_foreignKeysByPrimaryKeyTable[parentEntityType] = new List<PropertyInfo>();
			}
			foreach (VaultEntityInfo entityInfo in VaultEntity.InfoByEntity.Values)
			{
				foreach (PropertyInfo foreignKey in entityInfo.ForeignKeys.Keys)
				{
					Type parentEntityType = entityInfo.ForeignKeys[foreignKey];
					List<PropertyInfo> foreignKeys = _foreignKeysByPrimaryKeyTable[parentEntityType];
					foreignKeys.Add(foreignKey);
				}
			}
		}

		/// <summary>
		/// Sorts entities by child references to parent entities.
		/// </summary>
		/// <returns></returns>
		private static Type[] GetTypesByDependency()
		{
			// invoke so all info is loaded
			foreach (Type entityType in VaultEntity.EntityTypes)
			{
				// Info must be loaded before SortDependencies reads InfoByEntity.
				VaultEntity.InitializeInfo(entityType);
			}

			List<Type> unsorted = new List<Type>();
			unsorted.AddRange(VaultEntity.EntityTypes);
			List<Type> sorted = new List<Type>();

			// Each pass removes at least the first unsorted type, so the loop ends.
			while (unsorted.Count > 0)
			{
				Type entityType = unsorted[0];
				SortDependencies(entityType, unsorted, sorted);
			}
			return sorted.ToArray();
		}

		private static void SortDependencies(Type entityType, List<Type> unsorted, List<Type> sorted)
		{
			VaultEntityInfo entityInfo = VaultEntity.InfoByEntity[entityType];
			foreach (PropertyInfo field in entityInfo.ForeignKeys.Keys)
			{
				// Only int keys count as dependencies. FileNodeEntity's nullable LockUserID
				// therefore does not force UserEntity ahead of it.
				if (field.PropertyType == typeof(int))
				{
					Type dependentEntityType = entityInfo.ForeignKeys[field];
					// ignore self dependency to keep from going into infinite recursion
					if (dependentEntityType != entityType && !sorted.Contains(dependentEntityType))
					{
						SortDependencies(dependentEntityType, unsorted, sorted);
					}
				}
			}
			// A type is appended only after all of its int key targets. Example: if A refers to B,
			// the result is [B, A] even when A comes first in EntityTypes.
			unsorted.Remove(entityType);
			sorted.Add(entityType);
		}
	}
}
