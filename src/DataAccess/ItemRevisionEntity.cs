namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Provides relational database access to LibItemRevisions records.
	/// </summary>
	[VaultTable("LibItemRevisions")]
	internal class ItemRevisionEntity : GenericEntity<ItemRevisionEntity>
	{
		private int _revisionID;
		private int _itemID;
		private int _revisionNumber;
		private int _stateID;
		private int? _transactionID;
		private int? _previewID;
		private int _size;
		private byte[] _data;

		/// <summary>
		/// Type safe mirror of database field names.
		/// </summary>
		public class Field
		{
			// ReSharper disable InconsistentNaming

			/// <summary>Mirrors database field name value.</summary>
			public const string RevisionID = "RevisionID";
			/// <summary>Mirrors database field name value.</summary>
			public const string ItemID = "ItemID";
			/// <summary>Mirrors database field name value.</summary>
			public const string RevisionNumber = "RevisionNumber";
			/// <summary>Mirrors database field name value.</summary>
			public const string StateID = "StateID";
			/// <summary>Mirrors database field name value.</summary>
			public const string TransactionID = "TransactionID";
			/// <summary>Mirrors database field name value.</summary>
			public const string PreviewID = "PreviewID";
			/// <summary>Mirrors database field name value.</summary>
			public const string Size = "Size";
			/// <summary>Mirrors database field name value.</summary>
			public const string Data = "Data";

			// ReSharper restore InconsistentNaming
		}

		// properties

		[VaultPrimaryKey]
		public int RevisionID
		{
			get { return _revisionID; }
			set { _revisionID = value; }
		}

		[VaultForeignKey(typeof(ItemEntity))]
		public int ItemID
		{
			get { return _itemID; }
			set { _itemID = value; }
		}

		public int RevisionNumber
		{
			get { return _revisionNumber; }
			set { _revisionNumber = value; }
		}

		[VaultForeignKey(typeof(FileStateEntity))]
		public int StateID
		{
			get { return _stateID; }
			set { _stateID = value; }
		}

		[VaultForeignKey(typeof(ItemTransactionEntity))]
		public int? TransactionID
		{
			get { return _transactionID; }
			set { _transactionID = value; }
		}

		[VaultForeignKey(typeof(ItemPreviewEntity))]
		public int? PreviewID
		{
			get { return _previewID; }
			set { _previewID = value; }
		}

		public int Size
		{
			get { return _size; }
			set { _size = value; }
		}

		public byte[] Data
		{
			get { return _data; }
			set { _data = value; }
		}
	}
}
