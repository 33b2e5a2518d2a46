/*
 * Fills a VaultItem with the requested properties of one repository entry, starting from a node, a
 * revision or a transaction. Build records which kind it was given in _type and stores it, then
 * BuildProperties asks GetProperty for each requested key. The private properties fetch the
 * related objects on first use, derive them from whichever one was supplied, and cache them in
 * fields. Reset clears every field after each build, so one builder instance can be reused for the
 * next entry.
 */
using System;
using System.Collections.Generic;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Security;

namespace Seagull.Librarian.Core {
	class VaultItemBuilder {
		/// <summary>
		/// Records which field Build filled; the lazy getters switch on it to choose what to derive
		/// from, and it is None only after Reset.
		/// </summary>
		enum ItemType {
			None,
			Node,
			Revision,
			Transaction,
		}

		IEnumerable<VaultItem.Property> _requested;
		ItemType _type;
		RepositoryItem _item;
		RepositoryNode _location;
		RepositoryRevision _revision;
		RepositoryTransaction _transaction;
		UserEntity _lockUser;
		FileStateEntity _state;

		/// <summary>
		/// Directories get no item: for a directory node this stays null, and GetProperty returns
		/// before any item-based property is read.
		/// </summary>
		RepositoryItem Item {
			get {
				if (_item == null) {
					switch (_type) {
						case ItemType.Node:
							if (!_location.Entity.IsDirectory)
								_item = RepositoryItem.GetItem(_location, false);
							break;
						case ItemType.Revision:
							_item = _revision.Item;
							break;
						case ItemType.Transaction:
							_item = _transaction.Item;
							break;
					}
				}
				return _item;
			}
		}

		/// <summary>
		/// Only node builds supply _location; for revisions and transactions it comes from the
		/// item.
		/// </summary>
		RepositoryNode Location {
			get {
				if (_location == null) {
					_location = Item.Location;
				}
				return _location;
			}
		}

		/// <summary>
		/// Nodes use the item's head revision and transactions their own revision; for a revision
		/// build the field is already set.
		/// </summary>
		RepositoryRevision Revision {
			get {
				if (_revision == null) {
					switch (_type) {
						case ItemType.Node:
							if (! _location.Entity.IsDirectory)
								_revision = Item.HeadRevision;
							break;
						case ItemType.Transaction:
							_revision = Transaction.Revision;
							break;
					}
				}
				return _revision;
			}
		}

		RepositoryTransaction Transaction
		{
			get {
				if (_transaction == null) {
					switch (_type) {
						case ItemType.Node:
							if (! _location.Entity.IsDirectory)
								_transaction = Item.LastTransaction;
							break;
						case ItemType.Revision:
							_transaction = _revision.Transaction;
							break;
					}
				}
				return _transaction;
			}
		}

		/// <summary>
		/// Looks up the locking user once by ID and caches it; returns null when the location has
		/// no lock user.
		/// </summary>
		string LockedByUser {
			get	{
				if (_lockUser == null && Location.Entity.LockUserID != null) {
					_lockUser = UserEntity.FindByID(Location.Entity.Connection, Location.Entity.LockUserID.Value);
				}
				if(_lockUser!=null)
					return _lockUser.DomainUserName;
				return null;
			}
		}

		/// <summary>
		/// Node builds fall to the default case and read the head revision's state.
		/// </summary>
		FileStateEntity State {
			get {
				if (_state == null) {
					switch (_type) {
						case ItemType.Revision:
							_state = _revision.State;
							break;
						case ItemType.Transaction:
							_state = _transaction.State;
							break;
						default:
							_state = this.Item.HeadRevision.State;
							break;
					}
				}
				return _state;
			}
		}

		int RevisionNumber {
			get {
				RepositoryRevision rev = Revision;
				// 0 stands for no revision, for example a directory node, for which Revision stays
				// null.
				return rev != null ? rev.Entity.RevisionNumber : 0;
			}
		}

		int HeadRevisionNumber {
			get {
				RepositoryRevision rev = Item.HeadRevision;
				return rev != null ? rev.Entity.RevisionNumber : 0;
			}
		}

		public static VaultItem Build(RepositoryNode location, IEnumerable<VaultItem.Property> requested) {
			VaultItemBuilder builder = new VaultItemBuilder(requested);
			return builder.Build(location);
		}

		public static VaultItem Build(RepositoryRevision revision, IEnumerable<VaultItem.Property> requested) {
			VaultItemBuilder builder = new VaultItemBuilder(requested);
			return builder.Build(revision);
		}

		public static VaultItem Build(RepositoryTransaction transaction, IEnumerable<VaultItem.Property> requested) {
			VaultItemBuilder builder = new VaultItemBuilder(requested);
			return builder.Build(transaction);
		}

