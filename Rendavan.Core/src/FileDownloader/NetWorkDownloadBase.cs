/*
 * Holds the request settings and helpers shared by network downloaders: method, user agent, extra
 * headers, block size, and redirect and retry settings. Defaults are read from EnvironmentManager
 * when an instance is created. It also keeps a cancel flag and the last response status, which
 * nothing here sets beyond their defaults. checkHttpsStatus turns that status and the byte count
 * into a FileDownloadStatus.
 */
using System;
using System.Net;
using System.Collections;
using System.Security.Cryptography;
using Rendavan.Util.Log;
using Telrevex.FileDownloader;
using Rendavan.Environment;
using Telrevex.ConnectionSettings;

namespace Rendavan.FileDownloader
{
	public abstract class NetWorkDownloadBase
    {
        /// <summary>
        /// One second in milliseconds.
        /// </summary>
        protected const int SECOND = 1000;
        protected const string HEAD_METHOD = "HEAD";
        protected const string GET_METHOD = "GET";            
        protected const string POST_METHOD = "POST";
        protected const string ACCEPT = "Accept";
        protected const string CONTENT_TYPE = "Content-Type";
        protected const string CONTENT_LENGTH = "Content-Length";
        protected const string USER_AGENT = "User-Agent";

        protected static EnvironmentManager em = Rendavan.Environment.EnvironmentManager.Instance;

        protected bool cancel = false;

        /// <summary>
        /// Stays null until AddRequestHeader is first called.
        /// </summary>
        protected Hashtable requestHeaders = null;

        /// <summary>
        /// Unused here.
        /// </summary>
        protected Hashtable k = null;

        /// <summary>
        /// Taken from EnvironmentManager.HTTPCustomHeader when the instance is built; the property
        /// can only replace it.
        /// </summary>
        protected string userAgent = em.HTTPCustomHeader;
        public string UserAgent
        {
            set { userAgent = value; }
        }

        protected string requestString = null;
        public string Request
        {
            get { return requestString; }
        }

        /// <summary>
        /// Defaults to EnvironmentManager.HTTPSPackageDomains, read at construction.
        /// </summary>
        protected string[] certificates = em.HTTPSPackageDomains;
        public string[] Certificates
        {
            get { return certificates; }
            set { certificates = value; }
        }

        protected RendavanLogger logger = RendavanLogger.Instance;
        public RendavanLogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        protected string method = GET_METHOD;
        public string Method
        {
            get { return method; }
            set { method = value; }
        }

        protected int blockSize = 4096;
        public int BlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }

        protected bool allowAutoRedirect = true;
        public bool AllowRedirect
        {
            get { return allowAutoRedirect; }
            set { allowAutoRedirect = value; }
        }

        protected ConnectionSettingsBean connectionBean = null;
        public ConnectionSettingsBean ConnectionBean
        {
            get { return connectionBean; }
            set { connectionBean = value; }
        }

        protected int retryLimit = 0;
        public int RetryLimit
        {
            get { return retryLimit; }
            set { retryLimit = value; }
        }

        protected int retryWaitTime = 0;
        public int RetryWaitTime
        {
            get { return retryWaitTime; }
            set { retryWaitTime = value; }
        }

        /// <summary>
        /// Creates the table on first use. Hashtable.Add throws ArgumentException when the same
        /// header name is added twice, and ArgumentNullException for a null name.
        /// </summary>
        public void AddRequestHeader(string header, string val)
        {
            if (requestHeaders == null)
                requestHeaders = new Hashtable();
            requestHeaders.Add(header, val);
        }

        /// <summary>
        /// Starts at 0 and is only read here, by checkHttpsStatus, so it must be set before that
        /// call.
        /// </summary>
        protected int responseStatus = 0;
        public int ResponseStatus
        {
            get { return responseStatus; }
        }

        /// <summary>
        /// Marks the file as cancelled when the flag is set, so a caller that returns on true
        /// leaves that status behind.
        /// </summary>
        protected bool IsCancel(FileDownloadInfo fileInfo)
        {
            if (cancel)
            {
                fileInfo.DlStatus = FileDownloadStatus.Cancel;
                return true;
            }
            return false;
        }

        protected bool IsAlreadyDownload(FileDownloadInfo fileInfo)
        {
            if (fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded)
                return true;
            return false;
        }

        /// <summary>
        /// Maps responseStatus to a download status. A listed 2xx code counts as finished unless
        /// CRC checking is on and fewer bytes arrived than Bean.Size; for example, a 206 with 500
        /// of 1000 bytes becomes Failed. 404 and 410 become NotFoundAlready and 403 becomes Failed.
        /// Anything else, including 0 and redirects, becomes NeedRetryAgain.
        /// </summary>
        protected void checkHttpsStatus(FileDownloadInfo fileInfo)
        {
            HttpStatusCode code = (HttpStatusCode)this.responseStatus;
            switch (code)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.NoContent:
                case HttpStatusCode.ResetContent:
                case HttpStatusCode.PartialContent:
                    if (!fileInfo.BCheckCRC)
                        fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
                    else
                    {
                        if (fileInfo.DownloadSize < fileInfo.Bean.Size)
                            fileInfo.DlStatus = FileDownloadStatus.Failed;
                        else
                            fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
                    }
                    break;

                case HttpStatusCode.NotFound:
                case HttpStatusCode.Gone:
                    fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                    Logger.Info("Download failed because the file " + fileInfo.Bean.ServerPath + " can't be found on the server. Error: " + code);
                    break;

                case HttpStatusCode.Forbidden:
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                    Logger.Info("Download failed because the file " + fileInfo.Bean.ServerPath + " can't be retrieved from the server. Error: " + code);
                    break;

                default:
                    fileInfo.DlStatus = FileDownloadStatus.NeedRetryAgain;
                    break;
            }
        }
	}
}
