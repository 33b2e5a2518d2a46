namespace Seagull.Librarian.Core
{
	/// <summary>
	/// The actions recorded in an item's history.
	/// </summary>
	public enum TransactionType
	{
		Add,
		Rollback,
		Delete,
		Undelete,
		Rename,
		ChangeState,
		CheckOut,
		CheckIn,
		Revert,
		AddComment,
	}
}
