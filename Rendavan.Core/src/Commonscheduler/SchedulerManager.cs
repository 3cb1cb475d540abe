using System;
using System.Diagnostics;
using System.IO;
using Rendavan.Environment;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;
using Telrevex.Commonscheduler;

namespace Rendavan.Commonscheduler
{
	/// <summary>
	/// Registers the scheduled search of the schedule settings with the task scheduler (the
	/// program the SchedulerPath setting names, relative to the install folder): a run of
	/// "Rendavan.exe /CM -search C|R|A -action INSTALL|LIST|DOWNLOAD -scheduler" on the chosen
	/// day at the chosen hour, or no task while the schedule is off.
	/// </summary>
	public class SchedulerManager
	{
		/// <summary>
		/// The name of the task in the task scheduler.
		/// </summary>
		public const string TASK_NAME = "System Update";
		private static readonly string[] SEARCH = { "C", "R", "A" };
		private static readonly string[] ACTION = { "INSTALL", "LIST", "DOWNLOAD" };
		private static readonly string[] DAYS = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
		private static SchedulerManager instance = new SchedulerManager();

		private SchedulerManager()
		{
		}

		public static SchedulerManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Registers the schedule once, on the first start (SchedulerInstalled not YES).
		/// </summary>
		public void SaveFirst()
		{
			EnvironmentManager environment = EnvironmentManager.Instance;
			if(String.Compare(environment.SchedulerInstalled, "YES", true) != 0)
			{
				Save();
				environment.SchedulerInstalled = "YES";
			}
		}

		/// <summary>
		/// Replaces the task with the one the schedule settings describe, or deletes it when the
		/// schedule is off; throws SchedulerException when the task scheduler fails.
		/// </summary>
		public void Save()
		{
			EnvironmentManager environment = EnvironmentManager.Instance;
			SchedulerInfo info = new SchedulerInfo();
			info.EnabledKey = environment.SchedulerAbility;
			info.TypeOfUpdatesKey = environment.SchedulerSearchMode;
			info.FrequencyKey = environment.SchedulerFrecuency;
			info.RunOnKey = environment.SchedulerRunOn;
			info.RunAtKey = environment.SchedulerRunAt;
			info.NotifyOptionsKey = environment.SchedulerNotifyOptions;
			info.Validate();

			string arguments = "/Delete /F /TN \"" + TASK_NAME + "\"";
			if(info.Enabled)
			{
				string command = "\\\"" + EnvironmentManager.InstallDirectory + "Rendavan.exe\\\" /CM -search " + SEARCH[info.TypeOfUpdates]
					+ " -action " + ACTION[info.NotifyOptions] + " -scheduler";
				arguments = "/Create /F /TN \"" + TASK_NAME + "\" /TR \"" + command + "\" /SC " + info.FrequencyKey
					+ " /D " + (info.Frequency == 0 ? DAYS[info.RunOn] : info.RunOnKey) + " /ST " + info.RunAt.ToString("00") + ":00";
			}
			RendavanLogger.Instance.Info("Task scheduler: " + arguments);
			try
			{
				Process scheduler = new Process();
				scheduler.StartInfo.FileName = Path.Combine(EnvironmentManager.InstallDirectory, environment.SchedulerPath);
				scheduler.StartInfo.Arguments = arguments;
				scheduler.StartInfo.UseShellExecute = false;
				scheduler.StartInfo.CreateNoWindow = true;
				scheduler.Start();
				scheduler.WaitForExit();
				if(scheduler.ExitCode != 0 && info.Enabled)
					throw new Exception("The task scheduler exited with " + scheduler.ExitCode);
			}
			catch(Exception e)
			{
				throw new SchedulerException("The schedule could not be registered.", e);
			}
		}
	}
}
