using System;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Wraps the versioned item of a file node and loads its location, head revision and last
	/// transaction lazily.
	/// </summary>
	internal class RepositoryItem
	{
		private ItemEntity _entity;
		private RepositoryNode _location;
		private RepositoryRevision _headRevision;
		private RepositoryTransaction _lastTransaction;

		private RepositoryItem(ItemEntity entity)
		{
			_entity = entity;
		}

		public ItemEntity Entity
		{
			get { return _entity; }
		}

		public RepositoryNode Location
		{
			get
			{
				if (_location == null)
				{
					_location = RepositoryNode.GetFileLocation(_entity.Connection, _entity.NodeID, false);
				}
				return _location;
			}
		}

		/// <summary>
		/// The newest revision; setting it saves the item.
		/// </summary>
		public RepositoryRevision HeadRevision
		{
			get
			{
				if (_headRevision == null && _entity.HeadRevisionID.HasValue)
				{
					_headRevision = RepositoryRevision.GetRevisionByID(this, _entity.HeadRevisionID.Value);
				}
				return _headRevision;
			}
			set
			{
				_headRevision = value;
				_entity.HeadRevisionID = value.Entity.RevisionID;
				_entity.Save();
			}
		}

		/// <summary>
		/// The newest entry of the item's history; setting it saves the item.
		/// </summary>
		public RepositoryTransaction LastTransaction
		{
			get
			{
				if (_lastTransaction == null)
				{
					_lastTransaction = RepositoryTransaction.GetTransaction(this, RepositoryTransaction.LastTransaction);
				}
				return _lastTransaction;
			}
			set
			{
				_lastTransaction = value;
				_entity.LastTransactionID = value.Entity.TransactionID;
				_entity.Save();
			}
		}

		public bool IsInDraft()
		{
			return _entity.IsInDraft;
		}

		/// <summary>
		/// Returns the item of a file node; with create, a node that has none gets a new one.
		/// </summary>
		public static RepositoryItem GetItem(RepositoryNode location, bool create)
		{
			ItemEntity entity = ItemEntity.Create(location.Entity.Connection);
			entity.NodeID = location.Entity.NodeID;
			if (entity.Find(ItemEntity.Field.NodeID) == int.MinValue)
			{
				if (!create)
				{
					return null;
				}
				entity.CreatedDateTime = DateTime.UtcNow.Ticks;
				entity.Save();
			}

			RepositoryItem item = new RepositoryItem(entity);
			item._location = location;
			return item;
		}

		public static RepositoryItem GetItemByID(VaultConnection cn, int itemID)
		{
			ItemEntity entity = ItemEntity.FindByID(cn, itemID);
			return (entity == null) ? null : new RepositoryItem(entity);
		}
	}
}
