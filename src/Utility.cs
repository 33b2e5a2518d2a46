using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Names of the current user; a name the platform does not have is null.
	/// </summary>
	internal static class Utility
	{
		private const int NameDisplay = 3;
		private const int NameUserPrincipal = 8;

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		private static extern bool GetUserNameEx(int nameFormat, StringBuilder userName, ref uint size);

		public static string GetUserName()
		{
			return Environment.UserName;
		}

		public static string GetUserPrincipalName()
		{
			return GetUserName(NameUserPrincipal);
		}

		public static string GetDisplayName()
		{
			return GetUserName(NameDisplay);
		}

		/// <summary>
		/// Asks Windows for a name of the current user; null where the call or the name is missing.
		/// </summary>
		private static string GetUserName(int nameFormat)
		{
			try
			{
				StringBuilder name = new StringBuilder(1024);
				uint size = (uint)name.Capacity;
				return GetUserNameEx(nameFormat, name, ref size) ? name.ToString() : null;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
