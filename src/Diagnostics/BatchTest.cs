using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core.Diagnostics
{
	/// <summary>
	/// A check run against the vault database; a batch test may run others through RunTest.
	/// </summary>
	internal abstract class BatchTest
	{
		protected VaultConnection _cn;

		public VaultConnection Connection
		{
			get { return _cn; }
			set { _cn = value; }
		}

		protected abstract void OnRun();

		protected void RunTest(BatchTest test)
		{
			test.Run();
		}

		public void Run()
		{
			OnRun();
		}
	}
}
