using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Rules of the workflow states that revisions take.
	/// </summary>
	internal static class WorkflowSupport
	{
		public static bool IsStatePublished(FileStateEntity state)
		{
			return state != null && state.IsPublished;
		}
	}
}
