/*
 * Wraps one stored revision of an item, holding its data, size, preview and state, and loading its
 * transaction and state on first read. CreateRevision numbers a new revision one past the item's
 * head, saves it, then makes it the head, which also saves the item. GetRevisionByID returns null
 * for a revision of another item. GetRevisions lists the item's revisions by number.
 */
using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Wraps one revision of an item: its content, preview, state and the transaction that made it.
	/// </summary>
	internal class RepositoryRevision
	{
		private ItemRevisionEntity _entity;
		private RepositoryItem _item;
		/// <summary>
		/// Cached by the Transaction getter; stays null while the entity has no TransactionID.
		/// </summary>
		private RepositoryTransaction _transaction;
		private FileStateEntity _state;

		private RepositoryRevision(RepositoryItem item, ItemRevisionEntity entity)
		{
			_item = item;
			_entity = entity;
		}

		public ItemRevisionEntity Entity
		{
			get { return _entity; }
		}

		public RepositoryItem Item
		{
			get { return _item; }
		}

		public RepositoryTransaction Transaction
		{
			get
			{
				// With no TransactionID this returns null, and the lookup repeats on each read
				// while the cache is null.
				if (_transaction == null && _entity.TransactionID.HasValue)
				{
					_transaction = RepositoryTransaction.GetTransactionByID(_item, _entity.TransactionID.Value);
				}
				return _transaction;
			}
		}

		public FileStateEntity State
		{
			get
			{
				if (_state == null)
				{
					_state = FileStateEntity.FindByID(_entity.Connection, _entity.StateID);
				}
				return _state;
			}
		}

		public byte[] Bytes
		{
			get { return _entity.Data; }
		}

		public byte[] PreviewBytes
		{
			get
			{
				// Not cached: each read queries again, and it is null when there is no PreviewID
				// or no preview found.
				ItemPreviewEntity preview = _entity.PreviewID.HasValue ? ItemPreviewEntity.FindByID(_entity.Connection, _entity.PreviewID.Value) : null;
				return (preview == null) ? null : preview.Data;
			}
		}

		/// <summary>
		/// Saves the item's next revision and makes it the head.
		/// </summary>
		public static RepositoryRevision CreateRevision(RepositoryItem item, byte[] data, int? previewID, int stateID)
		{
			// The head is read before saving, so the number follows it: head 3 gives 4, and no
			// head gives 1.
			RepositoryRevision head = item.HeadRevision;
			ItemRevisionEntity entity = ItemRevisionEntity.Create(item.Entity.Connection);
			entity.ItemID = item.Entity.ItemID;
			entity.RevisionNumber = (head == null) ? 1 : head.Entity.RevisionNumber + 1;
			entity.Data = data;
			// Null data is stored with size 0.
			entity.Size = (data == null) ? 0 : data.Length;
			entity.PreviewID = previewID;
			entity.StateID = stateID;
			entity.Save();

			RepositoryRevision revision = new RepositoryRevision(item, entity);
			// The revision is saved first, then the setter writes its ID into the item and saves
			// the item.
			item.HeadRevision = revision;
			return revision;
		}

		/// <summary>
		/// Returns the revision with that ID when it belongs to the item, else null.
		/// </summary>
		public static RepositoryRevision GetRevisionByID(RepositoryItem item, int revisionID)
		{
			ItemRevisionEntity entity = ItemRevisionEntity.FindByID(item.Entity.Connection, revisionID);
			return (entity != null && entity.ItemID == item.Entity.ItemID) ? new RepositoryRevision(item, entity) : null;
		}

		/// <summary>
		/// Every revision of the item, oldest first.
		/// </summary>
		public static List<RepositoryRevision> GetRevisions(RepositoryItem item)
		{
			ItemRevisionEntity entity = ItemRevisionEntity.Create(item.Entity.Connection);
			entity.ItemID = item.Entity.ItemID;
			List<RepositoryRevision> revisions = entity.FindAll(ItemRevisionEntity.Field.ItemID).ConvertAll(delegate(ItemRevisionEntity found) { return new RepositoryRevision(item, found); });
			// Sorts ascending by RevisionNumber, so numbers 3, 1, 2 come back as 1, 2, 3.
			revisions.Sort(delegate(RepositoryRevision x, RepositoryRevision y) { return x.Entity.RevisionNumber.CompareTo(y.Entity.RevisionNumber); });
			return revisions;
		}
	}
}
