/*
 * Downloads one file described by a FileToDownloadBean, choosing a transport from the server path.
 * Download wraps the bean in a FileDownloadInfo and asks GetDownloader for an implementation: http
 * and https URLs use the connection settings for that URL (proxy or SOCKS), and everything else
 * goes to a local/UNC downloader. The active downloader is kept in a field under lock(this) so
 * that Stop, called from another thread, can cancel it; the field is cleared once the download
 * ends. The static Download overloads build a bean from plain paths and report success through an
 * out flag.
 */
using System;
using Telrevex.Util.Log;
 
namespace Rendavan.FileDownloader
{
	public class GeneralDownloader:Telrevex.FileDownloader.IGeneralDownloader
	{
		#region IGeneralDownloader Members

		public Telrevex.UNC_Authenticator.IUncAuthenticator UncHandler
		{
			get {return unc;}
			set {unc = value;}
		}

		public Rendavan.ConnectionSettings.ConnectionSettings ConnectHandler
		{
			get {return consettings;}
		}

		public Rendavan.Util.Log.RendavanLogger Logger
		{
			get {return logger;}
			set {logger = value;}
		}

		private IFileDownloadBase curFileDownloader = null;
		/// <summary>
		/// Static, so every GeneralDownloader instance resolves URLs through the same
		/// ConnectionSettings object.
		/// </summary>
		private static Rendavan.ConnectionSettings.ConnectionSettings consettings = new Rendavan.ConnectionSettings.ConnectionSettings();
		private Telrevex.UNC_Authenticator.IUncAuthenticator unc = new Rendavan.UNC_Authenticator.RendavanUNCAuthenticator();
		private Rendavan.Util.Log.RendavanLogger logger = null;

		public GeneralDownloader()
		{
			logger = Rendavan.Util.Log.RendavanLogger.Instance;
		}

		public bool Initialize(Telrevex.ConnectionSettings.IConnectionSettings isetting,
			Telrevex.Util.Log.ILogger logger,string[] pkgDomains,string httpsBlockSize,
			string httpsRetryLimit, string httpsRetryWaitTime, string httpsAgent,
			string localBlockSize,
			Telrevex.UNC_Authenticator.IUncAuthenticator iunc)
		{
			return true;
		}

		public void Stop()
		{
			// Takes the same lock that Download uses to set and clear curFileDownloader, so Cancel
			// only reaches a downloader that is still registered.
			lock (this)
			{
				if (curFileDownloader != null)
					curFileDownloader.Cancel();
			}
		}

		private bool IsHttpsProtocol(string url)
		{
			try 
			{
				Uri uri =new Uri(url);

				// Accepts plain http as well as https, so both go through the connection-settings
				// path in GetDownloader.
				if (!Telrevex.Util.StringUtilities.Compare(uri.Scheme,Uri.UriSchemeHttps,true) && 
					!Telrevex.Util.StringUtilities.Compare(uri.Scheme,Uri.UriSchemeHttp,true)) 
					return false;
			}
			catch
			{
				// A path that Uri cannot parse, such as a relative path, lands here and is treated
				// as local.
				return false;
			}
			return true;
		}

		public bool Download(Telrevex.FileDownloader.FileToDownloadBean bean)
		{
			return Download (bean, null);
		}

