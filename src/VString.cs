using System;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// A vault path of the form "root:/folder1/folder2/file"; "root:/" names the root alone.
	/// </summary>
	internal class VString
	{
		private const string RootSeparator = ":/";

		private string _root;
		private string[] _names;

		public VString(string path)
		{
			int separator = (path == null) ? -1 : path.IndexOf(RootSeparator, StringComparison.Ordinal);
			if (separator <= 0 || path.IndexOf('/') < separator)
			{
				throw new VaultException(string.Format(Resources.ErrorInvalidPath, path));
			}

			_root = path.Substring(0, separator);
			_names = path.Substring(separator + RootSeparator.Length).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private VString(string root, string[] names)
		{
			_root = root;
			_names = names;
		}

		public string Root
		{
			get { return _root; }
		}

		/// <summary>
		/// Names of the folders below the root, then of the item; empty for the root.
		/// </summary>
		public string[] Names
		{
			get { return _names; }
		}

		public bool IsRoot
		{
			get { return _names.Length == 0; }
		}

		/// <summary>
		/// The last name of the path, or the root's name.
		/// </summary>
		public string Name
		{
			get { return IsRoot ? _root : _names[_names.Length - 1]; }
		}

		/// <summary>
		/// The folder holding this item; null for the root.
		/// </summary>
		public VString Parent
		{
			get
			{
				if (IsRoot)
				{
					return null;
				}
				string[] names = new string[_names.Length - 1];
				Array.Copy(_names, names, names.Length);
				return new VString(_root, names);
			}
		}

		public override string ToString()
		{
			return _root + RootSeparator + string.Join("/", _names);
		}
	}
}
