/*
 * Copies one file from a local or network-share path into a temporary file in blocks, resuming at
 * the byte count already recorded in the download info. StartDownload clears the cancel flag and
 * marks the instance DOWNLOADING. It then calls Init to reach the repository and check the source,
 * and loops reading and writing blocks while reporting the running total to the delegate. Cancel
 * sets a flag that is checked between steps. The result is left in fileInfo.DlStatus, and errors
 * are rethrown after the streams are closed and the state is set back to IDLE.
 */
using System;
using System.IO;
using Rendavan.Util.Log;
using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;
using Rendavan.Environment;

namespace Rendavan.FileDownloader
{
	public class LocalDownload: IFileDownloadBase
	{
        protected static EnvironmentManager em = Rendavan.Environment.EnvironmentManager.Instance;

        /// <summary>
        /// Static, so the handler passed to the most recent constructor is used by every instance.
        /// </summary>
        private static IUncAuthenticator unc = null;

        private bool cancel = false;
        private DOWNLOADING_STATES downloadingstates = DOWNLOADING_STATES.IDLE;

        private RendavanLogger logger = RendavanLogger.Instance;
        public RendavanLogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        /// <summary>
        /// Default block size; Init replaces it with LocalRepositoryBlockSize when that is a
        /// positive number.
        /// </summary>
        private int blockSize = 8192;
        public int BlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }

		public LocalDownload(IUncAuthenticator uncHandler)
		{
			downloadingstates = DOWNLOADING_STATES.IDLE;
            unc = uncHandler;
		}

