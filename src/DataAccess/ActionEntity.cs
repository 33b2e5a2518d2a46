namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Provides relational database access to LibActions records.
	/// </summary>
	[VaultTable("LibActions")]
	internal class ActionEntity : GenericEntity<ActionEntity>
	{
		private int _actionID;
		private string _code;
		private string _resourceID;
		private string _description;

		/// <summary>
		/// Type safe mirror of database field names.
		/// </summary>
		public class Field
		{
			// ReSharper disable InconsistentNaming

			/// <summary>Mirrors database field name value.</summary>
			public const string ActionID = "ActionID";
			/// <summary>Mirrors database field name value.</summary>
			public const string Code = "Code";
			/// <summary>Mirrors database field name value.</summary>
			public const string ResourceID = "ResourceID";
			/// <summary>Mirrors database field name value.</summary>
			public const string Description = "Description";

			// ReSharper restore InconsistentNaming
		}

		// properties

		[VaultPrimaryKey]
		public int ActionID
		{
			get { return _actionID; }
			set { _actionID = value; }
		}

		public string Code
		{
			get { return _code; }
			set { _code = value; }
		}

		public string ResourceID
		{
			get { return _resourceID; }
			set { _resourceID = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
	}
}
