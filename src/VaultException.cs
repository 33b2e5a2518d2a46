using System;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// An error of the vault itself, with a code where the caller may act on it.
	/// </summary>
	public class VaultException : Exception
	{
		public enum Code
		{
			None,
			RevisionNotFound,
		}

		private Code _code;

		public VaultException(string message)
			: this(message, Code.None)
		{
		}

		public VaultException(string message, Code code)
			: base(message)
		{
			_code = code;
		}

		public Code ErrorCode
		{
			get { return _code; }
		}
	}
}
