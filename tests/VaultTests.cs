/*
 * Tests the public Vault operations, each on a new database holding "vault:/docs". The operations
 * covered are making folders, putting and getting revisions, listings and existence checks under
 * criteria, localized history, locks across users, delete and undelete, rename and copy, rollback,
 * and draft updates. Helper methods build one-property criteria and pull one property from every
 * item of a result list.
 */
using System.Globalization;
using System.Text;
using Xunit;

namespace Seagull.Librarian.Core.Tests
{
	public class VaultTests
	{
		/// <summary>
		/// Builds criteria holding a single property, such as Revision set to 1.
		/// </summary>
		private static VaultItem Criteria(VaultItem.Property property, object value)
		{
			VaultItem criteria = new VaultItem();
			criteria[property] = value;
			return criteria;
		}

		/// <summary>
		/// Returns the given property of each item, in list order. It throws if an item lacks that
		/// property.
		/// </summary>
		private static object[] Values(System.Collections.Generic.IList<VaultItem> items, VaultItem.Property property)
		{
			object[] values = new object[items.Count];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = items[i][property];
			}
			return values;
		}

		[Fact]
		public void ConnectsToTheConfiguredDatabase()
		{
			Vault vault = TestDatabase.Vault();
			// The database file is named in App.config, so the connection string must mention it.
			Assert.Contains("vault-tests.db", vault.GetConnectionString());
		}

		[Fact]
		public void MakeDirectoryNeedsItsParent()
		{
			Vault vault = TestDatabase.Vault();
			Assert.True(vault.Exists("vault:/"));
			Assert.True((bool)vault.Get("vault:/docs", VaultItem.Property.IsDirectory)[VaultItem.Property.IsDirectory]);
			// A folder whose parent does not exist is refused, and so is a path that does not
			// start at the vault root.
			Assert.Throws<VaultException>(() => vault.MakeDirectory("vault:/missing/folder"));
			Assert.Throws<VaultException>(() => vault.MakeDirectory("no root"));
		}