		public VaultItemBuilder(IEnumerable<VaultItem.Property> requested) {
			_requested = requested;
		}

		public VaultItem Build(RepositoryNode location) {
			_type = ItemType.Node;
			_location = location;
			return BuildProperties();
		}

		public VaultItem Build(RepositoryRevision revision) {
			_type = ItemType.Revision;
			_revision = revision;
			return BuildProperties();
		}

		public VaultItem Build(RepositoryTransaction transaction) {
			_type = ItemType.Transaction;
			_transaction = transaction;
			return BuildProperties();
		}

		private VaultItem BuildProperties() {
			VaultItem item = new VaultItem();

			// A null request list yields an empty VaultItem.
			if (_requested != null) {
				foreach (VaultItem.Property prop in _requested) {
					item[prop] = GetProperty(prop);
				}
			}

			// Reset runs after all properties are read, so objects cached for this entry are not
			// reused by the next Build; the returned item holds only values already copied into
			// it.
			Reset();

			return item;
		}

		private object GetProperty(VaultItem.Property key) {
			// Location properties are answered for files and directories alike; every other key
			// returns null for directories.
			switch (key) {
				case VaultItem.Property.IsDeleted:
					return Location.Entity.IsDeleted;
				case VaultItem.Property.IsDirectory:
					return Location.Entity.IsDirectory;
				case VaultItem.Property.Name:
					return Location.Entity.Name;
				case VaultItem.Property.Path:
					return Location.Path;
				case VaultItem.Property.Locked:
					return Location.Entity.LockUserID != null;
				case VaultItem.Property.ConnectionString:
					return Location.Entity.Connection.DbConnection.ConnectionString;
			}

			if (Location.Entity.IsDirectory) {
				return null;
			}

			switch (key) {
				case VaultItem.Property.Comment:
					return Transaction.Entity.Comment;
				case VaultItem.Property.ModifiedTime:
					// The stored value is read as UTC ticks and returned in local time.
					return new DateTime(Transaction.Entity.TransactionDateTime, DateTimeKind.Utc).ToLocalTime();
				case VaultItem.Property.DomainUserName:
					return Transaction.User.DomainUserName;
				case VaultItem.Property.UserName:
					return Transaction.User.UserName;
				case VaultItem.Property.UserDisplayName:
					return Transaction.User.DisplayName;
				case VaultItem.Property.UserPrincipalName:
					return Transaction.User.UserPrincipalName;
				case VaultItem.Property.Computer:
					return Transaction.Client.Name;
				case VaultItem.Property.State:
					if (State != null)
						return State.Name;
					return null;
				case VaultItem.Property.LockedByUser:
					return LockedByUser;
				case VaultItem.Property.Transaction:
					return Transaction.Entity.TransactionNumber;
				case VaultItem.Property.TransactionID:
					return Transaction.Entity.TransactionID;
				case VaultItem.Property.TransactionType:
					return Transaction.TransactionType;
				case VaultItem.Property.RevisionTransaction:
					// Here -1 marks a missing revision, while the Revision key below uses 0.
					return Revision == null ? -1 : Revision.Transaction.Entity.TransactionNumber;
				case VaultItem.Property.Action:
					return Transaction.TypeDescription;
				case VaultItem.Property.Revision:
					return RevisionNumber;
				case VaultItem.Property.HeadRevision:
					return HeadRevisionNumber;
				case VaultItem.Property.ItemID:
					return Item.Entity.ItemID;
				case VaultItem.Property.IsInDraft:
					return Item.IsInDraft();
				case VaultItem.Property.CreatedTime:
					// Only node builds report a creation time; revision and transaction builds
					// return null.
					if (_type == ItemType.Node)
						return new DateTime(Item.Entity.CreatedDateTime, DateTimeKind.Utc).ToLocalTime();
					return null;

				// expensive properties below

				case VaultItem.Property.Bytes:
					// Open permission is checked before content is read; a null byte array is
					// returned as an empty one.
					SecuritySupport.ValidateOpenPermission(Revision);
					return this.Revision.Bytes == null ? new byte[0] : this.Revision.Bytes;
				case VaultItem.Property.Size:
					return this.Revision.Entity.Size;
				case VaultItem.Property.Preview:
					SecuritySupport.ValidateOpenPermission(Revision);
					return this.Revision.PreviewBytes;
				case VaultItem.Property.IsPublished:
					return WorkflowSupport.IsStatePublished(State);
			}

			// Keys not handled above yield null.
			return null;
		}

		private void Reset() {
			_type = ItemType.None;
			_item = null;
			_location = null;
			_revision = null;
			_transaction = null;
			_lockUser = null;
			_state = null;
		}
	}
}
