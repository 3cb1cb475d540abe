namespace Rendavan.FileDownloader
{
	/// <summary>
	/// Each downloader must implement this interface
	/// </summary>
	public interface IFileDownloadBase
	{
		void Cancel();
		/// <summary>
		/// The delegate receives download progress for fileInfo.
		/// </summary>
		void StartDownload(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate);
	}
}