        /// <summary>
        /// Only takes effect while a download is running. A Cancel made before StartDownload is
        /// lost, because StartDownload clears the flag.
        /// </summary>
        public void Cancel()
		{
			if(downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
			{
				lock(this)
				{
					cancel = true;
				}
			}
		}

		private void Init(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			try
			{
                // The repository root is taken as the grandparent of the file's path:
                // \\srv\repo\pkg\f.bin gives \\srv\repo. For C:\f.bin the second step returns
                // null, so the parent C:\ is used instead. A non-empty RepositoryLocation
                // overrides both.
                string serverPath = System.IO.Path.GetDirectoryName(fileInfo.Bean.ServerPath);
                serverPath = System.IO.Path.GetDirectoryName(serverPath);
                if (serverPath == null)
                    serverPath = System.IO.Path.GetDirectoryName(fileInfo.Bean.ServerPath);
                if (fileInfo.Bean.RepositoryLocation != string.Empty)
                {
                    serverPath = fileInfo.Bean.RepositoryLocation;
                }
                // A connection is attempted only when the directory isn't visible. With no handler
                // nothing is tried, and the file check below decides.
                if (!Directory.Exists(serverPath))
                {
                    try
                    {
                        if (unc != null)
                        {
                            unc.Disconnect();
                            logger.Info("Starting to connect to: " + serverPath);
                            unc.Connect(serverPath);
                        }
                    }
                    catch
                    {
                        logger.Info("Failed to connect to Repository: " + serverPath);
                        // The status is set before throwing so that StartDownload's catch keeps
                        // NotFoundAlready, and the delegate is given the size reached so far.
                        fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                        if (downDelegate != null && !cancel)
                            downDelegate.Invoke(fileInfo.DownloadSize);
                        throw new ConnectException("Failed to connect to Local Repository.");
                    }
									
                }

                if (!File.Exists(fileInfo.Bean.ServerPath))
				{
                    fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                    if (downDelegate != null && !cancel)
                        downDelegate.Invoke(fileInfo.DownloadSize);
                    logger.Info("Failed to find the file from server: " + fileInfo.Bean.ServerPath);
					throw new Exception("the file does not exist int the server path");
				}

                // Paired with the End call in StartDownload's finally block, which runs on every
                // exit after Init.
                fileInfo.Begin();

				//judge if the file is downloaded already
				if(this.IsAlreadyDownload(fileInfo))
					return;
                //fix the bug 30247 - [Manage Source] Cancel a downloading
                if (this.IsCancel(fileInfo))
                    return;

				if (em.LocalRepositoryBlockSize != null && em.LocalRepositoryBlockSize != string.Empty)
				{
					// A non-numeric setting makes int.Parse throw, which fails the whole download;
					// zero or negative values keep the current block size.
					int bytes = int.Parse(em.LocalRepositoryBlockSize);
					if (bytes > 0)
                        this.BlockSize = bytes;
				}
			}
			catch(Exception ex)
			{
				logger.Info("some error were found in LocalDownload.Init function", ex);
				throw ex;
			}
		}
            
        private bool IsCancel(FileDownloadInfo fileInfo)
        {
            if (cancel)
            {
                fileInfo.DlStatus = FileDownloadStatus.Cancel;
                return true;
            }
            return false;
        }

        private bool IsAlreadyDownload(FileDownloadInfo fileInfo)
        {
            if (fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded)
                return true;
            return false;
        }

        public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			FileStream fsstream = null;
			FileStream fileStream = null;
			BinaryWriter writer = null;
			BinaryReader reader = null;

			lock(this)
			{
				cancel = false;
				downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
			}
			try
			{
				this.Init(fileInfo, downDelegate);

				//judge if the file is downloaded already
				if(this.IsAlreadyDownload(fileInfo))
				{
                    // An already downloaded file is reported once at its recorded size, and the
                    // finally block still closes up and resets the state.
                    if (downDelegate != null && !cancel)
                        downDelegate.Invoke(fileInfo.DownloadSize);

					return;
				}
                //fix the bug 30247 - [Manage Source] Cancel a downloading
                if (this.IsCancel(fileInfo))
                    return;

				if(fileInfo.DownloadSize > 0 && downDelegate != null && !cancel)
					downDelegate(fileInfo.DownloadSize);

				fileStream = new FileStream(fileInfo.Bean.ServerPath,FileMode.Open,FileAccess.Read);
				// Both streams are positioned at DownloadSize, so a partial temp file is
				// continued. With 16384 bytes done and 8192-byte blocks, copying starts at the
				// third block.
				fileStream.Seek(fileInfo.DownloadSize,SeekOrigin.Begin);
				reader = new BinaryReader(fileStream);

                //fix the bug 30247 - [Manage Source] Cancel a downloading
                if (this.IsCancel(fileInfo))
                    return;

				fsstream = new System.IO.FileStream(fileInfo.TempFilePath, FileMode.OpenOrCreate, FileAccess.Write);
				fsstream.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
				writer = new BinaryWriter(fsstream);

                //fix the bug 30247 - [Manage Source] Cancel a downloading
                if (this.IsCancel(fileInfo))
                    return;

				// ReadBytes returns fewer bytes near the end of the file and an empty array once
				// it is exhausted, which ends the loop.
				byte[] responseData = reader.ReadBytes(this.BlockSize);

                //fix the bug 30247 - [Manage Source] Cancel a downloading
                if (this.IsCancel(fileInfo))
                    return;

				while(responseData.Length != 0)
				{
                    //fix the bug 30247 - [Manage Source] Cancel a downloading
                    if (this.IsCancel(fileInfo))
                        return;

					writer.Write(responseData);
					fileInfo.DownloadSize += responseData.Length;
					if(downDelegate != null && !cancel)
						downDelegate(fileInfo.DownloadSize);

                    //fix the bug 30247 - [Manage Source] Cancel a downloading
                    if (this.IsCancel(fileInfo))
                        return;

					responseData = reader.ReadBytes(this.BlockSize);

                    //fix the bug 30247 - [Manage Source] Cancel a downloading
                    if (this.IsCancel(fileInfo))
                        return;
                }
                // Reached only when the loop ends without a cancel; a cancel return leaves
                // DlStatus as Cancel.
                fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
            }
			catch(Exception ex)
			{
				// A NotFoundAlready status set in Init is kept; any other error turns the status
				// into Failed.
				if(fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
				{
					logger.Info("the file did not download, some error were found", ex);
					fileInfo.DlStatus = FileDownloadStatus.Failed;
				}
				throw ex;
			}
			finally
			{
				if(writer != null)
					writer.Close();
				if(fileStream != null)
					fileStream.Close();
				if(fsstream != null)
					fsstream.Close();
				if(reader != null)
					reader.Close();
				if(fileInfo != null)
					fileInfo.End();

				lock(this)
				{
					downloadingstates = DOWNLOADING_STATES.IDLE;
				}
			}
		}
	}
}
