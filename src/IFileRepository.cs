/*
 * Declares a versioned file repository's operations on vault paths: listings, histories, gets and
 * puts, locking, deleting, renaming, copying, rollback, folders and purges, plus connection and
 * culture setup. A second interface covers whole-vault capture, restore and purge. Many changing
 * calls take a VaultItem of transaction properties and return a VaultItem limited to the requested
 * properties. Listing, get and exists calls take a VaultItem of criteria.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// The operations of a versioned file repository, each in its fullest form.
	/// </summary>
	public interface IFileRepository
	{
		/// <summary>
		/// Takes listing flags as well as criteria; the two history calls below take neither.
		/// </summary>
		ReadOnlyCollection<VaultItem> GetDirectoryListing(string directory, ListingFlags flags, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria);
		ReadOnlyCollection<VaultItem> GetFileHistory(string fileName, IEnumerable<VaultItem.Property> requestedProperties);
		ReadOnlyCollection<VaultItem> GetFileRevisionHistory(string fileName, IEnumerable<VaultItem.Property> requestedProperties);
		/// <summary>
		/// The only Get that returns no item; it takes a file system path as its target.
		/// </summary>
		void Get(string sourceFile, string fileSystemPath, VaultItem criteria);
		VaultItem Get(string path, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria);
		VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria);
		VaultItem Put(string fileName, VaultItem transactionProperties, PutFlags flags, IEnumerable<VaultItem.Property> requestedProperties);
		/// <summary>
		/// EnableDraft and Update take no transaction properties, unlike the lock and delete calls.
		/// </summary>
		int EnableDraft(string fileName);
		void Update(string fileName, byte[] data);
		/// <summary>
		/// The revision number is nullable, so a caller may give none.
		/// </summary>
		VaultItem Lock(string item, int? revisionNumber, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties);
		VaultItem Unlock(string item, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties);
		VaultItem Delete(string item, VaultItem transactionProperties, DeleteFlags flags, IEnumerable<VaultItem.Property> requestedProperties);
		VaultItem Undelete(string item, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties);
		VaultItem Rename(string name, string newName, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties);
		VaultItem Copy(string source, string destinationFolder, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties);
		/// <summary>
		/// The state ID is nullable in the same way.
		/// </summary>
		VaultItem Rollback(string fileName, VaultItem transactionProperties, int? stateId, IEnumerable<VaultItem.Property> requestedProperties);
		VaultItem MakeDirectory(string newDirectoryName, IEnumerable<VaultItem.Property> requestedProperties);
		bool Exists(string item, VaultItem criteria);
		void Purge(string item);
		void PurgeDeleted();
		void Connect();
		string GetConnectionString();
		void SetCulture(System.Globalization.CultureInfo culture);
		/// <summary>
		/// Set-only; no member here reads it back.
		/// </summary>
		bool IsSdk { set; }
		void ValidateRunPermission();
	}

	/// <summary>
	/// Whole-vault operations for diagnostics: capture to XML, restore from it, and purge everything.
	/// </summary>
	public interface IRepositoryDiagnostics
	{
		/// <summary>
		/// Capture and Restore both take the path of an XML file.
		/// </summary>
		void Capture(string xmlFile);
		void Restore(string xmlFile);
		void PurgeAll();
	}
}
