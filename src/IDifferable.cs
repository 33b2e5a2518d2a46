namespace Seagull.Librarian.Core
{
	/// <summary>
	/// An object that can reduce itself to its differences from another of its kind.
	/// </summary>
	public interface IDifferable<T>
	{
		void Diff(T other);
	}
}
