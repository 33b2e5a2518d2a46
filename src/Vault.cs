/*
 * Exposes a public file-repository API that turns caller strings into VString paths and forwards
 * each operation to Repository. Almost every call follows the same pattern: any exception goes to
 * HandleException, which may show a message box, and is then rethrown unchanged. Shorter overloads
 * fill in defaults before forwarding: ListingFlags.None, PutFlags.None, a null criteria,
 * DefaultRequestedProperties (every Property value except Bytes and Preview), or a new VaultItem
 * carrying only a comment. Exists differs in that it returns false on any exception. SetCulture,
 * IsSdk and ValidateRunPermission bypass the handler.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using Seagull.Security;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Seagull.Librarian.Core.Properties;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core
{
	public class Vault: IFileRepository, IRepositoryDiagnostics
	{
		// properties requested by repository methods when none are specified by the caller
		private List<VaultItem.Property>	_defaultRequestedProperties;

		/// <summary>
		/// Returns the contents of the directory.
		/// </summary>
		/// <param name="directory"></param>
		/// <returns></returns>
		public ReadOnlyCollection<VaultItem> GetDirectoryListing(string directory)
		{
			// Using DefaultRequestedProperties here requests every item property except Bytes and
			// Preview, with no flags and no criteria filter.
			return GetDirectoryListing(directory, ListingFlags.None, DefaultRequestedProperties, null);
		}

		public ReadOnlyCollection<VaultItem> GetDirectoryListing(string directory, ListingFlags flags)
		{
			return GetDirectoryListing(directory, flags, DefaultRequestedProperties, null);
		}

		public ReadOnlyCollection<VaultItem> GetDirectoryListing(string directory, ListingFlags flags, VaultItem criteria)
		{
			return GetDirectoryListing(directory, flags, DefaultRequestedProperties, criteria);
		}

		public ReadOnlyCollection<VaultItem> GetDirectoryListing(string directory, ListingFlags flags, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria)
		{
			ReadOnlyCollection<VaultItem> records = null;
			try
			{
				// Path conversion happens inside the try, so an exception from VString goes
				// through the same handler as one from the listing itself.
				VString dir = new VString(directory);
				records = Repository.GetDirectoryListing(dir, requestedProperties, criteria, flags);
			}
			catch (Exception ex)
			{
				// HandleException only reports the error; the bare throw then rethrows the
				// original exception with its stack trace, so callers always see the failure.
				HandleException(ex);
				throw;
			}
			return records;
		}

		public ReadOnlyCollection<VaultItem> GetFileHistory(string fileName)
		{
			return GetFileHistory(fileName, DefaultRequestedProperties);
		}

		public ReadOnlyCollection<VaultItem> GetFileHistory(string fileName, IEnumerable<VaultItem.Property> requestedProperties)
		{
			ReadOnlyCollection<VaultItem> records = null;
			try
			{
				VString vaultFile = new VString(fileName);
				// The two history methods differ only in this last argument to
				// Repository.GetFileHistory: false here, true in GetFileRevisionHistory.
				records = Repository.GetFileHistory(vaultFile, requestedProperties, false);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
			return records;
		}

		public ReadOnlyCollection<VaultItem> GetFileRevisionHistory(string fileName)
		{
			return GetFileRevisionHistory(fileName, DefaultRequestedProperties);
		}

		public ReadOnlyCollection<VaultItem> GetFileRevisionHistory(string fileName, IEnumerable<VaultItem.Property> requestedProperties)
		{
			ReadOnlyCollection<VaultItem> records = null;
			try
			{
				VString vaultFile = new VString(fileName);
				records = Repository.GetFileHistory(vaultFile, requestedProperties, true);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
			return records;
		}

		public void Get(string sourceFile, string fileSystemPath)
		{
			Get(sourceFile, fileSystemPath, null);
		}

		/// <summary>
		/// Gets a copy of a file from the repository and saves it in the designated path.
		/// </summary>
		/// <param name="sourceFile">File location in the form of "root:/folder1/folder2/file"</param>
		/// <param name="fileSystemPath">Valid local file path.</param>
		public void Get(string sourceFile, string fileSystemPath, VaultItem criteria)
		{
			try
			{
				VString vaultFile = new VString(sourceFile);

				// request properties specifically required	to save the file to disk
				VaultItem.Property[] properties = new VaultItem.Property[]
				{
					VaultItem.Property.Path, 
					VaultItem.Property.Name,
					VaultItem.Property.Bytes,
					VaultItem.Property.Size
				};

				// Only Path, Name, Bytes and Size are requested, because writing to disk needs the
				// content and its length; the default property list leaves Bytes out.
				VaultItem fileNode = Repository.Get(vaultFile, properties, criteria);
				// A null result becomes a VaultException with the RevisionNotFound code, which the
				// catch below reports and rethrows like any other error.
				if (fileNode == null)
				{
					throw new VaultException(Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound);
				}

				// save the file
				using (Stream stream = new FileStream(fileSystemPath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					// FileMode.Create overwrites an existing file and FileShare.None blocks other
					// opens while writing; exactly Size bytes of FileData are written, so FileData
					// must hold at least that many or Write throws.
					stream.Write(fileNode.FileData, 0, fileNode.Size);
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Items are retrieved from the repository by virtual path.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="requestedProperties"></param>
		/// <returns></returns>
		public VaultItem Get(string path, params VaultItem.Property[] requestedProperties)
		{
			// The params array is passed on as an IEnumerable, so this resolves to the
			// three-argument overload with a null criteria.
			return Get(path, requestedProperties, null);
		}

		/// <summary>
		/// Items are retrieved from the repository by virtual path.
		/// </summary>
		/// <param name="path"></param>
		public VaultItem Get(string path, IEnumerable<VaultItem.Property> requestedProperties)
		{
			return Get(path, requestedProperties, null);
		}

		/// <summary>
		/// Items are retrieved from the repository by virtual path.
		/// </summary>
		/// <param name="path"></param>
		public VaultItem Get(string path, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria)
		{
			VaultItem itemProperties = null;
			try
			{
				itemProperties = Repository.Get(new VString(path), requestedProperties, criteria);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
			return itemProperties;
		}

		/// <summary>
		/// Items are retrieved from the repository by ID.
		/// </summary>
		/// <param name="itemID"></param>
		/// <param name="requestedProperties"></param>
		/// <returns></returns>
		public VaultItem Get(int itemID, params VaultItem.Property[] requestedProperties)
		{
			return Get(itemID, requestedProperties, null);
		}

		/// <summary>
		/// Items are retrieved from the repository by ID.
		/// </summary>
		/// <param name="itemID"></param>
		public VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requestedProperties)
		{
			return Get(itemID, requestedProperties, null);
		}

		/// <summary>
		/// Items are retrieved from the repository by ID.
		/// </summary>
		/// <param name="itemID"></param>
		public VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria)
		{
			VaultItem itemProperties = null;
			try
			{
				// Lookup by ID skips VString conversion; only Repository.Get can fail here.
				itemProperties = Repository.Get(itemID, requestedProperties, criteria);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
			return itemProperties;
		}

		public void Put(string fileName, VaultItem transactionProperties)
		{
			// Unlike the listing overloads, this passes null rather than
			// DefaultRequestedProperties, and the returned VaultItem is discarded.
			Put(fileName, transactionProperties, PutFlags.None, null);
		}

		/// <summary>
		/// Uploads a file into the repository and assigns it to the specified folder.
		/// </summary>
		/// <param name="fileName">The full file name including the path.</param>
		public VaultItem Put(string fileName, VaultItem transactionProperties, PutFlags flags, IEnumerable<VaultItem.Property> requestedProperties)
		{
			try
			{
				VString vaultFile = new VString(fileName);
				// Returning inside the try is enough because the catch always rethrows, so no path
				// leaves the method without a value.
				return Repository.Put(vaultFile, transactionProperties, flags, requestedProperties);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public int EnableDraft(string fileName)
		{
			try
			{
				VString vaultFile = new VString(fileName);
				// The int returned by Repository.EnableDraft is passed straight to the caller.
				return Repository.EnableDraft(vaultFile);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Update(string fileName, byte[] data)
		{
			try
			{
				VString vaultFile = new VString(fileName);
				Repository.Update(vaultFile, data);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Lock(string item)
		{
			// No revision, transaction properties or requested properties are supplied to the
			// lock.
			Lock(item, null, null, null);
		}

		public void Lock(string item, int? revisionNumber)
		{
			Lock(item, revisionNumber, null, null);
		}

		public VaultItem Lock(string item, int? revisionNumber, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
		{
			try
			{
				VString file = new VString(item);
				// Lock and Unlock share Repository.Lock; true asks for a lock, and only Lock
				// forwards a revision number, since Unlock always sends null.
				return Repository.Lock(file, true, revisionNumber, transactionProperties, requestedProperties);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Unlock(string item)
		{
			Unlock(item, null, null);
		}

		public VaultItem Unlock(string item, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
		{
			try
			{
				VString file = new VString(item);
				return Repository.Lock(file, false, null, transactionProperties, requestedProperties);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Delete(string item, string comment)
		{
			VaultItem transactionProperties = new VaultItem();
			transactionProperties.Comment = comment;

			// The comment-only overload always deletes recursively; the comment travels as the
			// Comment of a new VaultItem.
			Delete(item, transactionProperties, DeleteFlags.Recursive, null);
		}

		public VaultItem Delete(string item, VaultItem transactionProperties, DeleteFlags flags, IEnumerable<VaultItem.Property> requestedProperties)
		{
			try
			{
				VString file = new VString(item);
				return Repository.Delete(file, transactionProperties, flags, requestedProperties);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Undelete(string item, string comment)
		{
			VaultItem transactionProperties = new VaultItem();
			transactionProperties.Comment = comment;

			// As with Delete, the comment is the only transaction property and no properties are
			// requested back.
			Undelete(item, transactionProperties, null);
		}

		public VaultItem Undelete(string item, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
		{
			try
			{
				VString file = new VString(item);
				return Repository.Undelete(file, transactionProperties, requestedProperties);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Rename(string name, string newName, string comment)
		{
			VaultItem transactionProperties = new VaultItem();
			transactionProperties.Comment = comment;

			// Result discarded; callers needing the renamed item must use the four-argument
			// overload.
			Rename(name, newName, transactionProperties, null);
		}

		public VaultItem Rename(string name, string newName, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
		{
			try
			{
				VString file = new VString(name);
				// Both names are converted before the call, so an invalid old or new name fails
				// before Repository is reached.
				VString newFile = new VString(newName);

				return Repository.Rename(file, newFile, transactionProperties, requestedProperties);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Copy(string source, string destinationFolder, string comment)
		{
			VaultItem transactionProperties = new VaultItem();
			transactionProperties.Comment = comment;

			Copy(source, destinationFolder, transactionProperties, null);
		}

		public VaultItem Copy(string source, string destinationFolder, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties)
		{
			try
			{
				VString file = new VString(source);
				VString folder = new VString(destinationFolder);
				// The destination is converted as its own VString path, separately from the source
				// file.
				return Repository.Copy(file, folder, transactionProperties, requestedProperties);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Rollback(string fileName, string comment, int? stateId)
		{
			VaultItem transactionProperties = new VaultItem();
			transactionProperties.Comment = comment;

			// stateId is forwarded unchanged, including null.
			Rollback(fileName, transactionProperties, stateId, null);
		}

		public VaultItem Rollback(string fileName, VaultItem transactionProperties, int? stateId, IEnumerable<VaultItem.Property> requestedProperties)
		{
			try
			{
				VString file = new VString(fileName);
				return Repository.Rollback(file, transactionProperties, stateId, requestedProperties);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void MakeDirectory(string newDirectoryName)
		{
			try
			{
				VString newDirectory = new VString(newDirectoryName);
				// Passing null requested properties and ignoring the result; the overload below
				// returns the created item instead.
				Repository.CreateDirectory(newDirectory, null);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public VaultItem MakeDirectory(string newDirectoryName, IEnumerable<VaultItem.Property> requestedProperties)
		{
			try
			{
				VString newDirectory = new VString(newDirectoryName);
				return Repository.CreateDirectory(newDirectory, requestedProperties);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public bool Exists(string item)
		{
			return Exists(item, null);
		}

		public bool Exists(string item, VaultItem criteria)
		{
			// Any exception, including one from VString on a bad path, makes this return false
			// without calling HandleException, so callers cannot tell an error from a missing
			// item.
			bool exists = false;
			try
			{
				VString file = new VString(item);
				exists = Repository.Exists(file, criteria);
			}
			catch
			{
				return false;
			}
			return exists;
		}

		public void Purge(string item)
		{
			try
			{
				VString file = new VString(item);
				// Purge takes a single path, while PurgeDeleted and PurgeAll below take no
				// arguments and act on the whole repository.
				Repository.Purge(file);
			}
			catch(Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void PurgeDeleted()
		{
			try
			{
				Repository.PurgeDeleted();
			}
			catch(Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void PurgeAll()
		{
			try
			{
				Repository.PurgeAll();
			}
			catch(Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Capture(string xmlFile)
		{
			try
			{
				// The XML file name goes to Repository as a plain string, not a VString, because
				// it names a local file rather than a repository path.
				Repository.Capture(xmlFile);
			}
			catch(Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Restore(string xmlFile)
		{
			try
			{
				Repository.Restore(xmlFile);
			}
			catch(Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void Connect()
		{
			try
			{
				// Connect uses the same report-and-rethrow handling as the other operations, so a
				// failed connection reaches the caller as the original exception.
				Repository.Connect();
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public string GetConnectionString()
		{
			try
			{
				// The connection string comes straight from Repository; errors are reported and
				// rethrown.
				return Repository.GetConnectionString();
			}
			catch(Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		public void SetCulture(System.Globalization.CultureInfo culture)
		{
			// No try/catch here: an exception from the setter reaches the caller without going
			// through HandleException.
			Repository.CultureInfo = culture;
		}

		#region Implementation

		/// <summary>
		/// Gets a list of default VaultItem properties to harvest when none are specified by the caller.
		/// </summary>
		private IEnumerable<VaultItem.Property> DefaultRequestedProperties 
		{
			get 
			{
				// Built on first access and kept for this Vault instance's lifetime; every default
				// caller shares the same list, ordered as Enum.GetValues returns the values.
				if (_defaultRequestedProperties == null)
				{
					_defaultRequestedProperties  = new List<VaultItem.Property>();
					foreach (VaultItem.Property itemProperty in Enum.GetValues(typeof(VaultItem.Property)))
					{
						// Bytes and Preview are left out so default requests never ask for file
						// content or preview data; callers must request them explicitly, as Get to
						// disk does.
						if (itemProperty != VaultItem.Property.Bytes && itemProperty != VaultItem.Property.Preview)
						{
							_defaultRequestedProperties.Add(itemProperty);
						}
					}
				}
				return _defaultRequestedProperties;
			}
		}

		private void HandleException(Exception ex)
		{
			// Settings is created on each call, so ShowExceptionMessages is read again for every
			// exception.
			Properties.Settings settings = new Seagull.Librarian.Core.Properties.Settings();
			if (settings.ShowExceptionMessages)
			{
				string errorTitle = "Vault Interface Library";

				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append(ex.Message);
				
				sb.Append("\n\n");
				sb.Append(ex.StackTrace);

				// MessageBox.Show is modal, so the calling thread waits until the box is dismissed
				// before the caller's rethrow runs.
				System.Windows.Forms.MessageBox.Show(sb.ToString(), errorTitle);
			}
		}
	
		#endregion Implementation

		#region Run-Time Security Operations

		/// <summary>
		/// Determines if security is enabled for Vault Server.
		/// </summary>
		public bool IsSdk 
		{
			// Setter only: the value is stored in SecuritySupport.ValidationEnabled, not in a
			// field of this class.
			set { SecuritySupport.ValidationEnabled = value; }
		}

		/// <summary>
		/// Makes sure the caller has permission to invoke 
		/// methods associated with Vault Console
		/// </summary>
		public void ValidateRunPermission() 
		{
			// Permission checking is left to SecuritySupport for the RunTime permission type; any
			// exception it throws is not passed through HandleException.
			SecuritySupport.ValidatePermission(LibrarianSecurityPermissionType.RunTime);
		}

		#endregion
	}
}
