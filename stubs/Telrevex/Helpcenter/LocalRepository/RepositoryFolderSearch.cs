// Stand-in for the maker's local repository library (Telrevex.Helpcenter.LocalRepository): the
// report of the folder being searched, written from its callers.
namespace Telrevex.Helpcenter.LocalRepository
{
	/// <summary>
	/// Told the folder being searched; null when a search starts.
	/// </summary>
	public delegate void searchingFolderDelegate(string folder);

	/// <summary>
	/// The folder the repository search is in, for the progress screens.
	/// </summary>
	public class RepositoryFolderSearch
	{
		/// <summary>Folder being searched.</summary>
		public static string CurrentSearchingFolder = null;

		/// <summary>Told each folder searched; may be null.</summary>
		public static searchingFolderDelegate sfolderDelegate = null;

		/// <summary>
		/// Records the folder being searched and tells the delegate.
		/// </summary>
		public static void Searching(string folder)
		{
			CurrentSearchingFolder = folder;
			searchingFolderDelegate report = sfolderDelegate;
			if(report != null)
				report(folder);
		}
	}
}
