using System;
using System.IO;
using System.Security.Cryptography;
using Telrevex.FileDownloader;

namespace Rendavan.FileDownloader
{
	/// <summary>
	/// The state of one download: the bytes already in the temp file, the status, and the move of
	/// the finished temp file to the bean's LocalPath once its SHA-1 (the bean's CRC) is checked.
	/// </summary>
	public class FileDownloadInfo
	{
		private FileToDownloadBean bean;
		private FileDownloadStatus dlStatus = FileDownloadStatus.BeginDownloaded;
		private long downloadSize = 0;

		public FileDownloadInfo(FileToDownloadBean bean)
		{
			this.bean = bean;
		}

		public FileToDownloadBean Bean
		{
			get { return bean; }
		}

		public FileDownloadStatus DlStatus
		{
			get { return dlStatus; }
			set { dlStatus = value; }
		}

		/// <summary>
		/// Bytes of the file written so far.
		/// </summary>
		public long DownloadSize
		{
			get { return downloadSize; }
			set { downloadSize = value; }
		}

		/// <summary>
		/// The file that receives the bytes until the download is finished.
		/// </summary>
		public string TempFilePath
		{
			get { return bean.LocalPath + ".part"; }
		}

		/// <summary>
		/// True when the bean has a CRC to check.
		/// </summary>
		public bool BCheckCRC
		{
			get { return bean.CRC != null && bean.CRC != string.Empty; }
		}

		/// <summary>
		/// Marks the download AlreadyDownloaded when LocalPath holds the file with the right SHA-1;
		/// otherwise continues from the bytes in the temp file.
		/// </summary>
		public void Begin()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
			if (BCheckCRC && File.Exists(bean.LocalPath) && Sha1(bean.LocalPath) == bean.CRC.ToUpper())
			{
				downloadSize = new FileInfo(bean.LocalPath).Length;
				dlStatus = FileDownloadStatus.AlreadyDownloaded;
			}
			else
				downloadSize = File.Exists(TempFilePath) ? new FileInfo(TempFilePath).Length : 0;
		}

		/// <summary>
		/// Moves a finished temp file to LocalPath, or drops it when its SHA-1 does not match,
		/// and gives the bean its status.
		/// </summary>
		public void End()
		{
			if (dlStatus == FileDownloadStatus.DownLoadFinished)
			{
				if (BCheckCRC && Sha1(TempFilePath) != bean.CRC.ToUpper())
				{
					File.Delete(TempFilePath);
					dlStatus = FileDownloadStatus.Failed;
				}
				else
				{
					if (File.Exists(bean.LocalPath))
						File.Delete(bean.LocalPath);
					File.Move(TempFilePath, bean.LocalPath);
				}
			}
			if (dlStatus == FileDownloadStatus.DownLoadFinished || dlStatus == FileDownloadStatus.AlreadyDownloaded)
				bean.Status = DownloadStatus.DOWNLOADED;
			else if (dlStatus != FileDownloadStatus.Cancel)
				bean.Status = DownloadStatus.FAILED;
		}

		private static string Sha1(string file)
		{
			using (FileStream stream = File.OpenRead(file))
			using (SHA1 sha1 = SHA1.Create())
				return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
		}
	}
}
