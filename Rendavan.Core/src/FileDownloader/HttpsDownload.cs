using System;
using System.IO;
using Telrevex.FileDownloader;
using Telrevex.ConnectionSettings;

namespace Rendavan.FileDownloader
{
	/// <summary>
	/// Downloads a file over HTTP(S), directly or through the connection bean's proxy, in blocks,
	/// resuming from the bytes already in the temp file and trying again RetryLimit times.
	/// </summary>
	public class HttpsDownload : NetWorkDownloadBase, IFileDownloadBase
	{
		public HttpsDownload(ConnectionSettingsBean conn)
		{
			connectionBean = conn;
			int value;
			if (int.TryParse(em.HTTPSPackageBlockSize, out value) && value > 0)
				blockSize = value;
			if (int.TryParse(em.HTTPSPackageRetryLimit, out value))
				retryLimit = value;
			if (int.TryParse(em.HTTPSPackageRetryWaitTime, out value))
				retryWaitTime = value;
		}

		public void Cancel()
		{
			cancel = true;
		}

		public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			cancel = false;
			try
			{
				fileInfo.Begin();
				for (int attempt = 0; !IsAlreadyDownload(fileInfo) && !IsCancel(fileInfo); attempt++)
				{
					try
					{
						Receive(fileInfo, downDelegate);
						if (IsCancel(fileInfo))
							break;
						checkHttpsStatus(fileInfo);
					}
					catch (ConnectException)
					{
						if (attempt >= retryLimit)
							throw;
						fileInfo.DlStatus = FileDownloadStatus.NeedRetryAgain;
					}
					if (fileInfo.DlStatus != FileDownloadStatus.NeedRetryAgain)
						break;
					if (attempt >= retryLimit)
					{
						fileInfo.DlStatus = FileDownloadStatus.Failed;
						break;
					}
					System.Threading.Thread.Sleep(retryWaitTime * SECOND);
				}
				if (IsAlreadyDownload(fileInfo) && downDelegate != null)
					downDelegate(fileInfo.DownloadSize);
			}
			catch (Exception ex)
			{
				if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
					fileInfo.DlStatus = FileDownloadStatus.Failed;
				logger.Info("The download of " + fileInfo.Bean.ServerPath + " failed", ex);
				throw;
			}
			finally
			{
				fileInfo.End();
			}
		}

		/// <summary>
		/// Sends one request for the rest of the file and writes the answer to the temp file.
		/// </summary>
		protected virtual void Receive(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			HttpsRequest request = new HttpsRequest(fileInfo.Bean.ServerPath, connectionBean, certificates, userAgent);
			request.Request.Method = method;
			if (fileInfo.DownloadSize > 0)
				request.Request.AddRange(fileInfo.DownloadSize);
			using (HttpsResponse response = request.GetResponse())
			{
				responseStatus = (int)response.StatusCode;
				Write(response.GetResponseStream(), fileInfo, downDelegate);
			}
		}

		/// <summary>
		/// Writes a 200 answer over the temp file, or appends a 206 answer to it, block by block.
		/// </summary>
		protected void Write(Stream input, FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			if (responseStatus != 200 && responseStatus != 206)
				return;
			if (responseStatus == 200)
				fileInfo.DownloadSize = 0;
			byte[] block = new byte[blockSize];
			using (FileStream output = new FileStream(fileInfo.TempFilePath, fileInfo.DownloadSize > 0 ? FileMode.Append : FileMode.Create))
			{
				int read;
				while (!cancel && (read = input.Read(block, 0, block.Length)) > 0)
				{
					output.Write(block, 0, read);
					fileInfo.DownloadSize += read;
					if (downDelegate != null)
						downDelegate(fileInfo.DownloadSize);
				}
			}
		}
	}
}
