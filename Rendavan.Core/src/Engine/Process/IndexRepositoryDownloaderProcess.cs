/*
 * Wraps an IndexRepositoryDownloader as a process step. PreProcess gives it the update list, the
 * logger, an authenticator and a block size. Start runs the download and then checks the
 * downloader's Finished flag. The progress event and the byte-count properties read straight from
 * the downloader. PostProcess passes the session's request list on as the response, and Main with
 * ProgressClass drives a sample run that calls Cancel again and again.
 */
using System;
using System.Collections;
using System.Threading;

using Telrevex.UNC_Authenticator;
using Telrevex.FileDownloader;
using Telrevex.Util.Log;

using Rendavan.Util.Log;
using Rendavan.Sdk.Event;
using Rendavan.UNC_Authenticator;
using Rendavan.Beans;


namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for IndexRepositoryDownloaderProcess.
	/// </summary>
	public class IndexRepositoryDownloaderProcess : AbstractDownloaderProcess
	{
		private const String PROCESS_NAME = "IndexRepositoryDownloaderProcess";

		private IndexRepositoryDownloader downloader;

		private String strRepLocation = null;
		public IndexRepositoryDownloaderProcess()
		{
			downloader = new IndexRepositoryDownloader();
		}

		public IndexRepositoryDownloaderProcess(String strLocation)
		{
			this.strRepLocation = strLocation;
			downloader = new IndexRepositoryDownloader();
		}
		/// <summary>
		/// Builds a new event on every read, so Progress is whatever the downloader reports at that
		/// moment.
		/// </summary>
		public override IEvent progress
			{
				get
				{	CommonProcessEvent commonProcessEvent = new CommonProcessEvent();
					commonProcessEvent.Progress = downloader.Progress;
					commonProcessEvent.ProcessName = processName;
					commonProcessEvent.GroupProcessName = GroupProcessName;

					return commonProcessEvent;
				}
			}

		public override void PreProcess()
		{
			downloader.FileToDownloadBeanList = GetUpdatesList();
			downloader.Logger = logger.Logger;

			downloader.Authenticator = new RendavanUNCAuthenticator();

			// If the configured block size is missing or is not an integer, int.Parse throws. The
			// error is logged, BlockSize is never assigned, and the downloader keeps the value it
			// already had.
			try
			{
				downloader.BlockSize = int.Parse(em.LocalRepositoryBlockSize);
			}
			catch(Exception e)
			{				
				logger.Logger.Log(Level.ERROR,"An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads", e);
			}
			
		}

		public override void PostProcess()
		{
			// The same list object becomes the response, so later steps see the request entries in
			// the same number and order.
			session.UpdateResponse = session.UpdateRequest;
			logger.Logger.Log(Level.INFO, "UpdateResponse has the results of UpdateRequest in PostProcess");
		}

		public override void Start()
		{
			// A null or empty list downloads nothing, and Start returns without checking Finished.
			if(downloader.FileToDownloadBeanList != null && downloader.FileToDownloadBeanList.Count != 0)
			{
				logger.Logger.Log(Level.INFO, "Starting Process IndexRepositoryDownloader");				
				
				downloader.StartDownLoader();	

				// Runs after StartDownLoader returns. A true Finished flag reaches the caller as
				// UserCancelException.
				IsFinished();
			}

		}

		public override void Cancel()
		{
			logger.Logger.Log(Level.INFO, "The Downloading was cancelled ");

			downloader.Cancel();
		}
		
		public void IsFinished()
		{		
			if(downloader.Finished)
			{				
				throw new UserCancelException();
			}
		}		

		public long TotalBytes
		{
			get
			{
				return downloader.TotalBytes;
			}
		}

		public long DownloadedBytes
		{
			get
			{
				return downloader.DownloadedBytes;
			}
		}

		public long RemainingBytes
		{
			get
			{
				return downloader.RemainingBytes;
			}
		}

		public override String processName
		{
			get
			{
				return PROCESS_NAME;
			}
		}
		/// <summary>
		/// Builds five TO_INSTALL updates, doc0.txt to doc4.txt, all on one share, each with a
		/// local path ending in the same file name.
		/// </summary>
		private static IList getAnUpdatesList()
		{
			Update[] us = new Update[5];

			for (int i = 0; i < 5 ; i++)
			{
				Update u = new Update();
				u.ServerURL = @"\\203.0.113.10\shared\jdoe\";
				u.FileName = "doc" + i + ".txt"; 
          
				u.LocalPath = @"C:\Documents and Settings\sampleuser\My Documents\localRepository\doc" + i + ".txt";
				u.Status = UpdateStatus.TO_INSTALL;
				us[i] = u;
			}

			return new ArrayList(us);
		}

		/// <summary>
		/// The session and its CANDIDATE state are assigned before PreProcess runs. Start then runs
		/// on a second thread while the main thread stays inside the ProgressClass constructor.
		/// </summary>
		public static void Main(string[] args)
		{
			IndexRepositoryDownloaderProcess process = new IndexRepositoryDownloaderProcess();

			Session session = new Session();
			session.UpdateRequest = getAnUpdatesList();

			process.session = session;
			process.session.SessionState = Session.State.CANDIDATE;
			process.PreProcess();

			Thread thread = new Thread(new ThreadStart(process.Start));
			thread.Start();
			new ProgressClass(process);




		}

	}

	/// <summary>
	/// Its constructor returns only after an exception. It calls Cancel on the process roughly once
	/// a second, and whatever exception ends the loop is logged at INFO.
	/// </summary>
	class ProgressClass
	{
		private static Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;

		public ProgressClass(IndexRepositoryDownloaderProcess downloader)
		{
			try
			{
				while(true)
				{
					Thread.Sleep(970);
					downloader.Cancel();

				}
			}
			catch(Exception e)
			{
				logger.Logger.Log(Level.INFO, "Progress: " + e);
			}

		}
	}
}
