/*
 * Tests vault administration: purging nodes together with the users and clients they leave unused,
 * capturing the vault to XML and restoring it only into an empty vault, and permission checks when
 * the vault runs as an SDK.
 */
using System.Security;
using System.Security.Principal;
using System.Text;
using Seagull.Librarian.Core.DataAccess;
using Xunit;

namespace Seagull.Librarian.Core.Tests
{
	public class VaultAdministrationTests
	{
		[Fact]
		public void PurgeRemovesNodesAndTheUsersAndClientsLeftUnused()
		{
			Vault vault = TestDatabase.Vault();
			vault.MakeDirectory("vault:/old");
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("a"));
			VaultItem other = TestDatabase.Content("b");
			other[VaultItem.Property.Computer] = "other-pc";
			// These properties make the second Put come from another user on another computer.
			// That user is the one expected to survive the first purge.
			other[VaultItem.Property.DomainUserName] = "other";
			other[VaultItem.Property.UserName] = "other";
			other[VaultItem.Property.UserPrincipalName] = null;
			other[VaultItem.Property.UserDisplayName] = null;
			vault.Put("vault:/old/b.txt", other);

			// Purging a.txt leaves the current user and client with no remaining use, so only
			// "other" and "other-pc" are left.
			vault.Purge("vault:/docs/a.txt");
			Assert.False(vault.Exists("vault:/docs/a.txt"));
			Assert.Equal("other", Assert.Single(UserEntity.Create(Repository.Connection).FindAll()).UserName);
			Assert.Equal("other-pc", Assert.Single(ClientEntity.Create(Repository.Connection).FindAll()).Name);

			vault.Delete("vault:/old", "old");
			// Deleting the folder and purging deleted nodes removes old and b.txt, which leaves no
			// users, clients or item rows at all. Only docs remains in the listing.
			vault.PurgeDeleted();
			Assert.Equal("docs", Assert.Single(vault.GetDirectoryListing("vault:/"))[VaultItem.Property.Name]);
			Assert.Empty(UserEntity.Create(Repository.Connection).FindAll());
			Assert.Empty(ClientEntity.Create(Repository.Connection).FindAll());
			Assert.Empty(ItemEntity.Create(Repository.Connection).FindAll());
		}

		[Fact]
		public void CaptureRestoresIntoAnEmptyVault()
		{
			Vault vault = TestDatabase.Vault();
			VaultItem first = TestDatabase.Content("one");
			first[VaultItem.Property.Preview] = new byte[] { 1, 2 };
			vault.Put("vault:/docs/a.txt", first);
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("two"));
			vault.Capture("capture.xml");
			// Restore throws while the vault still holds data.
			Assert.Throws<VaultException>(() => vault.Restore("capture.xml"));

			// PurgeAll removes even the root "vault:/", and that leaves the database empty enough
			// for Restore.
			vault.PurgeAll();
			Assert.False(vault.Exists("vault:/"));
			Assert.True(EntityJanitor.IsVaultEmpty(Repository.Connection));

			vault.Restore("capture.xml");
			Assert.Equal("two", TestDatabase.Read(vault, "vault:/docs/a.txt", null));
			VaultItem criteria = new VaultItem();
			// The preview given with revision 1 must survive the capture and restore, as must both
			// revisions of history.
			criteria[VaultItem.Property.Revision] = 1;
			Assert.Equal(new byte[] { 1, 2 }, vault.Get("vault:/docs/a.txt", new[] { VaultItem.Property.Preview }, criteria)[VaultItem.Property.Preview]);
			Assert.Equal(2, vault.GetFileHistory("vault:/docs/a.txt").Count);
		}

		[Fact]
		public void SdkValidationNeedsAnAdministratorOrAPublishedRevision()
		{
			Vault vault = TestDatabase.Vault();
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("one"));
			vault.Put("vault:/docs/a.txt", TestDatabase.Content("two"));
			// The expected outcome depends on whether the account running the tests is a Windows
			// administrator.
			bool administrator = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
			vault.IsSdk = true;
			try
			{
				if (administrator)
				{
					vault.ValidateRunPermission();
					Assert.Equal("two", TestDatabase.Read(vault, "vault:/docs/a.txt", null));
				}
				else
				{
					Assert.Throws<SecurityException>(() => vault.ValidateRunPermission());
					Assert.Throws<SecurityException>(() => TestDatabase.Read(vault, "vault:/docs/a.txt", null));
				}

				// After this rollback, the read of "one" is expected to succeed even for a
				// non-administrator. The preceding non-administrator checks expected
				// SecurityException.
				vault.Rollback("vault:/docs/a.txt", "published", 2);
				Assert.Equal("one", TestDatabase.Read(vault, "vault:/docs/a.txt", null));
			}
			finally
			{
				// Clears the SDK flag whatever the outcome of the assertions.
				vault.IsSdk = false;
			}
		}
	}
}
