/*
 * Tests the entity data layer against a new test database. Each test gets its own connection from
 * TestDatabase.Connect, so no rows carry over between tests. The tests cover saving, finding,
 * updating and deleting an action entity, recording clients and users only once, and the janitor's
 * orphan cleanup and full purge.
 */
using Seagull.Librarian.Core.DataAccess;
using Xunit;

namespace Seagull.Librarian.Core.Tests
{
	public class DataAccessTests
	{
		[Fact]
		public void EntityIsSavedFoundUpdatedAndDeleted()
		{
			VaultConnection cn = TestDatabase.Connect();
			ActionEntity action = ActionEntity.Create(cn);
			action.Code = "TEST";
			action.Description = "It's new";
			// Save returns the row's id. The assertion treats int.MinValue as meaning no id was
			// assigned.
			int id = action.Save();
			Assert.NotEqual(int.MinValue, id);

			ActionEntity found = ActionEntity.Create(cn);
			found.Code = "TEST";
			// Find looks the row up by the Code field set above, returns its id and fills the
			// entity's other fields from the stored row.
			Assert.Equal(id, found.Find(ActionEntity.Field.Code));
			Assert.Equal("It's new", found.Description);
			// ResourceID was never set before saving, so it reads back as null.
			Assert.Null(found.ResourceID);

			found.Description = "changed";
			Assert.Equal(id, found.Save());
			Assert.Equal("changed", ActionEntity.FindByID(cn, id).Description);

			Assert.True(ActionEntity.DeleteByID(cn, id));
			Assert.Null(ActionEntity.FindByID(cn, id));
		}

		[Fact]
		public void ClientAndUserAreRecordedOnce()
		{
			VaultConnection cn = TestDatabase.Connect();
			// A second call with the same name must return the same id, and a different name must
			// return a new one.
			int first = RepositorySupport.GetClientID(cn, "first");
			Assert.Equal(first, RepositorySupport.GetClientID(cn, "first"));
			Assert.NotEqual(first, RepositorySupport.GetClientID(cn, "second"));

			RepositoryUser user = RepositoryUser.GetCurrentUser(cn);
			Assert.Equal(user.Entity.UserID, RepositoryUser.GetCurrentUser(cn).Entity.UserID);
			Assert.Equal(System.Environment.UserName, user.Entity.UserName);
			// Both GetCurrentUser calls leave only one user row.
			Assert.Single(UserEntity.Create(cn).FindAll());
		}

		[Fact]
		public void JanitorDeletesOrphansAndPurgeEmptiesTheVault()
		{
			VaultConnection cn = TestDatabase.Connect();
			int orphan = RepositorySupport.GetClientID(cn, "orphan");
			int kept = RepositorySupport.GetClientID(cn, "kept");
			ItemTransactionEntity first = SaveTransaction(cn, orphan);
			ItemTransactionEntity second = SaveTransaction(cn, kept);
			SaveTransaction(cn, kept);

			// After these two deletes, client "orphan" has no transaction left, while "kept" still
			// has the third one saved above. So Cleanup removes only the first client.
			first.Delete(ItemTransactionEntity.Field.TransactionID);
			second.Delete(ItemTransactionEntity.Field.TransactionID);
			cn.Janitor.Cleanup();
			Assert.Null(ClientEntity.FindByID(cn, orphan));
			Assert.NotNull(ClientEntity.FindByID(cn, kept));

			// Transactions and the kept client still exist here, so the vault is not yet empty.
			Assert.False(EntityJanitor.IsVaultEmpty(cn));
			EntityJanitor.Purge(cn);
			Assert.True(EntityJanitor.IsVaultEmpty(cn));
		}

		/// <summary>
		/// Saves a transaction for the given client and the current user, and returns it so the
		/// caller can delete it by TransactionID.
		/// </summary>
		private static ItemTransactionEntity SaveTransaction(VaultConnection cn, int clientID)
		{
			ItemTransactionEntity transaction = ItemTransactionEntity.Create(cn);
			transaction.ClientID = clientID;
			transaction.UserID = RepositorySupport.GetUserID(cn);
			transaction.Save();
			return transaction;
		}
	}
}
