namespace Seagull.Librarian.Core.DataAccess
{
	/// <summary>
	/// Provides relational database access to LibItemPreview records.
	/// </summary>
	[VaultTable("LibItemPreviews")]
	internal class ItemPreviewEntity : GenericEntity<ItemPreviewEntity>
	{
		private int _previewID;
		/// <summary>
		/// A null value is written as NULL. An empty array is written as the literal 0x0.
		/// </summary>
		private byte[] _data;

		/// <summary>
		/// Type safe mirror of database field names.
		/// </summary>
		public class Field
		{
			// ReSharper disable InconsistentNaming

			/// <summary>Mirrors database field name value.</summary>
			public const string PreviewID = "PreviewID";
			/// <summary>Mirrors database field name value.</summary>
			public const string Data = "Data";

			// ReSharper restore InconsistentNaming
		}

		// properties

		[VaultPrimaryKey]
		public int PreviewID
		{
			get { return _previewID; }
			set { _previewID = value; }
		}

		public byte[] Data
		{
			get { return _data; }
			set { _data = value; }
		}
	}
}
