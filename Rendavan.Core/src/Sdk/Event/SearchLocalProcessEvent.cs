using System;

namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of the search in a local repository.
	/// </summary>
	public class SearchLocalProcessEvent : CommonProcessEvent
	{
		/// <summary>Index of the repository being searched.</summary>
		public int indexRep = -1;

		/// <summary>Number of repositories searched.</summary>
		public int totalReps = -1;

		private string currentLocalRepository = null;
		private string currentSearchingFolder = null;

		/// <summary>Repository being searched.</summary>
		public string CurrentLocalRepository
		{
			get { return currentLocalRepository; }
			set { currentLocalRepository = value; }
		}

		/// <summary>Folder being searched.</summary>
		public string CurrentSearchingFolder
		{
			get { return currentSearchingFolder; }
			set { currentSearchingFolder = value; }
		}
	}
}
