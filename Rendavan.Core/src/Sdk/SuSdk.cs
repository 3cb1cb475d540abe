using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Egather;
using Rendavan.Engine;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Rendavan.Sdk.Event;
using Rendavan.Sdk.Exceptions;
using Rendavan.Util.Log;
using Telrevex.FileDownloader;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Sdk
{
	/// <summary>
	/// Receives the progress of the running process.
	/// </summary>
	public delegate void ProgressDelegate(IEvent progressEvent);

	/// <summary>
	/// The engine: searches the repositories for the updates that apply to this machine, downloads,
	/// installs and defers them, and keeps their status in the DataBase. Each job runs its
	/// processes in order over one Session on the caller's thread; Progress, Pause and
	/// Cancel may be called from any other thread meanwhile.
	/// </summary>
	public class SuSdk
	{
		private const string LOCK_FILE = "SuSdk.instance";
		private const string REGISTRY_ROOT = @"Software\Evritra\System Update";
		private const string LAST_LAUNCHED_ARGS = "LastLaunchedArgs";
		private const string APPLICATION = "Rendavan.exe";
		private const int PROGRESS_PERIOD = 250;
		private const int SHUTDOWN_WAIT = 240;

		private static SuSdk instance = null;
		private static object instanceLock = new object();
		private static string startMode = "MANUAL";
		private static RendavanLogger logger = RendavanLogger.Instance;

		private EnvironmentManager env = null;
		private DataBase db = null;
		private string lockFile = null;

		private IProcess currentProcess = null;
		private CoreqProcessor currentCoreq = null;
		private bool cancelled = false;
		private bool paused = false;
		private bool busy = false;
		private bool installing = false;
		private long pauseCancelled = 0;

		private SuSdk()
		{
			env = EnvironmentManager.Instance;
			lockFile = Path.Combine(Path.GetTempPath(), LOCK_FILE);
			int me = Process.GetCurrentProcess().Id;
			if(File.Exists(lockFile))
			{
				int pid;
				if(Int32.TryParse(File.ReadAllText(lockFile).Trim(), out pid) && pid != me && IsAlive(pid))
					throw new AnotherInstanceRunningException("The engine is already running in process " + pid);
			}
			File.WriteAllText(lockFile, me.ToString());
			db = DataBase.Instance;
		}

		private static bool IsAlive(int pid)
		{
			try
			{
				return !Process.GetProcessById(pid).HasExited;
			}
			catch(ArgumentException)
			{
				return false;
			}
		}

		#region Properties

		/// <summary>
		/// Gets the engine. The first call loads the settings, which may throw EnvManRebootException
		/// or EnvManShutDownException.
		/// </summary>
		/// <exception cref="AnotherInstanceRunningException">Another process runs the engine.</exception>
		public static SuSdk Instance
		{
			get
			{
				lock(instanceLock)
				{
					if(instance == null)
						instance = new SuSdk();
					return instance;
				}
			}
		}

		/// <summary>How the application was started: MANUAL, TVT, PACKAGE or SCHEDULER.</summary>
		public static string StartMode
		{
			get { return startMode; }
			set { startMode = value; }
		}

		/// <summary>
		/// Progress of the running process, or null when none runs.
		/// </summary>
		public IEvent Progress
		{
			get
			{
				IProcess process = currentProcess;
				if(process != null)
					return process.progress;
				CoreqProcessor coreq = currentCoreq;
				if(coreq != null)
					return coreq.Progress;
				return null;
			}
		}

		#endregion

		#region Running the processes

		private void Begin()
		{
			lock(this)
			{
				busy = true;
				cancelled = false;
				paused = false;
				pauseCancelled = 0;
			}
		}

		/// <summary>
		/// Runs one process over the session and hands its response on as the next request. A null
		/// response leaves the request as it was.
		/// </summary>
		private void Run(IProcess process, Session session, ProgressDelegate onProgress)
		{
			while(paused && !cancelled)
				Thread.Sleep(PROGRESS_PERIOD);
			lock(this)
			{
				if(cancelled)
					throw new UserCancelException(process.processName + " was cancelled");
				currentProcess = process;
			}
			Timer timer = (onProgress == null) ? null : new Timer(new TimerCallback(Report), onProgress, 0, PROGRESS_PERIOD);
			try
			{
				logger.Info("Running " + process.processName);
				process.session = session;
				process.PreProcess();
				process.Start();
				process.PostProcess();
			}
			finally
			{
				if(timer != null)
					timer.Dispose();
				lock(this)
					currentProcess = null;
			}
			if(session.UpdateResponse != null)
				session.UpdateRequest = new ArrayList(session.UpdateResponse);
			session.UpdateResponse = new ArrayList();
		}

		private void Report(object onProgress)
		{
			try
			{
				IEvent progress = Progress;
				if(progress != null)
					((ProgressDelegate)onProgress)(progress);
			}
			catch(Exception e)
			{
				logger.Warning("The progress could not be reported: " + e.Message);
			}
		}

		/// <summary>
		/// Downloads the files that the state names for the updates given: those of the support
		/// center over HTTPS, the others from their repository folders.
		/// </summary>
		private void Download(Session.State state, IList updates, IList deferred, ProgressDelegate onProgress)
		{
			for(int https = 0; https < 2; https++)
			{
				Session session = new Session();
				session.SessionState = state;
				session.UpdateRequest = Select(updates, https == 1);
				if(deferred != null)
					session.DeferredUpdates = Select(deferred, https == 1);
				if(session.UpdateRequest.Count == 0 && (deferred == null || session.DeferredUpdates.Count == 0))
					continue;
				if(https == 1)
					Run(new HttpsFileDownloaderProcess(), session, onProgress);
				else
					Run(new IndexRepositoryDownloaderProcess(), session, onProgress);
			}
		}

		private static ArrayList Select(IList updates, bool supportCenter)
		{
			ArrayList list = new ArrayList();
			if(updates != null)
				foreach(Update u in updates)
					if((u.RepositoryType == RepositoryTypes.SUPPORTCENTER) == supportCenter)
						list.Add(u);
			return list;
		}

		private static Update[] ToArray(IList list)
		{
			return (list == null) ? new Update[0] : (Update[])new ArrayList(list).ToArray(typeof(Update));
		}

		#endregion

		#region Search

		/// <summary>
		/// Reads the machine's type, operating system and language from the inventory, each
		/// falling back to the run-time setting; a machine type found fills an empty MTM setting.
		/// </summary>
		public SystemProperties GetSystemProperties()
		{
			SystemProperties properties = new SystemProperties();
			try
			{
				EgatherParser parser = EgatherManager.EgatherMinimal;
				properties.Mtm = parser.MTM;
				properties.Os = parser.OS;
				properties.OsLanguage = parser.OSLanguage;
			}
			catch(Exception e)
			{
				logger.Severe("The system properties could not be gathered", e);
			}
			if(properties.Mtm != null && properties.Mtm.Trim().Length > 0 && env.MTM.Trim().Length == 0)
				env.MTM = properties.Mtm.Trim();
			if(properties.Mtm == null || properties.Mtm.Trim().Length == 0)
				properties.Mtm = env.MTM;
			if(properties.Os == null || properties.Os.Trim().Length == 0)
				properties.Os = env.QOS;
			if(properties.OsLanguage == null || properties.OsLanguage.Trim().Length == 0)
				properties.OsLanguage = env.QOSLang;
			return properties;
		}

		/// <summary>
		/// Searches every local repository, and the support center when ContactQuest is YES or no
		/// local repository is set, and returns the updates that apply to this machine and are not
		/// installed, co-requisites first. Deferred and hidden ones come back with that status.
		/// </summary>
		/// <param name="sfDelegate">Told each folder searched; may be null.</param>
		/// <param name="onProgress">Told the progress while the search runs; may be null.</param>
		/// <exception cref="UserCancelException">The search was cancelled.</exception>
		public Update[] GetApplicableUpdates(searchingFolderDelegate sfDelegate, ProgressDelegate onProgress)
		{
			Begin();
			try
			{
				return Search(sfDelegate, onProgress);
			}
			finally
			{
				busy = false;
			}
		}

		private Update[] Search(searchingFolderDelegate sfDelegate, ProgressDelegate onProgress)
		{
			ArrayList locations = new ArrayList();
			if(env.AryStrLocalRepositories != null)
				foreach(string location in env.AryStrLocalRepositories)
					if(location != null && location.Trim().Length > 0)
						locations.Add(location.Trim());
			bool quest = env.ContactQuest.Equals("YES") || locations.Count == 0;
			int total = locations.Count + (quest ? 1 : 0);

			ArrayList candidates = new ArrayList();
			for(int i = 0; i < locations.Count; i++)
			{
				Session session = new Session();
				Run(new HelpCenterIndexRepositoryProcess(i + 1, total, (string)locations[i], sfDelegate), session, onProgress);
				session.SessionState = Session.State.CANDIDATE;
				Run(new IndexRepositoryDownloaderProcess((string)locations[i]), session, onProgress);
				candidates.AddRange(session.UpdateRequest);
			}
			if(quest)
			{
				Session session = new Session();
				Run(new HelpCenterQuestProcess(total, total, sfDelegate), session, onProgress);
				Run(new HttpsFileDownloaderProcess(), session, onProgress);
				candidates.AddRange(session.UpdateRequest);
			}

			Session search = new Session();
			search.UpdateRequest = candidates;
			Run(new DescriptorLoaderProcess(sfDelegate), search, onProgress);
			Run(new CleanUpProcess(), search, onProgress);
			Run(new PackageDescriminatorProcess(), search, onProgress);
			Download(Session.State.APPLICABILITY, search.UpdateRequest, null, onProgress);

			lock(this)
			{
				if(cancelled)
					throw new UserCancelException("The search was cancelled");
				currentCoreq = new CoreqProcessor();
			}
			Update[] updates;
			try
			{
				updates = currentCoreq.ProcessUpdates(ToArray(search.UpdateRequest));
			}
			finally
			{
				currentCoreq = null;
			}
			if(updates == null)
				throw new UserCancelException("The search was cancelled");
			return updates;
		}

		/// <summary>
		/// Reads each update's descriptor again and loads its detector, so that updates kept from
		/// an earlier search can be shown and installed.
		/// </summary>
		public void ReloadUpdates(Update[] updates)
		{
			Rendavan.Gur.GUR2.CandidateUpdates = updates;
			foreach(Update u in updates)
			{
				u.Package = new Update(u.LocalPath + u.FileName).Package;
				u.LoadUpdateDetector();
			}
		}

		#endregion

		#region Database

		/// <summary>Gets the stored updates with the status given; never null.</summary>
		public Update[] GetUpdatesByStatus(UpdateStatus status)
		{
			return ToArray(db.GetUpdateWithStatus(status));
		}

		/// <summary>Reads the stored updates again, with the changes other runs made.</summary>
		public void ReloadUpdateData()
		{
			db.Load();
		}

		/// <summary>Hides the update from later searches.</summary>
		public void DeclineUpdate(Update u)
		{
			db.Add(u);
			db.ChangeStatus(u, UpdateStatus.DECLINED);
		}

		/// <summary>Shows the hidden updates again in the next search.</summary>
		public void RestoreDeclinedUpdates(Update[] updates)
		{
			foreach(Update u in updates)
				db.Remove(u);
		}

		/// <summary>Forgets the updates left by a paused installation that was closed.</summary>
		public void DeletePauseUpdates()
		{
			foreach(Update u in GetUpdatesByStatus(UpdateStatus.INSTALL_PAUSE_CANCEL))
				db.Remove(u);
			foreach(Update u in GetUpdatesByStatus(UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED))
				db.Remove(u);
		}

		/// <summary>Forgets the expired and no longer supported updates and their files.</summary>
		public void DeleteExpiredAndNotSupportedUpdates()
		{
			ArrayList updates = new ArrayList(GetUpdatesByStatus(UpdateStatus.EXPIRED));
			updates.AddRange(GetUpdatesByStatus(UpdateStatus.NOT_SUPPORTED));
			foreach(Update u in updates)
			{
				db.Remove(u);
				string folder = EnvironmentManager.InstallDirectory + @"session\" + u.Id;
				try
				{
					if(Directory.Exists(folder))
						Directory.Delete(folder, true);
				}
				catch(Exception e)
				{
					logger.Warning("The files of " + u.Id + " could not be deleted: " + e.Message);
				}
			}
		}

		/// <summary>Fetches the update's licence and returns the path of its file, or null.</summary>
		public string GetLicense(Update u)
		{
			return GetTextFile(u, Session.State.VIEW_LICENSE);
		}

		/// <summary>Fetches the update's readme and returns the path of its file, or null.</summary>
		public string GetReadme(Update u)
		{
			return GetTextFile(u, Session.State.VIEW_README);
		}

		private string GetTextFile(Update u, Session.State state)
		{
			Begin();
			try
			{
				Download(state, new Update[]{u}, null, null);
			}
			finally
			{
				busy = false;
			}
			IList files = (state == Session.State.VIEW_LICENSE) ? u.GetLicenseFiles() : u.GetReadmeFiles();
			return (files.Count == 0) ? null : ((FileToDownloadBean)files[0]).LocalPath;
		}

		#endregion

		#region Install

		/// <summary>
		/// Downloads the files of both lists, installs the first list in co-requisite order and
		/// defers the second. Returns the first list in its order, then the second, each with its
		/// new status.
		/// </summary>
		/// <param name="toInstall">Updates to install; may be null.</param>
		/// <param name="toDefer">Updates to download only; may be null.</param>
		/// <param name="onProgress">Told the progress while it runs; may be null.</param>
		public Update[] InstallUpdates(Update[] toInstall, Update[] toDefer, ProgressDelegate onProgress)
		{
			Begin();
			ArrayList install = new ArrayList(toInstall == null ? new Update[0] : toInstall);
			ArrayList defer = new ArrayList(toDefer == null ? new Update[0] : toDefer);
			foreach(Update u in install)
				db.Add(u);
			foreach(Update u in defer)
				db.Add(u);

			installing = true;
			Session session = new Session();
			session.SessionState = Session.State.INSTALLATION;
			session.UpdateRequest = install;
			session.DeferredUpdates = defer;
			try
			{
				try
				{
					Download(Session.State.INSTALLATION, install, defer, onProgress);
					Run(new PackageInstallerProcess(), session, onProgress);
				}
				catch(UserCancelException)
				{
					if(pauseCancelled == 0)
						throw;
				}
				if(pauseCancelled == 0)
					return ToArray(session.UpdateRequest);
				foreach(Update u in install)
					if(u.InstallDate >= pauseCancelled || !Installed(u))
						db.ChangeStatus(u, UpdateStatus.INSTALL_PAUSE_CANCEL);
				foreach(Update u in defer)
					db.ChangeStatus(u, UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
				return ToArray(install);
			}
			finally
			{
				installing = false;
				busy = false;
			}
		}

		/// <summary>
		/// True when the installer reached the update: it was installed, failed, or left for
		/// after a reboot.
		/// </summary>
		private static bool Installed(Update u)
		{
			return u.Status == UpdateStatus.INSTALL_SUCCESSFUL || u.Status == UpdateStatus.INSTALL_FAILED || u.Status == UpdateStatus.INSTALL_AFTER_REBOOT;
		}

		/// <summary>
		/// Installs updates kept from an earlier run (deferred, or left for after a reboot).
		/// </summary>
		public Update[] InstallDeferredUpdates(Update[] updates)
		{
			return InstallUpdates(updates, null, null);
		}

		/// <summary>
		/// Pauses or resumes the running job before its next update or step.
		/// </summary>
		public bool Pause(bool bPause)
		{
			lock(this)
			{
				paused = bPause;
				if(currentProcess != null)
					currentProcess.Pause(bPause);
			}
			return true;
		}

		/// <summary>
		/// Cancels the running job. The cancel of a paused installation keeps the updates not yet
		/// installed as INSTALL_PAUSE_CANCEL, and the deferred ones as
		/// INSTALL_PAUSE_CANCEL_DEFERRED, for the next start. Returns false when an installer is
		/// running: the rest are cancelled once it ends.
		/// </summary>
		public bool Cancel()
		{
			lock(this)
			{
				bool now = paused || !(currentProcess is PackageInstallerProcess);
				if(paused && installing && pauseCancelled == 0)
					pauseCancelled = DateTime.Now.Ticks;
				cancelled = true;
				paused = false;
				if(currentProcess != null)
				{
					currentProcess.Pause(false);
					currentProcess.Cancel();
				}
				if(currentCoreq != null)
					currentCoreq.Cancel();
				return now;
			}
		}

		#endregion

		#region Application

		/// <summary>
		/// Stops the running job and waits up to a minute for it to end, applies the settings saved
		/// for later, and frees the engine for another process. It may be called more than once.
		/// </summary>
		public void ShutDownApplication()
		{
			if(busy)
				Cancel();
			for(int i = 0; busy && i < SHUTDOWN_WAIT; i++)
				Thread.Sleep(PROGRESS_PERIOD);
			try
			{
				Settings.ImportRegFile(EnvironmentManager.InstallDirectory + @"session\su.reg", true);
			}
			catch(Exception e)
			{
				logger.Severe("The pending settings could not be imported", e);
			}
			if(lockFile != null && File.Exists(lockFile))
				File.Delete(lockFile);
		}

		/// <summary>
		/// Starts the application again with the arguments of its last start; the caller then
		/// exits.
		/// </summary>
		public static void RestartApplication()
		{
			string args = "";
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_ROOT);
				if(key != null && key.GetValue(LAST_LAUNCHED_ARGS) != null)
					args = key.GetValue(LAST_LAUNCHED_ARGS).ToString();
				// Mono splits the arguments as a POSIX shell does, where a backslash escapes.
				if(System.Environment.OSVersion.Platform == PlatformID.Unix)
					args = args.Replace(@"\", @"\\");
				if(instance != null)
					instance.ShutDownApplication();
				Singleton.Dispose();
				logger.Info("Restarting the application with: " + args);
				ProcessStartInfo info = new ProcessStartInfo(EnvironmentManager.InstallDirectory + APPLICATION, args);
				info.UseShellExecute = false;
				info.WorkingDirectory = EnvironmentManager.InstallDirectory;
				Process.Start(info);
			}
			catch(Exception e)
			{
				logger.Severe("The application could not be restarted", e);
			}
		}

		#endregion
	}
}
