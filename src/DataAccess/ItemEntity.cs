namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Provides relational database access to LibItems records.
	/// </summary>
	[VaultTable("LibItems")]
	internal class ItemEntity : GenericEntity<ItemEntity>
	{
		private int _itemID;
		private int _nodeID;
		private int? _headRevisionID;
		private int? _lastTransactionID;
		private long _createdDateTime;
		private bool _isInDraft;

		/// <summary>
		/// Type safe mirror of database field names.
		/// </summary>
		public class Field
		{
			// ReSharper disable InconsistentNaming

			/// <summary>Mirrors database field name value.</summary>
			public const string ItemID = "ItemID";
			/// <summary>Mirrors database field name value.</summary>
			public const string NodeID = "NodeID";
			/// <summary>Mirrors database field name value.</summary>
			public const string HeadRevisionID = "HeadRevisionID";
			/// <summary>Mirrors database field name value.</summary>
			public const string LastTransactionID = "LastTransactionID";
			/// <summary>Mirrors database field name value.</summary>
			public const string CreatedDateTime = "CreatedDateTime";
			/// <summary>Mirrors database field name value.</summary>
			public const string IsInDraft = "IsInDraft";

			// ReSharper restore InconsistentNaming
		}

		// properties

		[VaultPrimaryKey]
		public int ItemID
		{
			get { return _itemID; }
			set { _itemID = value; }
		}

		[VaultForeignKey(typeof(FileNodeEntity))]
		public int NodeID
		{
			get { return _nodeID; }
			set { _nodeID = value; }
		}

		[VaultForeignKey(typeof(ItemRevisionEntity))]
		public int? HeadRevisionID
		{
			get { return _headRevisionID; }
			set { _headRevisionID = value; }
		}

		[VaultForeignKey(typeof(ItemTransactionEntity))]
		public int? LastTransactionID
		{
			get { return _lastTransactionID; }
			set { _lastTransactionID = value; }
		}

		public long CreatedDateTime
		{
			get { return _createdDateTime; }
			set { _createdDateTime = value; }
		}

		public bool IsInDraft
		{
			get { return _isInDraft; }
			set { _isInDraft = value; }
		}
	}
}
