// Stand-in for the maker's file downloader library (Telrevex.FileDownloader): the description of
// one file to fetch, written from its callers.
using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// One file to download: where it is, where it goes, its SHA-1 and size.
	/// </summary>
	public class FileToDownloadBean
	{
		private string localPath = null;
		private string serverPath = null;
		private string crc = null;
		private long size = 0;
		private DownloadStatus status = DownloadStatus.NOT_DOWNLOADED;
		private string repositoryLocation = string.Empty;

		/// <summary>Full path of the file on this machine.</summary>
		public string LocalPath
		{
			get { return localPath; }
			set { localPath = value; }
		}

		/// <summary>Full path or URL of the file in the repository.</summary>
		public string ServerPath
		{
			get { return serverPath; }
			set { serverPath = value; }
		}

		/// <summary>SHA-1 of the file as 40 hex digits; null or empty when not checked.</summary>
		public string CRC
		{
			get { return crc; }
			set { crc = value; }
		}

		/// <summary>Size of the file in bytes.</summary>
		public long Size
		{
			get { return size; }
			set { size = value; }
		}

		/// <summary>Result of the download.</summary>
		public DownloadStatus Status
		{
			get { return status; }
			set { status = value; }
		}

		/// <summary>Share to connect to before the copy; empty when none is needed.</summary>
		public string RepositoryLocation
		{
			get { return repositoryLocation; }
			set { repositoryLocation = value; }
		}
	}
}
