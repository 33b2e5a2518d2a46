namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Provides relational database access to LibItemTransactions records.
	/// </summary>
	[VaultTable("LibItemTransactions")]
	internal class ItemTransactionEntity : GenericEntity<ItemTransactionEntity>
	{
		private int _transactionID;
		private int _itemID;
		private int _nodeID;
		private int _revisionID;
		private int _stateID;
		private int _actionID;
		private int _clientID;
		private int _userID;
		private int? _parentTransactionID;
		private int _transactionNumber;
		private string _comment;
		private long _transactionDateTime;
		private long _transactionTimeLocal;

		/// <summary>
		/// Type safe mirror of database field names.
		/// </summary>
		public class Field
		{
			// ReSharper disable InconsistentNaming

			/// <summary>Mirrors database field name value.</summary>
			public const string TransactionID = "TransactionID";
			/// <summary>Mirrors database field name value.</summary>
			public const string ItemID = "ItemID";
			/// <summary>Mirrors database field name value.</summary>
			public const string NodeID = "NodeID";
			/// <summary>Mirrors database field name value.</summary>
			public const string RevisionID = "RevisionID";
			/// <summary>Mirrors database field name value.</summary>
			public const string StateID = "StateID";
			/// <summary>Mirrors database field name value.</summary>
			public const string ActionID = "ActionID";
			/// <summary>Mirrors database field name value.</summary>
			public const string ClientID = "ClientID";
			/// <summary>Mirrors database field name value.</summary>
			public const string UserID = "UserID";
			/// <summary>Mirrors database field name value.</summary>
			public const string ParentTransactionID = "ParentTransactionID";
			/// <summary>Mirrors database field name value.</summary>
			public const string TransactionNumber = "TransactionNumber";
			/// <summary>Mirrors database field name value.</summary>
			public const string Comment = "Comment";
			/// <summary>Mirrors database field name value.</summary>
			public const string TransactionDateTime = "TransactionDateTime";
			/// <summary>Mirrors database field name value.</summary>
			public const string TransactionTimeLocal = "TransactionTimeLocal";

			// ReSharper restore InconsistentNaming
		}

		// properties

		[VaultPrimaryKey]
		public int TransactionID
		{
			get { return _transactionID; }
			set { _transactionID = value; }
		}

		[VaultForeignKey(typeof(ItemEntity))]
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
		public int RevisionID
		{
			get { return _revisionID; }
			set { _revisionID = value; }
		}

		[VaultForeignKey(typeof(FileStateEntity))]
		public int StateID
		{
			get { return _stateID; }
			set { _stateID = value; }
		}

		[VaultForeignKey(typeof(ActionEntity))]
		public int ActionID
		{
			get { return _actionID; }
			set { _actionID = value; }
		}

		[VaultForeignKey(typeof(ClientEntity))]
		public int ClientID
		{
			get { return _clientID; }
			set { _clientID = value; }
		}

		[VaultForeignKey(typeof(UserEntity))]
		public int UserID
		{
			get { return _userID; }
			set { _userID = value; }
		}

		[VaultForeignKey(typeof(ItemTransactionEntity))]
		public int? ParentTransactionID
		{
			get { return _parentTransactionID; }
			set { _parentTransactionID = value; }
		}

		public int TransactionNumber
		{
			get { return _transactionNumber; }
			set { _transactionNumber = value; }
		}

		public string Comment
		{
			get { return _comment; }
			set { _comment = value; }
		}

		public long TransactionDateTime
		{
			get { return _transactionDateTime; }
			set { _transactionDateTime = value; }
		}

		public long TransactionTimeLocal
		{
			get { return _transactionTimeLocal; }
			set { _transactionTimeLocal = value; }
		}
	}
}
