// Stand-in for the maker's downloader library (Telrevex.FileDownloader): its interface, progress
// delegate, status and exceptions, written from their callers.
using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Progress of one download: the bytes of the file that are on disk so far.
	/// </summary>
	public delegate void downloadingDelegate(long bytes);

	/// <summary>
	/// Outcome of a file download.
	/// </summary>
	public enum DownloadStatus
	{
		NOT_DOWNLOADED,
		DOWNLOADED,
		FAILED
	}

	/// <summary>
	/// A downloader that picks the way to fetch each file from its server path.
	/// </summary>
	public interface IGeneralDownloader
	{
		void Stop();
	}

	/// <summary>
	/// The server or repository could not be reached.
	/// </summary>
	public class ConnectException : Exception
	{
		public ConnectException(string msg) : base(msg) {}
		public ConnectException(string msg, Exception inner) : base(msg, inner) {}
	}

	/// <summary>
	/// The server's certificate is not issued to one of the trusted domains.
	/// </summary>
	public class CertificateValidationException : Exception
	{
		public CertificateValidationException(string msg) : base(msg) {}
	}

	/// <summary>
	/// A file could not be downloaded whole, or its SHA-1 does not match.
	/// </summary>
	public class DownloadException : Exception
	{
		public DownloadException(string msg) : base(msg) {}
		public DownloadException(string msg, Exception inner) : base(msg, inner) {}
	}

	/// <summary>
	/// The disk that receives the files has less free space than they need.
	/// </summary>
	public class NotEnoughDiskSpace : Exception
	{
		public NotEnoughDiskSpace(string msg) : base(msg) {}
	}
}
