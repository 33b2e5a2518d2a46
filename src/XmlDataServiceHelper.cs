/*
 * Static helpers for comparing and diffing data objects. Diff clears the value that equals the
 * other, so only differences remain.
 */
using System;

namespace Seagull.Librarian.Core
{
	static public class XmlDataServiceHelper
	{
		static public void Diff<T>(ref T me, T other) where T : class, IDifferable<T>, IEquatable<T>
		{
			if (me != null)
			{
				if (me.Equals(other))
					me = null;
				else if (other != null)
					me.Diff(other);
			}
		}

		static public void Diff<T>(ref bool meSpecified, bool otherSpecified, T me, T other) where T : struct
		{
			// For value types, the Specified flag is cleared only when both flags agree and the
			// values are equal, which drops the field from the diff.
			if (meSpecified == otherSpecified && me.Equals(other))
				meSpecified = false;
		}

		static public bool Equal<T>(T x, T y) where T : class, IEquatable<T>
		{
			// Two nulls or the same reference count as equal; exactly one null does not.
			if (object.ReferenceEquals(x, y))
				return true;

			if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
				return false;

			return x.Equals(y);
		}

		static public bool Equals<T>(T me, object obj) where T : class, IEquatable<T>
		{
			if (obj == null)
				return false;

			T meObj = obj as T;
			if (meObj == null)
				return false;

			return me.Equals(meObj);
		}
	}
}
