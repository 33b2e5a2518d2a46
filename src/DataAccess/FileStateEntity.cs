namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Provides relational database access to LibFileStates records.
	/// </summary>
	[VaultTable("LibFileStates")]
	internal class FileStateEntity : GenericEntity<FileStateEntity>
	{
		private int _fileStateID;
		private string _name;
		private bool _isPublished;

		/// <summary>
		/// Type safe mirror of database field names.
		/// </summary>
		public class Field
		{
			// ReSharper disable InconsistentNaming

			/// <summary>Mirrors database field name value.</summary>
			public const string FileStateID = "FileStateID";
			/// <summary>Mirrors database field name value.</summary>
			public const string Name = "Name";
			/// <summary>Mirrors database field name value.</summary>
			public const string IsPublished = "IsPublished";

			// ReSharper restore InconsistentNaming
		}

		// properties

		[VaultPrimaryKey]
		public int FileStateID
		{
			get { return _fileStateID; }
			set { _fileStateID = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public bool IsPublished
		{
			get { return _isPublished; }
			set { _isPublished = value; }
		}
	}
}
