using System.Collections.Generic;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Properties of a vault item, a revision or a transaction: the ones requested of an operation,
	/// or the ones given to it as transaction properties or criteria.
	/// </summary>
	public class VaultItem : Dictionary<VaultItem.Property, object>
	{
		public enum Property
		{
			Name,
			Path,
			IsDirectory,
			IsDeleted,
			Locked,
			LockedByUser,
			ConnectionString,
			Comment,
			ModifiedTime,
			CreatedTime,
			DomainUserName,
			UserName,
			UserDisplayName,
			UserPrincipalName,
			Computer,
			State,
			IsPublished,
			Transaction,
			TransactionID,
			TransactionType,
			RevisionTransaction,
			Action,
			Revision,
			HeadRevision,
			ItemID,
			IsInDraft,
			Bytes,
			Size,
			Preview,
		}

		public string Comment
		{
			get { return GetValue(Property.Comment) as string; }
			set { this[Property.Comment] = value; }
		}

		/// <summary>
		/// The file's content: the Bytes value.
		/// </summary>
		public byte[] FileData
		{
			get { return GetValue(Property.Bytes) as byte[]; }
		}

		public int Size
		{
			get { return (int)GetValue(Property.Size); }
		}

		private object GetValue(Property key)
		{
			object value;
			TryGetValue(key, out value);
			return value;
		}
	}

	[System.Flags]
	public enum ListingFlags
	{
		None = 0,
	}

	[System.Flags]
	public enum PutFlags
	{
		None = 0,
	}

	[System.Flags]
	public enum DeleteFlags
	{
		None = 0,
		Recursive = 1,
	}
}
