// Stand-in for the maker's downloader library (Telrevex.FileDownloader), written from its callers:
// copies files from local repository folders and shares, block by block, checking size and SHA-1.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Copies the files of a list from their repository to this machine.
	/// </summary>
	public class IndexRepositoryDownloader
	{
		private IList beans = null;
		private ILogger logger = null;
		private IUncAuthenticator authenticator = null;
		private int blockSize = 65536;
		private bool cancelled = false;
		private long totalBytes = 0;
		private long downloadedBytes = 0;

		/// <summary>Files to copy.</summary>
		public IList FileToDownloadBeanList
		{
			get { return beans; }
			set { beans = value; }
		}

		/// <summary>Logger of the copies; may be null.</summary>
		public ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		/// <summary>Connects the shares the files are on; may be null.</summary>
		public IUncAuthenticator Authenticator
		{
			get { return authenticator; }
			set { authenticator = value; }
		}

		/// <summary>Bytes copied at a time.</summary>
		public int BlockSize
		{
			get { return blockSize; }
			set { blockSize = value; }
		}

		/// <summary>True once the copy was stopped by Cancel.</summary>
		public bool Finished
		{
			get { return cancelled; }
		}

		/// <summary>Percentage of the bytes copied.</summary>
		public int Progress
		{
			get { return (totalBytes <= 0) ? 0 : (int)Math.Min(100, downloadedBytes * 100 / totalBytes); }
		}

		public long TotalBytes
		{
			get { return totalBytes; }
		}

		public long DownloadedBytes
		{
			get { return downloadedBytes; }
		}

		public long RemainingBytes
		{
			get { return Math.Max(0, totalBytes - downloadedBytes); }
		}

		/// <summary>Stops the copy before its next block.</summary>
		public void Cancel()
		{
			cancelled = true;
		}

		/// <summary>
		/// Copies every file of the list; returns when all are done or Cancel was called. A file
		/// already copied with the right SHA-1 is kept. A file that cannot be copied, or whose size
		/// or SHA-1 differs, is marked FAILED and left out.
		/// </summary>
		public void StartDownLoader()
		{
			cancelled = false;
			totalBytes = downloadedBytes = 0;
			foreach(FileToDownloadBean bean in beans)
				totalBytes += bean.Size;
			foreach(FileToDownloadBean bean in beans)
			{
				if(cancelled)
					return;
				string folder = Path.GetDirectoryName(bean.ServerPath);
				bool connect = authenticator != null && !Directory.Exists(folder);
				if(connect)
					authenticator.Connect(folder);
				try
				{
					bean.Status = Copy(bean) ? DownloadStatus.DOWNLOADED : DownloadStatus.FAILED;
				}
				catch(Exception e)
				{
					bean.Status = DownloadStatus.FAILED;
					Log(Level.ERROR, "Cannot copy " + bean.ServerPath + ": " + e.Message);
				}
				finally
				{
					if(connect)
						authenticator.Disconnect();
				}
			}
		}

		private bool Copy(FileToDownloadBean bean)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
			if(bean.CRC != null && bean.CRC.Trim().Length > 0 && File.Exists(bean.LocalPath) && Verified(bean))
			{
				downloadedBytes += bean.Size;
				return true;
			}
			string temp = bean.LocalPath + ".part";
			using(FileStream input = new FileStream(bean.ServerPath, FileMode.Open, FileAccess.Read))
			using(FileStream output = new FileStream(temp, FileMode.Create, FileAccess.Write))
			{
				byte[] block = new byte[blockSize];
				int read;
				while((read = input.Read(block, 0, block.Length)) > 0)
				{
					if(cancelled)
						break;
					output.Write(block, 0, read);
					downloadedBytes += read;
				}
			}
			if(cancelled)
			{
				File.Delete(temp);
				return false;
			}
			if(File.Exists(bean.LocalPath))
				File.Delete(bean.LocalPath);
			File.Move(temp, bean.LocalPath);
			if(Verified(bean))
				return true;
			Log(Level.ERROR, "The size or SHA-1 of " + bean.ServerPath + " does not match");
			File.Delete(bean.LocalPath);
			return false;
		}

		private static bool Verified(FileToDownloadBean bean)
		{
			if(bean.Size > 0 && new FileInfo(bean.LocalPath).Length != bean.Size)
				return false;
			if(bean.CRC == null || bean.CRC.Trim().Length == 0)
				return true;
			using(FileStream fs = File.OpenRead(bean.LocalPath))
			using(SHA1 sha = SHA1.Create())
				return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").Equals(bean.CRC.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		private void Log(Level level, string message)
		{
			if(logger != null)
				logger.Log(level, message);
		}
	}
}
