using System;
using System.Threading;
using System.Windows.Forms;

using Rendavan.Beans;
using Rendavan.Billboard;
using Rendavan.Gui.CustomComponents;
using Rendavan.Sdk;
using Rendavan.Sdk.Event;
using Rendavan.Util.Log;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Runs a search or an installation on a worker thread behind a progress screen. It reports the
	/// engine's progress events to the screen, and hands the outcome (pick list, up to date,
	/// results, or an error message) to the controller on the UI thread.
	/// </summary>
	public class ProgressThread
	{
		/// <summary>
		/// SEARCH looks for updates; INSTALL installs (and defers) the chosen ones; INSTALLDEFERRED
		/// installs deferred ones.
		/// </summary>
		public enum ProgressType { SEARCH, INSTALL, INSTALLDEFERRED }

		/// <summary>
		/// CancelRefused: the running step cannot be stopped now; the work goes on to its end.
		/// </summary>
		public enum ThreadStatus { CancelSuccessful, CancelRefused }

		private const int POLL_INTERVAL = 300;

		private RendavanLogger logger = RendavanLogger.Instance;
		private GUIController controller;
		private SuSdk sdk;
		private ProgressType type;
		private ProgressScreen screen;
		private volatile bool stopped = false, exiting = false, exitpending = false;
		private bool paused = false;
		private int step = -1, stepcount;
		private Update[] result;
		private Exception error;
		private long downloadstart = 0;
		private IEvent lastevent;

		/// <summary>
		/// Creates the thread; the screen's Start starts it.
		/// </summary>
		public ProgressThread(GUIController controller, ProgressType type)
		{
			this.controller = controller;
			this.sdk = controller.Sdk;
			this.type = type;
			this.stepcount = type.Equals(ProgressType.SEARCH) ? 3 : 2;
		}

		/// <summary>
		/// The screen that shows the progress.
		/// </summary>
		public ProgressScreen Screen
		{
			set { this.screen = value; }
		}

		/// <summary>
		/// Starts the work on a worker thread.
		/// </summary>
		public void Start()
		{
			Thread worker = new Thread(new ThreadStart(this.Run));
			worker.IsBackground = true;
			worker.Name = "ProgressThread " + type;
			worker.Start();
		}

		/// <summary>
		/// Stops the work: "CANCEL" when the user cancels, "EXIT" when the window closes. A paused
		/// installation stopped while still paused is kept by the engine for the next start. When
		/// the engine cannot stop the running step, the work goes on, and after an "EXIT" the
		/// application shuts down at its end.
		/// </summary>
		public ThreadStatus Stop(string reason)
		{
			logger.Info("Stopping the " + type + " progress: " + reason);
			this.paused = false;
			if (!sdk.Cancel())
			{
				if (reason.Equals("EXIT"))
					this.exitpending = true;
				return ThreadStatus.CancelRefused;
			}
			this.stopped = true;
			if (reason.Equals("EXIT"))
				this.exiting = true;
			else
				this.screen.Cancel();
			return ThreadStatus.CancelSuccessful;
		}

		/// <summary>
		/// Pauses (true) or continues (false) the work; true when that took effect.
		/// </summary>
		public bool Pause(bool pause)
		{
			if (this.paused == pause)
				return true;
			if (!sdk.Pause(pause))
				return false;
			this.paused = pause;
			return true;
		}

		private void Run()
		{
			System.Threading.Timer poll = new System.Threading.Timer(new TimerCallback(this.Poll), null, POLL_INTERVAL, POLL_INTERVAL);
			try
			{
				if (type.Equals(ProgressType.SEARCH))
					Search();
				else
					Install();
			}
			catch (Exception e)
			{
				logger.Info("The " + type + " progress ended with an error.", e);
				this.error = e;
				UI(new MethodInvoker(this.ShowError));
			}
			finally
			{
				poll.Dispose();
			}
		}

		private void Search()
		{
			BillboardManager.Instance.Step = BillBoardStep.SEARCHING;
			SetStep(0);
			GUIModel model = controller.Model;
			model.SystemProperties = sdk.GetSystemProperties();
			if (stopped || (model.SessionDisplayUserInformation && !controller.DisplayUserInformation()))
			{
				UI(new MethodInvoker(controller.BackToMain));
				return;
			}
			SetStep(1);
			this.result = sdk.GetApplicableUpdates(null, null);
			if (stopped || result == null)
			{
				UI(new MethodInvoker(controller.BackToMain));
				return;
			}
			model.PickListUpdates = result;
			SetStep(stepcount);
			if (!controller.DisplayLicenseNotice(true))
			{
				UI(new MethodInvoker(controller.BackToMain));
				return;
			}
			UI(new MethodInvoker(this.ShowSearchResult));
		}

		private void Install()
		{
			BillboardManager.Instance.Step = BillBoardStep.DOWNLOADING;
			SetStep(0);
			GUIModel model = controller.Model;
			if (type.Equals(ProgressType.INSTALL))
				this.result = sdk.InstallUpdates(model.UpdatesToInstall, model.UpdatesToDefer, null);
			else
				this.result = sdk.InstallDeferredUpdates(model.UpdatesToInstall);
			SetStep(stepcount);
			model.InstallationSummary = Tools.ParseResults(result, model.HiddenUpdatesCount);
			UI(new MethodInvoker(this.ShowInstallResult));
		}

		private void ShowSearchResult()
		{
			if (controller.IsAllDeferOrHiddenUpdates(result))
				controller.SetPickList();
			else
				controller.ShowUpToDate();
		}

		private void ShowInstallResult()
		{
			if (exitpending)
				controller.ShutdownApplication();
			else
			{
				controller.ShowResults();
				controller.ShowRebootMessage();
			}
		}

		private void ShowError()
		{
			if (step >= 0 && step < stepcount)
				screen.SetStepImage(step, Step.StepImage.FAILED);
			controller.ShowErrorMessage(error);
			if (exitpending)
				controller.ShutdownApplication();
			else
				controller.BackToMain();
		}

		/// <summary>
		/// Runs m on the UI thread, unless the window is closing.
		/// </summary>
		private void UI(MethodInvoker m)
		{
			if (exiting)
				return;
			try
			{
				screen.InvokeMethod(m);
			}
			catch (Exception e)
			{
				logger.Severe("Could not report the " + type + " progress.", e);
			}
		}

		/// <summary>
		/// Moves to step n: the steps before it are done, n is the current one.
		/// </summary>
		private void SetStep(int n)
		{
			lock (this)
			{
				if (n <= step)
					return;
				step = n;
			}
			UI(new MethodInvoker(this.ShowStep));
		}

		private void ShowStep()
		{
			for (int i = 0; i < stepcount; i++)
			{
				screen.SetBoldStep(i, i == step);
				screen.SetStepImage(i, i < step ? Step.StepImage.DONE : (i == step ? Step.StepImage.PROCESSING : Step.StepImage.NONE));
			}
			if (type.Equals(ProgressType.SEARCH))
				screen.ProgressImage = step < 2 ? ResourceManager.Sending : ResourceManager.Processing;
			else
				screen.ProgressImage = step < 1 ? ResourceManager.Downloading : ResourceManager.Installing;
			screen.OverallProgress = 100 * Math.Min(step, stepcount) / stepcount;
		}

		/// <summary>
		/// Reads the engine's progress event and shows it.
		/// </summary>
		private void Poll(object state)
		{
			if (!Monitor.TryEnter(screen))
				return;
			try
			{
				IEvent e = sdk.Progress;
				if (e == null || stopped)
					return;
				if (e.GroupProcessName == "InstallerGroup")
					SetStep(1);
				else if (type.Equals(ProgressType.SEARCH) && e.GroupProcessName == "DownloaderGroup")
					SetStep(2);
				this.lastevent = e;
				UI(new MethodInvoker(this.ShowEvent));
			}
			catch (Exception ex)
			{
				logger.Fine("Could not read the progress.", ex);
			}
			finally
			{
				Monitor.Exit(screen);
			}
		}

		private void ShowEvent()
		{
			IEvent e = this.lastevent;
			if (e is DownloadProcessEvent)
			{
				DownloadProcessEvent d = (DownloadProcessEvent)e;
				if (downloadstart == 0 && d.BytesDownloaded > 0)
					downloadstart = DateTime.Now.Ticks;
				TimeSpan left = TimeSpan.Zero;
				if (d.BytesDownloaded > 0)
					left = new TimeSpan((long)((DateTime.Now.Ticks - downloadstart) * ((double)d.BytesRemainig / d.BytesDownloaded)));
				screen.SetPercentaje(e.Progress, Tools.GetByteSize(d.BytesDownloaded), Tools.GetByteSize(d.TotalBytesToDownload), string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds));
			}
			else if (e is InstallProcessEvent)
			{
				InstallProcessEvent i = (InstallProcessEvent)e;
				screen.InstallingUpdate = i.CurrentDescriptionInstalling;
				screen.SetInstallNumber(i.CurrentUpdateInstalled, i.TotalUpdatesToInstall, e.Progress);
			}
			else
				screen.Percentaje = e.Progress;
			screen.OverallProgress = (100 * Math.Min(step, stepcount - 1) + Math.Max(0, Math.Min(100, e.Progress))) / stepcount;
		}
	}
}
