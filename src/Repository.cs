using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Diagnostics;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// The vault's operations on the connected database; Vault is their public face.
	/// </summary>
	internal static class Repository
	{
		private const string FormatRestoreInsert = "SET IDENTITY_INSERT dbo.{0} ON; INSERT INTO dbo.{0} ({1}) VALUES ({2}); SET IDENTITY_INSERT dbo.{0} OFF";

		private static VaultConnection _cn;
		private static CultureInfo _cultureInfo;

		/// <summary>
		/// Culture of the action names in histories; null for the current UI culture.
		/// </summary>
		public static CultureInfo CultureInfo
		{
			get { return _cultureInfo; }
			set { _cultureInfo = value; }
		}

		public static VaultConnection Connection
		{
			get { return _cn; }
		}

		public static void Connect()
		{
			if (_cn != null)
			{
				_cn.DbConnection.Close();
			}
			_cn = new VaultConnection();
		}

		public static string GetConnectionString()
		{
			return _cn.DbConnection.ConnectionString;
		}

		public static ReadOnlyCollection<VaultItem> GetDirectoryListing(VString directory, IEnumerable<VaultItem.Property> requested, VaultItem criteria, ListingFlags flags)
		{
			List<VaultItem> items = new List<VaultItem>();
			foreach (RepositoryNode node in RepositoryNode.GetFileLocation(_cn, directory, true).GetChildren())
			{
				if (!node.Entity.IsDeleted && Matches(node, criteria))
				{
					items.Add(VaultItemBuilder.Build(node, requested));
				}
			}
			return items.AsReadOnly();
		}

		public static ReadOnlyCollection<VaultItem> GetFileHistory(VString file, IEnumerable<VaultItem.Property> requested, bool revisionsOnly)
		{
			List<VaultItem> items = new List<VaultItem>();
			foreach (RepositoryTransaction transaction in RepositoryTransaction.GetHistory(GetFileItem(file)))
			{
				if (!revisionsOnly || transaction.IsRevision)
				{
					items.Add(VaultItemBuilder.Build(transaction, requested));
				}
			}
			return items.AsReadOnly();
		}

		/// <summary>
		/// Returns the item at the path, or with criteria its newest revision that matches them;
		/// null when there is none.
		/// </summary>
		public static VaultItem Get(VString path, IEnumerable<VaultItem.Property> requested, VaultItem criteria)
		{
			RepositoryNode node = RepositoryNode.GetFileLocation(_cn, path, false);
			return (node == null) ? null : Get(node, requested, criteria);
		}

		public static VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requested, VaultItem criteria)
		{
			RepositoryItem item = RepositoryItem.GetItemByID(_cn, itemID);
			return (item == null) ? null : Get(item.Location, requested, criteria);
		}

		/// <summary>
		/// Adds a file at a new path, else checks in a new revision of it and releases its lock.
		/// </summary>
		public static VaultItem Put(VString file, VaultItem transactionProperties, PutFlags flags, IEnumerable<VaultItem.Property> requested)
		{
			RepositoryNode folder = RepositoryNode.GetFileLocation(_cn, file.Parent, true);
			RepositoryNode node = folder.GetChild(file.Name, false);
			if (node != null)
			{
				CheckLock(node, transactionProperties);
			}

			object preview;
			int? previewID = null;
			if (transactionProperties.TryGetValue(VaultItem.Property.Preview, out preview) && preview != null)
			{
				ItemPreviewEntity entity = ItemPreviewEntity.Create(_cn);
				entity.Data = (byte[])preview;
				previewID = entity.Save();
			}

			if (node == null)
			{
				node = AddFile(folder, file.Name, transactionProperties.FileData, previewID, transactionProperties);
			}
			else
			{
				RepositoryItem item = RepositoryItem.GetItem(node, false);
				AddRevision(item, TransactionType.CheckIn, transactionProperties.FileData, previewID, UnpublishedStateID, transactionProperties);
				item.Entity.IsInDraft = false;
				item.Entity.Save();
				node.Entity.LockUserID = null;
				node.Entity.Save();
			}
			return VaultItemBuilder.Build(node, requested);
		}

		/// <summary>
		/// Puts the file in draft, so that Update may replace its head revision; returns that revision's number.
		/// </summary>
		public static int EnableDraft(VString file)
		{
			RepositoryItem item = GetFileItem(file);
			item.Entity.IsInDraft = true;
			item.Entity.Save();
			return item.HeadRevision.Entity.RevisionNumber;
		}

		public static void Update(VString file, byte[] data)
		{
			RepositoryItem item = GetFileItem(file);
			if (!item.IsInDraft())
			{
				throw new VaultException(string.Format(Resources.ErrorNotInDraft, file));
			}
			ItemRevisionEntity head = item.HeadRevision.Entity;
			head.Data = data;
			head.Size = data.Length;
			head.Save();
		}

		/// <summary>
		/// Checks a file out to the user the transaction records, of the given revision when there is
		/// one, or reverts the check-out.
		/// </summary>
		public static VaultItem Lock(VString file, bool lockItem, int? revisionNumber, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requested)
		{
			RepositoryItem item = GetFileItem(file);
			RepositoryNode node = item.Location;
			if (lockItem)
			{
				CheckLock(node, transactionProperties);
				int? revisionID = null;
				if (revisionNumber.HasValue)
				{
					revisionID = GetRevision(item, revisionNumber.Value).Entity.RevisionID;
				}
				node.Entity.LockUserID = Record(item, TransactionType.CheckOut, transactionProperties, revisionID).Entity.UserID;
			}
			else
			{
				Record(item, TransactionType.Revert, transactionProperties, null);
				node.Entity.LockUserID = null;
			}
			node.Entity.Save();
			return VaultItemBuilder.Build(node, requested);
		}

		/// <summary>
		/// Marks a node deleted, with everything below it; a folder that holds anything needs Recursive.
		/// </summary>
		public static VaultItem Delete(VString path, VaultItem transactionProperties, DeleteFlags flags, IEnumerable<VaultItem.Property> requested)
		{
			RepositoryNode node = RepositoryNode.GetFileLocation(_cn, path, true);
			if ((flags & DeleteFlags.Recursive) == 0 && node.GetChildren().Exists(delegate(RepositoryNode child) { return !child.Entity.IsDeleted; }))
			{
				throw new VaultException(string.Format(Resources.ErrorDirectoryNotEmpty, path));
			}
			SetDeleted(node, true, transactionProperties);
			return VaultItemBuilder.Build(node, requested);
		}

		public static VaultItem Undelete(VString path, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requested)
		{
			RepositoryNode node = GetDeletedNode(path);
			SetDeleted(node, false, transactionProperties);
			return VaultItemBuilder.Build(node, requested);
		}

		/// <summary>
		/// Gives the node a new name, and a new folder when the new path names another.
		/// </summary>
		public static VaultItem Rename(VString path, VString newPath, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requested)
		{
			RepositoryNode node = RepositoryNode.GetFileLocation(_cn, path, true);
			node.Entity.ParentID = RepositoryNode.GetFileLocation(_cn, newPath.Parent, true).Entity.NodeID;
			node.Entity.Name = newPath.Name;
			node.Entity.Save();

			RepositoryItem item = RepositoryItem.GetItem(node, false);
			if (item != null)
			{
				Record(item, TransactionType.Rename, transactionProperties, null);
			}
			return VaultItemBuilder.Build(node, requested);
		}

		/// <summary>
		/// Adds a new file to the folder with the source's head content.
		/// </summary>
		public static VaultItem Copy(VString source, VString folder, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requested)
		{
			RepositoryItem item = GetFileItem(source);
			RepositoryRevision head = item.HeadRevision;
			RepositoryNode copy = AddFile(RepositoryNode.GetFileLocation(_cn, folder, true), item.Location.Entity.Name, head.Bytes, head.Entity.PreviewID, transactionProperties);
			return VaultItemBuilder.Build(copy, requested);
		}

		/// <summary>
		/// Adds a revision with the content of the one before the head, in the given state or the head's.
		/// </summary>
		public static VaultItem Rollback(VString file, VaultItem transactionProperties, int? stateID, IEnumerable<VaultItem.Property> requested)
		{
			RepositoryItem item = GetFileItem(file);
			RepositoryRevision head = item.HeadRevision;
			RepositoryRevision previous = GetRevision(item, head.Entity.RevisionNumber - 1);
			AddRevision(item, TransactionType.Rollback, previous.Bytes, previous.Entity.PreviewID, stateID ?? head.Entity.StateID, transactionProperties);
			return VaultItemBuilder.Build(item.Location, requested);
		}

		/// <summary>
		/// Creates a folder in an existing one, or a root for a path that names only a root.
		/// </summary>
		public static VaultItem CreateDirectory(VString directory, IEnumerable<VaultItem.Property> requested)
		{
			RepositoryNode node = RepositoryNode.GetFileLocation(_cn, directory, false);
			if (node == null)
			{
				int parentID = directory.IsRoot ? int.MinValue : RepositoryNode.GetFileLocation(_cn, directory.Parent, true).Entity.NodeID;
				node = RepositoryNode.Create(_cn, parentID, directory.Name, true);
			}
			return VaultItemBuilder.Build(node, requested);
		}

		public static bool Exists(VString path, VaultItem criteria)
		{
			return Get(path, null, criteria) != null;
		}

		/// <summary>
		/// Removes a node for good, deleted or not, with everything below it.
		/// </summary>
		public static void Purge(VString path)
		{
			PurgeNode(RepositoryNode.GetFileLocation(_cn, path, false) ?? GetDeletedNode(path));
			_cn.Janitor.Cleanup();
		}

		public static void PurgeDeleted()
		{
			FileNodeEntity deleted = FileNodeEntity.Create(_cn);
			deleted.IsDeleted = true;
			foreach (FileNodeEntity entity in deleted.FindAll(FileNodeEntity.Field.IsDeleted))
			{
				// a node below a deleted folder is gone with the folder
				RepositoryNode node = RepositoryNode.GetFileLocation(_cn, entity.NodeID, false);
				if (node != null)
				{
					PurgeNode(node);
				}
			}
			_cn.Janitor.Cleanup();
		}

		public static void PurgeAll()
		{
			EntityJanitor.Purge(_cn);
		}

		/// <summary>
		/// Writes every row of every table to one XML file, one element a row and an attribute a value.
		/// </summary>
		public static void Capture(string xmlFile)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(xmlFile, settings))
			{
				writer.WriteStartElement("Vault");
				foreach (Type entityType in EntityJanitor.TypesByDependency)
				{
					VaultEntity all = (VaultEntity)Activator.CreateInstance(entityType);
					all.Connection = _cn;
					foreach (VaultEntity entity in _cn.FindAll(all))
					{
						writer.WriteStartElement(entity.TableName);
						foreach (PropertyInfo field in entity.FieldInfoByName.Values)
						{
							object value = field.GetValue(entity, null);
							if (value != null)
							{
								writer.WriteAttributeString(field.Name, (value is byte[]) ? Convert.ToBase64String((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture));
							}
						}
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Loads a captured vault into an empty one, keeping the IDs, then checks the database.
		/// </summary>
		public static void Restore(string xmlFile)
		{
			if (!EntityJanitor.IsVaultEmpty(_cn))
			{
				throw new VaultException(Resources.ErrorVaultNotEmpty);
			}

			Dictionary<string, VaultEntityInfo> tables = new Dictionary<string, VaultEntityInfo>();
			foreach (Type entityType in EntityJanitor.TypesByDependency)
			{
				tables[VaultEntity.InfoByEntity[entityType].TableName] = VaultEntity.InfoByEntity[entityType];
			}

			XmlDocument document = new XmlDocument();
			document.Load(xmlFile);
			foreach (XmlElement row in document.DocumentElement.ChildNodes)
			{
				using (DbCommand command = _cn.DbConnection.CreateCommand())
				{
					List<string> names = new List<string>();
					List<string> values = new List<string>();
					foreach (XmlAttribute attribute in row.Attributes)
					{
						PropertyInfo field = tables[row.Name].FieldsByName[attribute.Name];
						Type type = Nullable.GetUnderlyingType(field.PropertyType) ?? field.PropertyType;
						DbParameter parameter = command.CreateParameter();
						parameter.ParameterName = "@p" + names.Count;
						parameter.Value = (type == typeof(byte[])) ? Convert.FromBase64String(attribute.Value) : Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture);
						command.Parameters.Add(parameter);
						names.Add(field.Name);
						values.Add(parameter.ParameterName);
					}
					command.CommandText = string.Format(FormatRestoreInsert, row.Name, string.Join(", ", names), string.Join(", ", values));
					command.ExecuteNonQuery();
				}
			}

			new TestDbIntegrity(_cn).Run();
		}

		#region Implementation

		/// <summary>
		/// The state new revisions take; a vault that lost it gets it anew.
		/// </summary>
		private static int UnpublishedStateID
		{
			get
			{
				FileStateEntity state = FileStateEntity.Create(_cn);
				state.IsPublished = false;
				if (state.Find(FileStateEntity.Field.IsPublished) == int.MinValue)
				{
					state.Name = Resources.StateUnpublished;
					state.Save();
				}
				return state.FileStateID;
			}
		}

		private static VaultItem Get(RepositoryNode node, IEnumerable<VaultItem.Property> requested, VaultItem criteria)
		{
			RepositoryItem item = RepositoryItem.GetItem(node, false);
			if (criteria == null || item == null)
			{
				return Matches(node, criteria) ? VaultItemBuilder.Build(node, requested) : null;
			}

			List<RepositoryRevision> revisions = RepositoryRevision.GetRevisions(item);
			for (int i = revisions.Count - 1; i >= 0; i--)
			{
				if (Matches(VaultItemBuilder.Build(revisions[i], criteria.Keys), criteria))
				{
					return VaultItemBuilder.Build(revisions[i], requested);
				}
			}
			return null;
		}

		private static bool Matches(RepositoryNode node, VaultItem criteria)
		{
			return criteria == null || Matches(VaultItemBuilder.Build(node, criteria.Keys), criteria);
		}

		/// <summary>
		/// True when every property the criteria hold equals the item's own value.
		/// </summary>
		private static bool Matches(VaultItem item, VaultItem criteria)
		{
			foreach (KeyValuePair<VaultItem.Property, object> criterion in criteria)
			{
				if (!object.Equals(item[criterion.Key], criterion.Value))
				{
					return false;
				}
			}
			return true;
		}

		private static RepositoryItem GetFileItem(VString file)
		{
			return RepositoryItem.GetItem(RepositoryNode.GetFileLocation(_cn, file, true), false) ?? throw new VaultException(string.Format(Resources.ErrorPathNotFound, file));
		}

		private static RepositoryNode GetDeletedNode(VString path)
		{
			return RepositoryNode.GetFileLocation(_cn, path.Parent, true).GetChild(path.Name, true) ?? throw new VaultException(string.Format(Resources.ErrorPathNotFound, path));
		}

		private static RepositoryRevision GetRevision(RepositoryItem item, int revisionNumber)
		{
			return RepositoryRevision.GetRevisions(item).Find(delegate(RepositoryRevision revision) { return revision.Entity.RevisionNumber == revisionNumber; })
				?? throw new VaultException(Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound);
		}

		private static RepositoryNode AddFile(RepositoryNode folder, string name, byte[] data, int? previewID, VaultItem transactionProperties)
		{
			RepositoryNode node = RepositoryNode.Create(_cn, folder.Entity.NodeID, name, false);
			AddRevision(RepositoryItem.GetItem(node, true), TransactionType.Add, data, previewID, UnpublishedStateID, transactionProperties);
			return node;
		}

		private static void AddRevision(RepositoryItem item, TransactionType type, byte[] data, int? previewID, int stateID, VaultItem transactionProperties)
		{
			RepositoryRevision revision = RepositoryRevision.CreateRevision(item, data, previewID, stateID);
			revision.Entity.TransactionID = RepositoryTransaction.CreateTransaction(item, type, stateID, item.Entity.NodeID, transactionProperties, null).Entity.TransactionID;
			revision.Entity.Save();
		}

		/// <summary>
		/// Records an action that makes no revision, in the head revision's state.
		/// </summary>
		private static RepositoryTransaction Record(RepositoryItem item, TransactionType type, VaultItem transactionProperties, int? revisionID)
		{
			return RepositoryTransaction.CreateTransaction(item, type, item.HeadRevision.Entity.StateID, item.Entity.NodeID, transactionProperties, revisionID);
		}

		private static void SetDeleted(RepositoryNode node, bool deleted, VaultItem transactionProperties)
		{
			foreach (RepositoryNode child in node.GetChildren())
			{
				if (child.Entity.IsDeleted != deleted)
				{
					SetDeleted(child, deleted, transactionProperties);
				}
			}
			node.Entity.IsDeleted = deleted;
			node.Entity.Save();

			RepositoryItem item = RepositoryItem.GetItem(node, false);
			if (item != null)
			{
				Record(item, deleted ? TransactionType.Delete : TransactionType.Undelete, transactionProperties, null);
			}
		}

		/// <summary>
		/// Refuses a change by any user but the one that holds the node's lock.
		/// </summary>
		private static void CheckLock(RepositoryNode node, VaultItem transactionProperties)
		{
			if (node.Entity.LockUserID.HasValue && node.Entity.LockUserID.Value != GetUserID(transactionProperties))
			{
				throw new VaultException(string.Format(Resources.ErrorItemLocked, node.Path));
			}
		}

		/// <summary>
		/// The user a transaction records: the one the properties name with all four user names, else
		/// the current user.
		/// </summary>
		private static int GetUserID(VaultItem transactionProperties)
		{
			object domainUserName, userName, userPrincipalName, displayName;
			if (transactionProperties != null &&
				transactionProperties.TryGetValue(VaultItem.Property.DomainUserName, out domainUserName) &&
				transactionProperties.TryGetValue(VaultItem.Property.UserName, out userName) &&
				transactionProperties.TryGetValue(VaultItem.Property.UserPrincipalName, out userPrincipalName) &&
				transactionProperties.TryGetValue(VaultItem.Property.UserDisplayName, out displayName))
			{
				return RepositorySupport.GetUserID(_cn, domainUserName as string, userName as string, userPrincipalName as string, displayName as string);
			}
			return RepositorySupport.GetUserID(_cn);
		}

		private static void PurgeNode(RepositoryNode node)
		{
			foreach (RepositoryNode child in node.GetChildren())
			{
				PurgeNode(child);
			}

			RepositoryItem item = RepositoryItem.GetItem(node, false);
			if (item != null)
			{
				RepositoryTransaction.RemoveHistory(item);
				item.Entity.Delete(ItemEntity.Field.ItemID);
			}
			node.Entity.Delete(FileNodeEntity.Field.NodeID);
		}

		#endregion Implementation
	}
}
