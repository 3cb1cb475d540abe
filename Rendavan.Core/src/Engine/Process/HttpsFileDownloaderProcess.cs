/*
 * Downloads the files of the session's updates over HTTPS through a wrapped HttpsFileDownloader.
 * PreProcess builds the file list from the session and configures the downloader from environment
 * settings, Start runs the download, and PostProcess passes the requested updates on as the
 * response. Cancel sets a flag checked between steps and also cancels the downloader directly, so
 * a transfer in progress can stop as well.
 */
using System;
using System.Collections;
using System.Diagnostics;

using Rendavan.ConnectionSettings;
using Rendavan.Beans;
using Rendavan.Engine.Process;
using Rendavan.Sdk.Event;

using Telrevex.FileDownloader;
using Telrevex.ConnectionSettings;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for HttpsFileDownloaderProcess.
	/// </summary>
	public class HttpsFileDownloaderProcess : AbstractDownloaderProcess
	{
		#region Constants

		private const string PROCESS_NAME = "HttpsFileDownloaderProcess";

		#endregion

		#region Constructors

		public HttpsFileDownloaderProcess():base()
		{
			httpsFiledownloader = new HttpsFileDownloader();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns null only when no downloader exists; otherwise each read builds a new event with
		/// remaining bytes as total minus downloaded, so 1000 total and 250 downloaded report 750
		/// remaining.
		/// </summary>
		public override IEvent progress 
		{
			get
			{ 
				
				if (httpsFiledownloader == null) 
					return null;

				DownloadProcessEvent downloadProcessEvent = new DownloadProcessEvent();

				downloadProcessEvent.BytesDownloaded = DownloadedBytes;
				downloadProcessEvent.BytesRemainig = TotalBytes - DownloadedBytes;
				downloadProcessEvent.ProcessName = processName;
				downloadProcessEvent.GroupProcessName = GroupProcessName;
			
				if(httpsFiledownloader!=null)
				{
					downloadProcessEvent.Progress = httpsFiledownloader.Progress;
				}
				else
				{
					downloadProcessEvent.Progress=0;
				}

				downloadProcessEvent.TotalBytesToDownload = TotalBytes;

				return downloadProcessEvent;
			}
		} // progress

		/// <summary>
		/// Both byte properties fall back to 0 without a downloader, keeping the progress
		/// arithmetic defined.
		/// </summary>
		private long TotalBytes
		{
			get
			{
				if(httpsFiledownloader!=null)
				{
					return httpsFiledownloader.TotalBytes;
				}
				else
				{
					return 0;
				}
			}
		} //TotalBytes

		private long DownloadedBytes
		{
			get
			{
				if(httpsFiledownloader!=null)
				{
					return httpsFiledownloader.DownloadedBytes;
				}
				else
				{
					return 0;
				}
			}
		} //DownloadedBytes

		#endregion

		#region Methods

		public override void PreProcess()
		{
			//Creating a collection using the Updates from the session
			this.httpsFiledownloader.FileToDownloadBeanList = GetUpdatesList();

			IsProcessCancelled();

			httpsFiledownloader.Logger = logger.Logger;

			//Setting connection settings definition as IConnectionSettingsDefinition
			httpsFiledownloader.ConnectionSettingsHandler = new Rendavan.ConnectionSettings.ConnectionSettings ();

			IsProcessCancelled();

			// The settings are applied in order, and the first failure, such as a non-numeric
			// block size, skips all later ones, which keep the downloader's own defaults while the
			// process goes on.
			try
			{
				httpsFiledownloader.Certificates = em.HTTPSPackageDomains;
				httpsFiledownloader.BlockSize = int.Parse(em.HTTPSPackageBlockSize);
				httpsFiledownloader.RetryLimit = int.Parse(em.HTTPSPackageRetryLimit);
				httpsFiledownloader.RetryWaitTime = int.Parse(em.HTTPSPackageRetryWaitTime);
        
				string customHeader = em.HTTPCustomHeader;

				// A missing or empty header leaves the downloader's user agent unchanged.
				if(customHeader != null && customHeader != string.Empty)
					httpsFiledownloader.UserAgent = customHeader;

			}
			catch(Exception Ex)
			{
				logger.Logger.Log(Telrevex.Util.Log.LoggingLevel.ERROR, "An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads", Ex);
				//Do no throw the exception
			}

			IsProcessCancelled();
		} //PreProcess

		public override void PostProcess()
		{ 
			IsProcessCancelled();

			// The requested updates become the response unchanged, as the download adds no new
			// entries.
			session.UpdateResponse = session.UpdateRequest;
			
			IsProcessCancelled();
		}//PostProcess

		public override void Start()
		{
			IsProcessCancelled();

			// Without a file list nothing is downloaded and Start only runs its cancellation
			// checks.
			if(httpsFiledownloader.FileToDownloadBeanList!=null)
			{
				httpsFiledownloader.StartDownloadProcess();
			}

			IsProcessCancelled();
		}//Start

		private void IsProcessCancelled()
		{
			if(cancelled)
				throw new UserCancelException("DownloaderProcess has been cancelled");
		}

		/// <summary>
		/// This method is used to cancel the current process.
		/// </summary>
		public override void Cancel()
		{
			// The flag stops the process at its next check, while the downloader is told to cancel
			// right away.
			cancelled = true;

			httpsFiledownloader.Cancel();
		}//Cancel

		public override string processName
		{
			get{return PROCESS_NAME;}
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Console helper whose constructor blocks, printing progress every 500 ms until it reaches
		/// 100, then waits for Enter.
		/// </summary>
		private class ProgressClass
		{

			public ProgressClass(HttpsFileDownloaderProcess downloader)
			{
				int counter;

				try
				{
					while((counter = downloader.progress.Progress) < 100)
					{	
						Console.WriteLine("Progress: " + counter);
						System.Threading.Thread.Sleep(500);
					}
				}
				catch(Exception e)
				{
					Console.WriteLine(e.Message + ", " + e.StackTrace);
					Console.ReadLine();
				}
				
				Console.WriteLine("Fuera del while");
				Console.ReadLine();
			}
		}
		/// <summary>
		/// Just a testing method for a list of FileToDownloadBean
		/// </summary>
		private static IList getAList()
		{
			FileToDownloadBean bean = new FileToDownloadBean();
			bean.LocalPath = @"c:/test/downloads/pack1.exe";
			bean.ServerPath = @"https://localhost/pack1.exe";
			bean.CRC = "BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
			bean.Size = 0;

			FileToDownloadBean bean2 = new FileToDownloadBean();
			bean2.LocalPath = @"c:/test/downloads/java.zip";
			bean2.ServerPath = @"https://localhost/java.zip";
			bean2.CRC = "BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
			bean2.Size = 0;

			ArrayList list = new ArrayList();
			list.Add(bean);
			list.Add(bean2);

			return list;
		}

		/// <summary>
		/// Just a testing method for a list of session.
		/// </summary>
		private static IList getAnUpdatesList()
		{
			// Every .xml file in each subfolder becomes an Update loaded from that file; the
			// extension test is case-sensitive, and a file that fails to load is reported and
			// skipped.
			string[] folder = System.IO.Directory.GetDirectories(@"C:\Archivos de programa\ZalneRia\SystemUpdate\session");
			ArrayList list = new ArrayList();

			for(int i = 0; i < folder.Length; i++)
			{
				System.IO.DirectoryInfo DInfo = new System.IO.DirectoryInfo(folder[i]);
				ArrayList fInfo = new ArrayList(DInfo.GetFiles());

				foreach (System.IO.FileInfo f in fInfo)
				{
					if (f.Extension == ".xml")
					{
						try
						{
							Update u = new Update( folder[i] + @"\" + f.Name );
							u.LocalPath = folder[i] + @"\";
							u.ServerURL = "https://download.example/pub/packages/";
							u.FileName = f.Name;
							
							list.Add( u );
						}
						catch (Exception Ex)
						{
							Console.WriteLine("Error loading this update. " + Ex.Message);
						}
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Builds a session from those folders, sets its state to VIEW_LICENSE and runs the phases
		/// in order.
		/// </summary>
		public static void Main()
		{
			HttpsFileDownloaderProcess process = new HttpsFileDownloaderProcess();
			Session session = new Session();

			session.UpdateRequest = getAnUpdatesList();

			process.session = session;
			process.session.SessionState = Session.State.VIEW_LICENSE;
      
			process.PreProcess();
			process.Start();
			process.PostProcess();
		} //Main
		#endregion

		#region Members

		/// <summary>
		/// Created in the constructor; the properties still test it for null before use.
		/// </summary>
		private Telrevex.FileDownloader.HttpsFileDownloader httpsFiledownloader = null;
		private bool cancelled = false;

		#endregion



	} //HttpsFileDownloaderProcess
} //Rendavan.Engine.Process
