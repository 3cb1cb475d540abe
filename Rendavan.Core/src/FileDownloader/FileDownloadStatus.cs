namespace Rendavan.FileDownloader
{
	/// <summary>
	/// Download file status returned after a single pass of the shuffle list of file
	/// urls
	/// </summary>
	public enum FileDownloadStatus
	{
		/// <summary>
		/// Explicit zero makes BeginDownloaded the default value of the enum.
		/// </summary>
		BeginDownloaded = 0,	// the first situation when download is called

		DownLoadFinished,		// shuffle list ended

		AlreadyDownloaded,		// found in the local cache

		NotFoundAlready,		// the file does not exist and we are about to abort
		
		Failed,					// invalid argument and other errors


		Cancel,					// Cancel, stop the thread

		/// <summary>
		/// Tells the caller to repeat the pass over the whole URL list.
		/// </summary>
		NeedRetryAgain			// Retry again from the start
	}
}
