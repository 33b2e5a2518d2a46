/*
 * Wraps one item-history row, an ItemTransactionEntity, and loads its client, user, state, action,
 * location, parent and revision on first access. An item's transactions form a chain. Each new
 * transaction records the last one as its parent and takes the next number, starting at 1. The
 * item's LastTransaction moves to it only after a successful save. Transaction types map to
 * four-letter action codes stored in action rows, and a missing action row is created on demand.
 * The creating machine, the user and the timestamps come from an optional property bag, and fall
 * back to the current host and user.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
	internal class RepositoryTransaction
	{
		/// <summary>
		/// Passed as transactionNumber to GetTransaction, it fetches the item's latest transaction
		/// through LastTransactionID instead of by number.
		/// </summary>
		public const int LastTransaction = -1;
		/// <summary>
		/// Set in the static constructor: the code stored in the action row for each type, and the
		/// resource key for its localized description.
		/// </summary>
		private static Dictionary<TransactionType, string> _actionCodes;
		private static Dictionary<TransactionType, string> _actionResourceIDs;

		private VaultConnection _cn;
		private ItemTransactionEntity _entity;
		private UserEntity _user;
		private ClientEntity _client;
		private FileStateEntity _state;
		private ActionEntity _action;
		private RepositoryItem _item;
		private RepositoryNode _location;
		private RepositoryTransaction _parent;
		private RepositoryRevision _revision;
		private TransactionType _transactionType;

		public ItemTransactionEntity Entity
		{
			get { return _entity; }
		}

		public RepositoryItem Item
		{
			get { return _item; }
		}

		public RepositoryNode Location
		{
			get
			{
				if (_location == null)
				{
					// Lookup failures are swallowed and leave Location null; because the cache is
					// still null, the next read tries again.
					try
					{
						_location = RepositoryNode.GetFileLocation(_cn, _entity.NodeID, false);
					}
					catch
					{
					}
				}

				return _location;
			}
		}

		public RepositoryTransaction Parent
		{
			get
			{
				// The first transaction in a chain has no ParentTransactionID and yields null, as
				// does a parent that belongs to another item.
				if (_parent == null)
				{
					if (_entity.ParentTransactionID.HasValue)
					{
						try
						{
							_parent = RepositoryTransaction.GetTransactionByID(_item, _entity.ParentTransactionID.Value);
						}
						catch
						{
						}
					}
				}

				return _parent;
			}
		}

		public ClientEntity Client
		{
			get
			{
				if (_client == null)
				{
					// Loads the client row lazily, using a template entity keyed on ClientID; User
					// and State below follow the same pattern.
					_client = ClientEntity.Create(_entity.Connection);
					_client.ClientID = _entity.ClientID;
					_client.Find(ClientEntity.Field.ClientID);
				}

				return _client;
			}
		}

		public UserEntity User
		{
			get
			{
				if (_user == null)
				{
					_user = UserEntity.Create(_entity.Connection);
					_user.UserID = _entity.UserID;
					_user.Find(UserEntity.Field.UserID);
				}

				return _user;
			}
		}

		public FileStateEntity State
		{
			get
			{
				if (_state == null)
				{
					_state = FileStateEntity.Create(_entity.Connection);
					_state.FileStateID = _entity.StateID;
					_state.Find(FileStateEntity.Field.FileStateID);
				}

				return _state;
			}
		}

		public bool IsRevision
		{
			get
			{
				// Only Add, CheckIn and Rollback count as revisions; every other type returns
				// false.
				switch (TransactionType)
				{
					case TransactionType.Add:
					case TransactionType.CheckIn:
					case TransactionType.Rollback:
						return true;

					default:
						return false;
				}
			}
		}

		public TransactionType TransactionType
		{
			get
			{
				// Reverse lookup from the stored action code to the enum by a linear scan of the
				// ten codes. A code that matches no entry returns the value stored earlier, which
				// is the enum default on first use.
				string code = Action.Code;

				foreach (TransactionType type in _actionCodes.Keys)
				{
					if (_actionCodes[type] == code)
					{
						_transactionType = type;
						break;
					}
				}

				return _transactionType;
			}
		}

		public string TypeDescription
		{
			get
			{
				// Returns null when there is no action row. Otherwise it prefers the string for
				// the action's resource key in the repository culture, and uses the stored
				// description if that lookup throws.
				ActionEntity action = Action;
				if (action == null)
					return null;

				try
				{
					return Resources.ResourceManager.GetString(action.ResourceID, Repository.CultureInfo);
				}
				catch
				{
					return action.Description;
				}
			}
		}

		private ActionEntity Action
		{
			get
			{
				if (_action == null)
				{
					_action = ActionEntity.FindByID(_entity.Connection, _entity.ActionID);
				}

				return _action;
			}
		}

		public RepositoryRevision Revision
		{
			get
			{
				if (_revision == null)
				{
					_revision = RepositoryRevision.GetRevisionByID(_item, _entity.RevisionID);
				}

				return _revision;
			}
		}

		public static RepositoryTransaction GetTransaction(RepositoryItem item, int transactionNumber)
		{
			// Null means the item has no transactions or none with that number.
			RepositoryTransaction trans = new RepositoryTransaction(item.Entity.Connection);
			if (!trans.Find(item, transactionNumber))
				return null;

			return trans;
		}

		public static RepositoryTransaction GetTransactionByID(RepositoryItem item, int transactionID)
		{
			RepositoryTransaction trans = null;
			// The ItemID check means an ID belonging to a different item yields null instead of
			// being wrapped under this item.
			ItemTransactionEntity entity = ItemTransactionEntity.FindByID(item.Entity.Connection, transactionID);
			if (entity != null && entity.ItemID == item.Entity.ItemID)
			{
				trans = new RepositoryTransaction(item, entity);
			}

			return trans;
		}

		public static RepositoryTransaction CreateTransaction(RepositoryItem item, TransactionType type, int stateID, int nodeID, VaultItem transactionProperties, int? revisionID)
		{
			RepositoryTransaction trans = new RepositoryTransaction(item.Entity.Connection);

			trans.Entity.ItemID = item.Entity.ItemID;
			trans.Entity.NodeID = nodeID;
			trans.Entity.StateID = stateID;
			// Without an explicit revisionID, the transaction points at the item's head revision;
			// HeadRevisionID.Value throws if the item has none.
			trans.Entity.RevisionID = (revisionID == null ? item.Entity.HeadRevisionID.Value : revisionID.Value);

			ActionEntity actionEntity = GetActionEntity(item.Entity.Connection, type);
			trans.Entity.ActionID = actionEntity.ActionID;
			ProcessTransactionProperties(trans.Entity, transactionProperties, type);

			// Numbering example: if the last transaction is number 4, this one becomes 5 with that
			// transaction as its parent; an item with no history starts at 1.
			RepositoryTransaction lastTrans = item.LastTransaction;
			if (lastTrans == null)
			{
				trans.Entity.TransactionNumber = 1;
			}
			else
			{
				trans._parent = lastTrans;
				trans.Entity.ParentTransactionID = lastTrans.Entity.TransactionID;
				trans.Entity.TransactionNumber = lastTrans.Entity.TransactionNumber + 1;
			}

			// On a failed save, null is returned and item.LastTransaction is left unchanged.
			if (trans.Entity.Save() == int.MinValue)
				return null;

			// update the parent item
			item.LastTransaction = trans;

			return trans;
		}

		public static List<RepositoryTransaction> GetHistory(RepositoryItem item)
		{
			List<RepositoryTransaction> result = new List<RepositoryTransaction>();

			ItemTransactionEntity entity = ItemTransactionEntity.Create(item.Entity.Connection);
			entity.ItemID = item.Entity.ItemID;
			// Every row with this ItemID, in the order the connection returns them; a null result
			// yields an empty list.
			List<ItemTransactionEntity> dbResult = entity.FindAll(ItemTransactionEntity.Field.ItemID);

			if (dbResult != null)
			{
				foreach (ItemTransactionEntity tran in dbResult)
				{
					result.Add(new RepositoryTransaction(item, tran));
				}
			}

			return result;
		}

		public static void RemoveHistory(RepositoryItem item)
		{
			if (item == null)
				return;

			ItemTransactionEntity et = ItemTransactionEntity.Create(item.Entity.Connection);
			et.ItemID = item.Entity.ItemID;

			List<ItemTransactionEntity> all = et.FindAll(ItemTransactionEntity.Field.ItemID);

			// Each transaction row is deleted by its own TransactionID, walking from the last list
			// entry to the first; the item's revision rows are then deleted the same way by
			// RevisionID.
			for (int i = all.Count - 1; i >= 0; i--)
			{
				ItemTransactionEntity tran = all[i];
				tran.Delete(ItemTransactionEntity.Field.TransactionID);
			}

			ItemRevisionEntity el = ItemRevisionEntity.Create(item.Entity.Connection);
			el.ItemID = item.Entity.ItemID;

			List<ItemRevisionEntity> allr = el.FindAll(ItemRevisionEntity.Field.ItemID);

			for (int i = allr.Count - 1; i >= 0; i--)
			{
				ItemRevisionEntity rev = allr[i];
				rev.Delete(ItemRevisionEntity.Field.RevisionID);
			}
		}

		/// <summary>
		/// Both maps need an entry for every type passed to CreateTransaction, or GetActionEntity
		/// throws KeyNotFoundException. Revert's resource key is UndoCheckOut.
		/// </summary>
		static RepositoryTransaction()
		{
			_actionCodes = new Dictionary<TransactionType, string>();
			_actionCodes[TransactionType.Add] = "ADDE";
			_actionCodes[TransactionType.Rollback] = "ROLL";
			_actionCodes[TransactionType.Delete] = "DELE";
			_actionCodes[TransactionType.Undelete] = "UNDE";
			_actionCodes[TransactionType.Rename] = "RENA";
			_actionCodes[TransactionType.ChangeState] = "STAT";
			_actionCodes[TransactionType.CheckOut] = "CHKO";
			_actionCodes[TransactionType.CheckIn] = "CHKI";
			_actionCodes[TransactionType.Revert] = "REVE";
			_actionCodes[TransactionType.AddComment] = "COMM";

			_actionResourceIDs = new Dictionary<TransactionType,string>();
			_actionResourceIDs[TransactionType.Add] = "Add";
			_actionResourceIDs[TransactionType.Rollback] = "Rollback";
			_actionResourceIDs[TransactionType.Delete] = "Delete";
			_actionResourceIDs[TransactionType.Undelete] = "Undelete";
			_actionResourceIDs[TransactionType.Rename] = "Rename";
			_actionResourceIDs[TransactionType.ChangeState] = "ChangeState";
			_actionResourceIDs[TransactionType.CheckOut] = "CheckOut";
			_actionResourceIDs[TransactionType.CheckIn] = "CheckIn";
			_actionResourceIDs[TransactionType.Revert] = "UndoCheckOut";
			_actionResourceIDs[TransactionType.AddComment] = "AddComment";
		}

		/// <summary>
		/// Starts from a blank entity bound to the connection; used both for new rows and for
		/// lookups by number.
		/// </summary>
		private RepositoryTransaction(VaultConnection cn)
		{
			_cn = cn;
			_entity = ItemTransactionEntity.Create(cn);
		}

		private RepositoryTransaction(RepositoryItem item, ItemTransactionEntity transaction)
		{
			_item = item;
			_cn = transaction.Connection;
			_entity = transaction;
		}

		/// <summary>
		/// Sets _item even when the lookup fails. LastTransaction reads the item's
		/// LastTransactionID, and any other number is matched on ItemID plus TransactionNumber.
		/// Success means TransactionID has left its int.MinValue sentinel after Find.
		/// </summary>
		private bool Find(RepositoryItem item, int transactionNumber)
		{
			_item = item;

			if (_item.Entity.LastTransactionID == null)
				return false;

			if (transactionNumber == LastTransaction)
			{
				_entity.TransactionID = _item.Entity.LastTransactionID.Value;
				_entity.Find(ItemTransactionEntity.Field.TransactionID);
			}
			else
			{
				_entity.ItemID = _item.Entity.ItemID;
				_entity.TransactionNumber = transactionNumber;
				_entity.Find(ItemTransactionEntity.Field.ItemID, ItemTransactionEntity.Field.TransactionNumber);
			}

			return (_entity.TransactionID != int.MinValue);
		}

		private static ActionEntity GetActionEntity(VaultConnection cn, TransactionType type)
		{
			// An ActionID still at int.MinValue after Find means no row has this code. One is then
			// inserted with the resource key and an en-US description, so the stored text does not
			// depend on the current culture.
			ActionEntity action = ActionEntity.Create(cn);
			action.Code = _actionCodes[type];
			action.Find(ActionEntity.Field.Code);

			if (action.ActionID == int.MinValue)
			{
				// add the action on the fly
				action.ResourceID = _actionResourceIDs[type];
				CultureInfo ci = new CultureInfo("en-US");
				action.Description = Resources.ResourceManager.GetString(action.ResourceID, ci);
				if (action.Save() == int.MinValue)
					throw new VaultException(Resources.ErrorActionNotSaved);
			}

			return action;
		}

		private static void ProcessTransactionProperties(ItemTransactionEntity entity, VaultItem transactionProperties, TransactionType type)
		{
			string comment = null;
			// Defaults are no comment and the current time both as UTC and as local; client and
			// user start at int.MinValue so that the fallbacks below fill them.
			DateTime modifiedTime = DateTime.Now.ToUniversalTime();
			DateTime localModifiedTime = DateTime.Now;
			int clientID = int.MinValue;
			int userID = int.MinValue;

			if (transactionProperties != null)
			{
				object oValue;

				// Undelete, CheckOut and Revert never store a comment, even if one is supplied.
				switch (type)
				{
					case TransactionType.Undelete:
					case TransactionType.CheckOut:
					case TransactionType.Revert:
						break;

					default:
						if (transactionProperties.TryGetValue(VaultItem.Property.Comment, out oValue))
						{
							comment = oValue as string;
						}

						break;
				}

				// A supplied ModifiedTime is kept as the local time and passed through
				// ToUniversalTime for the UTC value.
				if (transactionProperties.TryGetValue(VaultItem.Property.ModifiedTime, out oValue))
				{
					localModifiedTime = (DateTime)oValue;
					modifiedTime = localModifiedTime.ToUniversalTime();
				}

				if (transactionProperties.TryGetValue(VaultItem.Property.Computer, out oValue))
				{
					string clientName = oValue as string;
					clientID = RepositorySupport.GetClientID(entity.Connection, clientName);
				}

				// A user is resolved only when DomainUserName, UserName, UserPrincipalName and
				// UserDisplayName are all present; otherwise userID stays at the sentinel.
				if (transactionProperties.TryGetValue(VaultItem.Property.DomainUserName, out oValue))
				{
					string domainUserName = oValue as string;
					string userName = oValue as string;
					string userPrincipalName = null;
					string displayName = null;
					if (transactionProperties.TryGetValue(VaultItem.Property.UserName, out oValue))
					{
						userName = oValue as string;

						if (transactionProperties.TryGetValue(VaultItem.Property.UserPrincipalName, out oValue))
						{
							userPrincipalName = oValue as string;

							if (transactionProperties.TryGetValue(VaultItem.Property.UserDisplayName, out oValue))
							{
								displayName = oValue as string;
								userID = RepositorySupport.GetUserID(entity.Connection, domainUserName, userName, userPrincipalName, displayName);
							}
						}
					}
				}
			}

			// A missing computer name falls back to this host's name, and an unresolved user falls
			// back to the current user.
			if (clientID == int.MinValue)
				clientID = RepositorySupport.GetClientID(entity.Connection);

			if (userID == int.MinValue)
				userID = RepositorySupport.GetUserID(entity.Connection);

			entity.Comment = comment;
			// Both times are stored as DateTime tick counts.
			entity.TransactionDateTime = modifiedTime.Ticks;
			entity.TransactionTimeLocal = localModifiedTime.Ticks;
			entity.ClientID = clientID;
			entity.UserID = userID;
		}
	}
}
