using System;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Provides relational database access to a LibFileNodes records.
	/// </summary>
	[VaultTable("LibFileNodes")]
	internal class FileNodeEntity : GenericEntity<FileNodeEntity>
	{
		/// <summary>
		/// Each row is a file or directory node. ParentID links the nodes into a tree within this
		/// same table.
		/// </summary>
		private int _nodeID;
		private bool _isDeleted;
		/// <summary>
		/// New nodes default to visible directories until the caller changes them.
		/// </summary>
		private bool _isDirectory = true;
		private bool _isVisible = true;
		private int? _lockUserID;
		private string _name;
		private int _parentID;
		
		/// <summary>
		/// Type safe mirror of database field names.
		/// </summary>
		public class Field
		{
			// ReSharper disable InconsistentNaming

			/// <summary>Mirrors database field name value.</summary>
			public const string NodeID = "NodeID";
			/// <summary>Mirrors database field name value.</summary>
			public const string IsDeleted = "IsDeleted";
			/// <summary>Mirrors database field name value.</summary>
			public const string IsDirectory = "IsDirectory";
			/// <summary>Mirrors database field name value.</summary>
			public const string IsVisible = "IsVisible";
			/// <summary>Mirrors database field name value.</summary>
			public const string LockUserID = "LockUserID";
			/// <summary>Mirrors database field name value.</summary>
			public const string Name = "Name";
			/// <summary>Mirrors database field name value.</summary>
			public const string ParentID = "ParentID";

			// ReSharper restore InconsistentNaming
		}

		// properties

		[VaultPrimaryKey]
		public int NodeID
		{
			get { return _nodeID; }
			set { _nodeID = value; }
		}

		public bool IsDeleted
		{
			get { return _isDeleted; }
			set { _isDeleted = value; }
		}
		
		public bool IsDirectory
		{
			get { return _isDirectory; }
			set { _isDirectory = value; }
		}
		
		public bool IsVisible
		{
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		/// <summary>
		/// Nullable, so an unlocked node stores NULL. The dependency sort ignores this key.
		/// </summary>
		[VaultForeignKey(typeof(UserEntity))]
		public int? LockUserID
		{
			get { return _lockUserID; }
			set { _lockUserID = value; }
		}
		
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Self reference: both orphan tracking and the dependency sort skip it.
		/// </summary>
		[VaultForeignKey(typeof(FileNodeEntity))]
		public int ParentID
		{
			get { return _parentID; }
			set { _parentID = value; }
		}
	}
}