		[Fact]
		public void PutAddsThenChecksInAndGetReadsEachRevision()
		{
			Vault vault = TestDatabase.Vault();
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("one"));
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("two"));

			Assert.Equal("two", TestDatabase.Read(vault, "vault:/docs/a.txt", null));
			Assert.Equal("one", TestDatabase.Read(vault, "vault:/docs/a.txt", Criteria(VaultItem.Property.Revision, 1)));
			// Only two revisions exist, so asking for revision 3 fails with RevisionNotFound
			// rather than a plain error.
			VaultException missing = Assert.Throws<VaultException>(() => TestDatabase.Read(vault, "vault:/docs/a.txt", Criteria(VaultItem.Property.Revision, 3)));
			Assert.Equal(VaultException.Code.RevisionNotFound, missing.ErrorCode);

			VaultItem item = vault.Get("vault:/docs/a.txt", VaultItem.Property.ItemID, VaultItem.Property.HeadRevision, VaultItem.Property.Path);
			Assert.Equal(2, item[VaultItem.Property.HeadRevision]);
			VaultItem byID = vault.Get((int)item[VaultItem.Property.ItemID], VaultItem.Property.Path, VaultItem.Property.Size);
			Assert.Equal("vault:/docs/a.txt", byID[VaultItem.Property.Path]);
			// Size is the byte count of the head content "two" in UTF-8, which is 3.
			Assert.Equal(3, byID.Size);
		}

		[Fact]
		public void ListingAndExistsFollowCriteria()
		{
			Vault vault = TestDatabase.Vault();
			vault.MakeDirectory("vault:/docs/sub");
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("a"));
			vault.Put("vault:/docs/b.txt", TestDatabase.Content("b"));
			vault.Put("vault:/docs/b.txt", TestDatabase.Content("bb"));

			// The three entries are the sub folder, a.txt and b.txt.
			Assert.Equal(3, vault.GetDirectoryListing("vault:/docs").Count);
			// Only b.txt has head revision 2, and a listing does not carry the file content.
			VaultItem two = Assert.Single(vault.GetDirectoryListing("vault:/docs", ListingFlags.None, Criteria(VaultItem.Property.HeadRevision, 2)));
			Assert.Equal("b.txt", two[VaultItem.Property.Name]);
			Assert.False(two.ContainsKey(VaultItem.Property.Bytes));

			Assert.True(vault.Exists("vault:/docs/b.txt", Criteria(VaultItem.Property.Revision, 1)));
			// a.txt has a single revision, so revision 2 does not exist.
			Assert.False(vault.Exists("vault:/docs/a.txt", Criteria(VaultItem.Property.Revision, 2)));
			Assert.False(vault.Exists("vault:/docs/c.txt"));
		}

		[Fact]
		public void HistoryNamesActionsInTheCultureSet()
		{
			Vault vault = TestDatabase.Vault();
			VaultItem first = TestDatabase.Content("one");
			first.Comment = "first";
			vault.Put("vault:/docs/a.txt", first);
			vault.Lock("vault:/docs/a.txt");
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("two"));

			vault.SetCulture(CultureInfo.InvariantCulture);
			// Lock adds a Check Out entry, and the second Put adds a Check In entry.
			Assert.Equal(new object[] { "Add", "Check Out", "Check In" }, Values(vault.GetFileHistory("vault:/docs/a.txt"), VaultItem.Property.Action));
			vault.SetCulture(new CultureInfo("de"));
			// Revision history holds only the entries that made revisions, so there is no
			// check-out entry. Action names follow the German culture set just before.
			var revisions = vault.GetFileRevisionHistory("vault:/docs/a.txt");
			Assert.Equal(new object[] { "Hinzufügen", "Einchecken" }, Values(revisions, VaultItem.Property.Action));
			Assert.Equal("first", revisions[0].Comment);
			Assert.Equal(2, revisions[1][VaultItem.Property.Revision]);
			// Resets the culture so the tests that follow see the default names.
			vault.SetCulture(null);
		}

		[Fact]
		public void LockRecordsItsRevisionAndRefusesOtherUsers()
		{
			Vault vault = TestDatabase.Vault();
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("one"));
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("two"));
			vault.Lock("vault:/docs/a.txt", 1);
			// The history is Add, Check In, then this lock at index 2, which records revision 1 as
			// asked.
			VaultItem checkOut = vault.GetFileHistory("vault:/docs/a.txt")[2];
			Assert.Equal(TransactionType.CheckOut, checkOut[VaultItem.Property.TransactionType]);
			Assert.Equal(1, checkOut[VaultItem.Property.Revision]);
			Assert.Equal(true, vault.Get("vault:/docs/a.txt", VaultItem.Property.Locked)[VaultItem.Property.Locked]);
			// The file is already locked and has only two revisions, and this lock attempt fails.
			Assert.Throws<VaultException>(() => vault.Lock("vault:/docs/a.txt", 5));

			VaultItem other = TestDatabase.Content("three");
			other[VaultItem.Property.DomainUserName] = @"DOMAIN\other";
			other[VaultItem.Property.UserName] = "other";
			other[VaultItem.Property.UserPrincipalName] = "other@domain";
			other[VaultItem.Property.UserDisplayName] = "Other";
			// The file is locked by the current user, so a Put on behalf of another user is
			// refused.
			Assert.Throws<VaultException>(() => vault.Put("vault:/docs/a.txt", other));
			vault.Unlock("vault:/docs/a.txt");
			// Locks on behalf of the other user. From then on, the current user's Put is refused.
			vault.Lock("vault:/docs/a.txt", null, other, null);
			Assert.Equal(@"DOMAIN\other", vault.Get("vault:/docs/a.txt", VaultItem.Property.LockedByUser)[VaultItem.Property.LockedByUser]);
			Assert.Throws<VaultException>(() => vault.Put("vault:/docs/a.txt", TestDatabase.Content("four")));
			other[VaultItem.Property.UserDisplayName] = "Other, renamed";
			// The same user with a changed display name may still check in, and the check-in
			// releases the lock.
			vault.Put("vault:/docs/a.txt", other);
			Assert.Equal(false, vault.Get("vault:/docs/a.txt", VaultItem.Property.Locked)[VaultItem.Property.Locked]);
		}

		[Fact]
		public void DeleteNeedsRecursiveForAFullFolderAndUndeleteRestores()
		{
			Vault vault = TestDatabase.Vault();
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("a"));
			// Without Recursive, a folder that still holds a.txt cannot be deleted. The
			// two-argument call that follows succeeds on the same folder.
			Assert.Throws<VaultException>(() => vault.Delete("vault:/docs", null, DeleteFlags.None, null));
			vault.Delete("vault:/docs", "gone");
			Assert.Empty(vault.GetDirectoryListing("vault:/"));
			Assert.False(vault.Exists("vault:/docs/a.txt"));

			vault.Undelete("vault:/docs", "back");
			Assert.Equal("a", TestDatabase.Read(vault, "vault:/docs/a.txt", null));
			// Deleting and restoring the folder also records Delete and Undelete in the history of
			// the file inside it.
			Assert.Equal(new object[] { "Add", "Delete", "Undelete" }, Values(vault.GetFileHistory("vault:/docs/a.txt"), VaultItem.Property.Action));
		}

		[Fact]
		public void RenameMovesAndCopyAddsTheHeadContent()
		{
			Vault vault = TestDatabase.Vault();
			vault.MakeDirectory("vault:/other");
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("a"));
			vault.Rename("vault:/docs/a.txt", "vault:/docs/b.txt", "renamed");
			vault.Rename("vault:/docs/b.txt", "vault:/other/c.txt", "moved");
			Assert.Empty(vault.GetDirectoryListing("vault:/docs"));
			Assert.Equal("a", TestDatabase.Read(vault, "vault:/other/c.txt", null));

			vault.Copy("vault:/other/c.txt", "vault:/docs", "copied");
			Assert.Equal("a", TestDatabase.Read(vault, "vault:/docs/c.txt", null));
			// A copy starts its own history with a single Add. The source keeps its Add and both
			// renames, three entries in all.
			Assert.Equal(new object[] { "Add" }, Values(vault.GetFileHistory("vault:/docs/c.txt"), VaultItem.Property.Action));
			Assert.Equal(3, vault.GetFileHistory("vault:/other/c.txt").Count);
		}

		[Fact]
		public void RollbackRestoresThePreviousContentInAState()
		{
			Vault vault = TestDatabase.Vault();
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("one"));
			// Rollback needs an earlier revision, and here only revision 1 exists.
			Assert.Throws<VaultException>(() => vault.Rollback("vault:/docs/a.txt", "none before", null));
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("two"));
			vault.Rollback("vault:/docs/a.txt", "back", null);
			VaultItem head = vault.Get("vault:/docs/a.txt", VaultItem.Property.HeadRevision, VaultItem.Property.State, VaultItem.Property.IsPublished);
			// Rollback adds revision 3 holding the content of revision 1, in the Unpublished
			// state.
			Assert.Equal(3, head[VaultItem.Property.HeadRevision]);
			Assert.Equal("Unpublished", head[VaultItem.Property.State]);
			Assert.Equal("one", TestDatabase.Read(vault, "vault:/docs/a.txt", null));

			// With these arguments, rollback returns to the previous content "two" and leaves the
			// head published.
			vault.Rollback("vault:/docs/a.txt", "published", 2);
			Assert.Equal("two", TestDatabase.Read(vault, "vault:/docs/a.txt", null));
			Assert.Equal(true, vault.Get("vault:/docs/a.txt", VaultItem.Property.IsPublished)[VaultItem.Property.IsPublished]);
		}

		[Fact]
		public void UpdateReplacesTheHeadOnlyInDraft()
		{
			Vault vault = TestDatabase.Vault();
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("one"));
			// Update is refused until draft is enabled, and EnableDraft returns 1 here.
			Assert.Throws<VaultException>(() => vault.Update("vault:/docs/a.txt", Encoding.UTF8.GetBytes("x")));
			Assert.Equal(1, vault.EnableDraft("vault:/docs/a.txt"));
			vault.Update("vault:/docs/a.txt", Encoding.UTF8.GetBytes("draft"));
			Assert.Equal("draft", TestDatabase.Read(vault, "vault:/docs/a.txt", null));
			Assert.Equal(true, vault.Get("vault:/docs/a.txt", VaultItem.Property.IsInDraft)[VaultItem.Property.IsInDraft]);

			vault.Put("vault:/docs/a.txt", TestDatabase.Content("two"));
			// A Put after the draft leaves draft mode, so Update is refused again.
			Assert.Throws<VaultException>(() => vault.Update("vault:/docs/a.txt", Encoding.UTF8.GetBytes("x")));
		}
	}
}