		public bool Download(Telrevex.FileDownloader.FileToDownloadBean bean,
			Telrevex.FileDownloader.downloadingDelegate downDelegate)
		{
			if(bean == null || bean.ServerPath == null)
			{
				Logger.Info("The FileToDownloadBean instance is null or does not contains a Server Path");
				throw new NullReferenceException("No server path specified for: " + bean.LocalPath);
			}
			if(bean.LocalPath == null)
			{
				Logger.Info("No directory set in the target(local) system.");
				throw new NullReferenceException("No local path specified for: " + bean.ServerPath);
			}

			FileDownloadInfo fileInfo = new FileDownloadInfo(bean);
			try 
			{
				IFileDownloadBase downloader = GetDownloader(fileInfo);
				lock (this)
				{
					curFileDownloader = downloader;
				}
				// Runs outside the lock so that Stop can take the lock and cancel while the
				// transfer is still running.
				curFileDownloader.StartDownload(fileInfo, downDelegate);
			}
			catch (Exception e)
			{
				// Connection, proxy, SOCKS and certificate failures are rethrown as a single
				// ConnectException with a fixed message; any other exception is logged and turns
				// into a false return.
				if( e is Telrevex.FileDownloader.ConnectException                 ||
				    e is Telrevex.ConnectionSettings.AutoScriptEvaluationException ||
				    e is Telrevex.UNC_Authenticator.ConnectionFailureException     ||
				    e is Telrevex.ConnectionSettings.ProxyAuthenticationException  ||
				    e is Telrevex.ConnectionSettings.ProxyAuthenticationCanceledException ||
				    e is Telrevex.ConnectionSettings.SocksConnectionException ||
				    e is Telrevex.ConnectionSettings.ProxyConnectionException ||
				    e is Telrevex.FileDownloader.CertificateValidationException )
					throw new Telrevex.FileDownloader.ConnectException("Failed to connect to SUPPORTCENTER Repository.");
				else
				{
					Logger.Info("Some error occurred in download module : ",e);
				}

				return false;
			}
			finally 
			{
				// Clears the field on every exit path so a later Stop has nothing to cancel.
				lock (this)
				{
					curFileDownloader = null;
				}
			}
			return true;
		}

		private IFileDownloadBase GetDownloader(FileDownloadInfo info)
		{
			if(IsHttpsProtocol(info.Bean.ServerPath))
			{
				Telrevex.ConnectionSettings.ConnectionSettingsBean conn = ConnectHandler.GetConnectionForURL(info.Bean.ServerPath);
				// The NullReferenceException from the default case is not in the connection list
				// above, so Download logs it and returns false.
				switch (conn.ConnectionType)
				{
					case  Telrevex.ConnectionSettings.CONNECTION_TYPE.PROXY_AUTOSCRIPT :
					case  Telrevex.ConnectionSettings.CONNECTION_TYPE.PROXY_CONFIGPROXY :
						return new HttpsDownload(conn);

					case  Telrevex.ConnectionSettings.CONNECTION_TYPE.SOCKS_CONFIGPROXY :
						return new SocksDownload(conn);
					default:				
						throw new NullReferenceException("Connection type is error!");
				}				
			}

			// Non-http paths, such as a UNC share, use whatever authenticator UncHandler holds at
			// this moment; it may have been replaced through the setter.
			return new LocalDownload(UncHandler);
		}

		#endregion // IGeneralDownloader Members

		public static Telrevex.FileDownloader.FileToDownloadBean Download(string ServerPath,string LocalPath, out bool success)
		{
			return Download (ServerPath,LocalPath,string.Empty,0,out success);
		}

		/// <summary>
		/// A download that returns false, or leaves the bean's Status at FAILED, counts as failure.
		/// </summary>
		public static Telrevex.FileDownloader.FileToDownloadBean Download(string ServerPath,string LocalPath, string CRC, long size, out bool success)
		{
			Telrevex.FileDownloader.FileToDownloadBean spb = new Telrevex.FileDownloader.FileToDownloadBean();
			// RepositoryLocation is the directory part of ServerPath as computed by
			// Path.GetDirectoryName.
			spb.RepositoryLocation=System.IO.Path.GetDirectoryName(ServerPath);
			spb.ServerPath=ServerPath;
			spb.LocalPath=LocalPath;
			spb.Size=size;
			spb.CRC=CRC;
			GeneralDownloader gd = new GeneralDownloader();
			bool downloaded = gd.Download(spb);
			success=(!downloaded || spb.Status==Telrevex.FileDownloader.DownloadStatus.FAILED)?false:true;
			return spb;
		}

		/// <summary>
		/// Sample entry point that downloads one hard-coded https file with no progress delegate.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Telrevex.FileDownloader.FileToDownloadBean bean = new Telrevex.FileDownloader.FileToDownloadBean();

			bean.ServerPath = "https://downloads.example/pub/mobiles/7avu43ww.exe";
			bean.LocalPath = @"c:\local\7avu43ww.exe";
			bean.Size = 4565544;
			bean.CRC = "3a89b538609d50caf81a0bc3bffefb34792f090a";
			GeneralDownloader downloader = new GeneralDownloader();
			downloader.Download(bean,null);
		}
	}
}
