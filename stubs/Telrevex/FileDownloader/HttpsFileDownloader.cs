// Stand-in for the maker's downloader library (Telrevex.FileDownloader), written from its
// callers: downloads a list of files over HTTPS.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Telrevex.ConnectionSettings;
using Telrevex.Util.Log;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Downloads each bean of FileToDownloadBeanList from its ServerPath to its LocalPath in
	/// blocks. A partial file (LocalPath + ".part") is resumed; a failed attempt is retried
	/// RetryLimit times, RetryWaitTime seconds apart; a file with a CRC must have that SHA-1.
	/// </summary>
	public class HttpsFileDownloader
	{
		private IList beans;
		private ILogger logger;
		private IConnectionSettings connectionSettings;
		private string[] certificates = new string[0];
		private int blockSize = 32768;
		private int retryLimit = 3;
		private int retryWaitTime = 5;
		private string userAgent;
		private bool cancelled = false;
		private long totalBytes = 0;
		private long doneBytes = 0;
		private long currentBytes = 0;

		public IList FileToDownloadBeanList
		{
			get { return beans; }
			set { beans = value; }
		}

		public ILogger Logger { set { logger = value; } }
		public IConnectionSettings ConnectionSettingsHandler { set { connectionSettings = value; } }

		/// <summary>
		/// The domains a server certificate may be issued to.
		/// </summary>
		public string[] Certificates { set { certificates = value; } }
		public int BlockSize { set { blockSize = value; } }
		public int RetryLimit { set { retryLimit = value; } }
		public int RetryWaitTime { set { retryWaitTime = value; } }
		public string UserAgent { set { userAgent = value; } }

		public long TotalBytes
		{
			get { return totalBytes; }
		}

		public long DownloadedBytes
		{
			get { return doneBytes + currentBytes; }
		}

		/// <summary>
		/// Percent of the bytes downloaded.
		/// </summary>
		public int Progress
		{
			get { return totalBytes == 0 ? 0 : (int)Math.Min(100, DownloadedBytes * 100 / totalBytes); }
		}

		public void Cancel()
		{
			cancelled = true;
		}

		/// <summary>
		/// Downloads the whole list; the first file that cannot be had ends it with an exception.
		/// </summary>
		public void StartDownloadProcess()
		{
			cancelled = false;
			totalBytes = 0;
			doneBytes = 0;
			foreach (FileToDownloadBean bean in beans)
				totalBytes += bean.Size;
			if (beans.Count > 0)
				CheckDiskSpace(((FileToDownloadBean)beans[0]).LocalPath);
			foreach (FileToDownloadBean bean in beans)
			{
				if (cancelled)
					return;
				currentBytes = 0;
				Download(bean);
				doneBytes += bean.Size;
				currentBytes = 0;
			}
		}

		private void Download(FileToDownloadBean bean)
		{
			bool checkCrc = bean.CRC != null && bean.CRC != string.Empty;
			if (checkCrc && File.Exists(bean.LocalPath) && Sha1(bean.LocalPath) == bean.CRC.ToUpper())
			{
				Log(Level.INFO, bean.LocalPath + " is already downloaded.");
				bean.Status = DownloadStatus.DOWNLOADED;
				return;
			}
			string part = bean.LocalPath + ".part";
			Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
			try
			{
				ConnectionSettingsBean connection = connectionSettings == null ? null : connectionSettings.GetConnectionForURL(bean.ServerPath);
				for (int attempt = 0; ; attempt++)
				{
					try
					{
						if (Fetch(bean, part, connection))
							break;
					}
					catch (ConnectException e)
					{
						if (attempt >= retryLimit)
							throw;
						Log(Level.WARNING, e.Message);
					}
					if (attempt >= retryLimit)
						throw new DownloadException("The download of " + bean.ServerPath + " did not complete after " + attempt + " retries.");
					Thread.Sleep(retryWaitTime * 1000);
				}
				if (cancelled)
					return;
				if (checkCrc && Sha1(part) != bean.CRC.ToUpper())
				{
					File.Delete(part);
					throw new DownloadException("The SHA-1 of " + bean.ServerPath + " does not match " + bean.CRC);
				}
				if (File.Exists(bean.LocalPath))
					File.Delete(bean.LocalPath);
				File.Move(part, bean.LocalPath);
				bean.Status = DownloadStatus.DOWNLOADED;
				Log(Level.INFO, "Downloaded " + bean.ServerPath + " to " + bean.LocalPath);
			}
			catch (Exception e)
			{
				bean.Status = DownloadStatus.FAILED;
				Log(Level.SEVERE, "The download of " + bean.ServerPath + " failed: " + e.Message);
				throw;
			}
		}

		/// <summary>
		/// One attempt: true when the file is complete (or the download was cancelled), false
		/// when it should be tried again.
		/// </summary>
		private bool Fetch(FileToDownloadBean bean, string part, ConnectionSettingsBean connection)
		{
			long offset = File.Exists(part) ? new FileInfo(part).Length : 0;
			HttpsRequest request = new HttpsRequest(bean.ServerPath, connection, certificates, userAgent);
			if (offset > 0)
				request.Request.AddRange(offset);
			HttpsResponse response = request.GetResponse();
			try
			{
				int status = (int)response.StatusCode;
				if (status == 404 || status == 410 || status == 403)
					throw new DownloadException("The server answered " + status + " for " + bean.ServerPath);
				if (status == 416)
					File.Delete(part);
				if (status != 200 && status != 206)
				{
					Log(Level.WARNING, "The server answered " + status + " for " + bean.ServerPath);
					return false;
				}
				if (status == 200)
					offset = 0;
				currentBytes = offset;
				byte[] block = new byte[blockSize];
				using (Stream input = response.GetResponseStream())
				using (FileStream output = new FileStream(part, offset > 0 ? FileMode.Append : FileMode.Create))
				{
					int read;
					while (!cancelled && (read = input.Read(block, 0, block.Length)) > 0)
					{
						output.Write(block, 0, read);
						currentBytes += read;
					}
				}
				return true;
			}
			catch (IOException e)
			{
				Log(Level.WARNING, "The download of " + bean.ServerPath + " broke off: " + e.Message);
				return false;
			}
			finally
			{
				response.Close();
			}
		}

		/// <summary>
		/// Throws NotEnoughDiskSpace when the disk that holds the path has less free space than
		/// the files need.
		/// </summary>
		private void CheckDiskSpace(string path)
		{
			string full = Path.GetFullPath(path);
			DriveInfo drive = null;
			foreach (DriveInfo d in DriveInfo.GetDrives())
			{
				if (full.StartsWith(d.RootDirectory.FullName) && (drive == null || d.RootDirectory.FullName.Length > drive.RootDirectory.FullName.Length))
					drive = d;
			}
			if (drive != null && drive.IsReady && drive.AvailableFreeSpace < totalBytes)
				throw new NotEnoughDiskSpace(totalBytes + " bytes are needed on " + drive.Name + ", " + drive.AvailableFreeSpace + " are free.");
		}

		private static string Sha1(string file)
		{
			using (FileStream stream = File.OpenRead(file))
			using (SHA1 sha1 = SHA1.Create())
				return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
		}

		private void Log(Level level, string message)
		{
			if (logger != null)
				logger.Log(level, message);
		}
	}
}
