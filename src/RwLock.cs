/*
 * Base class whose subclasses read and write fields through one shared ReaderWriterLock; reads
 * take the reader lock and writes take the writer lock, each waiting with no timeout.
 */
using System.Threading;

namespace Seagull.Librarian.Core
{
	[System.Serializable]
	public class RwLock
	{
		private ReaderWriterLock m_lock = new ReaderWriterLock();

		public ReaderWriterLock Lock
		{
			get { return m_lock; }
		}

		protected T GetValueWithLock<T>(ref T var)
		{
			m_lock.AcquireReaderLock(Timeout.Infinite);
			T result = var;
			m_lock.ReleaseReaderLock();

			return result;
		}

		protected void SetValueWithLock<T>(ref T var, T value)
		{
			m_lock.AcquireWriterLock(Timeout.Infinite);

			try
			{
				var = value;
			}
			finally
			{
				m_lock.ReleaseWriterLock();
			}
		}
	}
}
