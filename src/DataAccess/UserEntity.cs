using System;

namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Provides relational database access to a LibUsers records.
	/// </summary>
	[VaultTable("LibUsers")]
	internal class UserEntity : GenericEntity<UserEntity>
	{
		/// <summary>
		/// FileNodeEntity.LockUserID refers to this key, so user rows are parents for orphan
		/// tracking whenever UserEntity is registered.
		/// </summary>
		private int _userID;
		/// <summary>
		/// RepositoryUser.GetUser searches on this field. The other name fields are only stored
		/// alongside it.
		/// </summary>
		private string _domainUserName;
		private string _userName;
		private string _displayName;
		private string _userPrincipalName;
		
		/// <summary>
		/// Type safe mirror of database field names.
		/// </summary>
		public class Field
		{
			// ReSharper disable InconsistentNaming

			/// <summary>Mirrors database field name value.</summary>
			public const string UserID = "UserID";
			/// <summary>Mirrors database field name value.</summary>
			public const string DomainUserName = "DomainUserName";
			/// <summary>Mirrors database field name value.</summary>
			public const string UserName = "UserName";
			/// <summary>Mirrors database field name value.</summary>
			public const string DisplayName = "DisplayName";
			/// <summary>Mirrors database field name value.</summary>
			public const string UserPrincipalName = "UserPrincipalName";

			// ReSharper restore InconsistentNaming
		}

		// properties

		[VaultPrimaryKey]
		public int UserID
		{
			get { return _userID; }
			set { _userID = value; }
		}

		public string DomainUserName
		{
			get { return _domainUserName; }
			set { _domainUserName = value; }
		}

		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		public string UserPrincipalName
		{
			get { return _userPrincipalName; }
			set { _userPrincipalName = value; }
		}
	}
}
