/*
 * Runs the program's entry point Startup.Main with the arguments of each start mode and checks the
 * outcome through marker files in the temp folder, registry values, and the screen or balloon that
 * appears. The constructor resets shared state before every test. It re-imports the defaults,
 * deletes the update database and marker files, clears the static singletons by reflection, and
 * copies the test repository to a fresh folder. Main blocks in its message loop for the
 * interactive modes, so CloseWhenShown or BalloonWhenShown must be called before it. Each starts a
 * polling thread that captures the screen or balloon text and then ends the loop. Wrapping a run
 * in SupportCenterTests points the engine at the local HTTPS server so that the run throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Sdk;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// Rendavan.exe's start modes through Startup.Main, with a copy of tests/data/install as the
	/// repository and SUService running. Windows and the tray balloon are handled from a helper
	/// thread as a user handles them.
	/// </summary>
	[Collection("SUService")]
	public class StartupTests
	{
		/// <summary>
		/// File names are joined to this by plain concatenation, so the code relies on the trailing
		/// separator that GetTempPath returns.
		/// </summary>
		private readonly string temp = Path.GetTempPath();
		/// <summary>
		/// Each test gets its own folder, so tests that edit descriptors or database.xml leave the
		/// copy of every other test untouched.
		/// </summary>
		private readonly string repository;

		/// <summary>
		/// xUnit creates a new instance for each test, so this cleanup runs before every test.
		/// </summary>
		public StartupTests(ServiceFixture fixture)
		{
			string install = TestInstall.Prepare();
			// Each run starts without a stored database, and SchedulerModeOnlyRecordsItsStart
			// checks that this file is not recreated.
			File.Delete(install + "UpdatesDataBase.dat");
			// The repository's packages write these marker files when they install, and the
			// assertions test for them.
			foreach (string file in Directory.GetFiles(temp, "*.installed"))
				File.Delete(file);
			// This log only appears when a run asks for the machine to restart.
			File.Delete(temp + "RendavanReboot.log");
			File.Delete(temp + "newdev.log");
			// Runs the messages an earlier start left on this thread, such as the quit that its
			// Application.Exit posts when no message loop runs.
			Application.DoEvents();
			// Clearing each singleton's private static field keeps the next run from reusing the
			// objects and settings of an earlier test.
			foreach (Type type in new Type[] { typeof(EnvironmentManager), typeof(DataBase), typeof(SuSdk) })
				type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// The "N" format gives 32 hex digits without hyphens, so each folder name is unique.
			repository = Path.Combine(temp, "repository " + Guid.NewGuid().ToString("N"));
			// For example, a Directory of "/src/Rendavan/bin/Debug/" is trimmed to ".../Debug".
			// GetDirectoryName then gives "/src/Rendavan/bin", and the two ".." segments lead to
			// "/src/tests/data/install".
			TestInstall.Copy(Path.Combine(Path.GetDirectoryName(TestInstall.Directory.TrimEnd('/')), "..", "..", "tests", "data", "install"), repository);
		}

		[Fact]
		public void CommandLineInstallWithoutIconInstallsSilentlyWithTheRebootPackage()
		{
			// Search A includes a reboot package, and "-includerebootpackages 1" lets it in. Even
			// so, no restart is requested.
			Startup.Main(new string[] { "/CM", "-search", "A", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon", "-includerebootpackages", "1" });

			Assert.True(File.Exists(temp + "rvc.installed"));
			Assert.True(File.Exists(temp + "rvr.installed"));
			Assert.False(File.Exists(temp + "RendavanReboot.log"));
			// The value is the arguments joined by single spaces.
			Assert.Equal("/CM -search A -action INSTALL -scheduler -repository " + repository + " -noicon -includerebootpackages 1",
				ServiceFixture.ReadValue(@"Software\Evritra\System Update", "LastLaunchedArgs"));
		}

		[Fact]
		public void CommandLineFirstStartImportsTheDefaultsAndInstallsAfterItsRestart()
		{
			// Without Preferences the run counts as a first start. Main returns once it has
			// started the restarted process, which does the install, so the test polls up to 120 ×
			// 500 ms, or 60 seconds.
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\Evritra\System Update\Preferences");

			Startup.Main(new string[] { "/CM", "-search", "A", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon", "-noreboot" });

			// The restarted process ends by removing its instance file.
			for (int i = 0; i < 120 && (!File.Exists(temp + "rvc.installed") || File.Exists(temp + "Rendavan.instance")); i++)
				Thread.Sleep(500);
			Assert.True(File.Exists(temp + "rvc.installed"));
		}

		[Fact]
		public void CommandLineInstallLeavesOutRebootPackagesNotIncluded()
		{
			// Without "-includerebootpackages" the reboot package RVR is left out, even though
			// search C would otherwise include it.
			Startup.Main(new string[] { "/CM", "-search", "C", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon" });

			Assert.True(File.Exists(temp + "rvc.installed"));
			Assert.False(File.Exists(temp + "rvr.installed"));
			Assert.False(File.Exists(temp + "RendavanReboot.log"));
		}

		[Fact]
		public void RebootRequiredPackageRestartsTheMachineUnlessNoReboot()
		{
			string descriptor = Path.Combine(repository, "RVC", "rvc.xml");
			// Adds a Reboot element of type 3 to the RVC descriptor so that installing it asks for
			// a restart.
			File.WriteAllText(descriptor, File.ReadAllText(descriptor).Replace("<Severity type=\"1\"/>", "<Severity type=\"1\"/><Reboot type=\"3\"/>"));
			// The database lists each descriptor's size, so it is rewritten with the edited file's
			// length. It lists RVC and RVE only.
			File.WriteAllText(Path.Combine(repository, "database.xml"), "<Database><Package url=\"\\RVC\\rvc.xml\" size=\"" + new FileInfo(descriptor).Length + "\"/><Package url=\"\\RVE\\rve.xml\" size=\"663\"/></Database>");

			// The first run passes "-noreboot", so the package installs but no restart follows.
			Startup.Main(new string[] { "/CM", "-search", "C", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon", "-includerebootpackages", "3", "-noreboot" });
			Assert.True(File.Exists(temp + "rvc.installed"));
			Assert.False(File.Exists(temp + "RendavanReboot.log"));

			// Removes the markers, the database file and the DataBase singleton, so the second run
			// finds RVC not installed and installs it again.
			File.Delete(temp + "rvc.installed");
			File.Delete(temp + "rve.installed");
			File.Delete(TestInstall.Directory + "UpdatesDataBase.dat");
			typeof(DataBase).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// The same run without "-noreboot" must request the restart.
			Startup.Main(new string[] { "/CM", "-search", "C", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon", "-includerebootpackages", "3" });
			Assert.True(File.Exists(temp + "rvc.installed"));
			Assert.True(File.Exists(temp + "RendavanReboot.log"));
		}

		[Fact]
		public void CommandLineInstallThatFailsDoesNotRestartTheMachine()
		{
			string descriptor = Path.Combine(repository, "RVC", "rvc.xml");
			File.WriteAllText(descriptor, File.ReadAllText(descriptor).Replace("<Severity type=\"1\"/>", "<Severity type=\"1\"/><Reboot type=\"3\"/>"));
			// Only RVC is listed, so the failing installation is the only thing that could request
			// a restart.
			File.WriteAllText(Path.Combine(repository, "database.xml"), "<Database><Package url=\"\\RVC\\rvc.xml\" size=\"" + new FileInfo(descriptor).Length + "\"/></Database>");

			// QPKG02 of the support center fails its SHA-1 check, so the installation throws.
			using (new SupportCenterTests())
				Startup.Main(new string[] { "/CM", "-search", "C", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon", "-includerebootpackages", "3" });

			// RVC is not installed and no restart is requested, even with "-includerebootpackages
			// 3".
			Assert.False(File.Exists(temp + "rvc.installed"));
			Assert.False(File.Exists(temp + "RendavanReboot.log"));
		}

		[Fact]
		public void InvalidCommandLineDoesNothing()
		{
			// With "X" as the search value, the run ends without installing anything.
			Startup.Main(new string[] { "/CM", "-search", "X", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon" });

			Assert.False(File.Exists(temp + "rvc.installed"));
		}

		[Fact]
		public void SecondInstanceWithCommandLineEndsSilently()
		{
			// A live process's id is written to the instance file, so Main takes it for a running
			// copy of itself. The process is killed afterwards.
			using (Process first = Process.Start("sleep", "60"))
			{
				File.WriteAllText(temp + "Rendavan.instance", first.Id.ToString());
				Startup.Main(new string[] { "/CM", "-search", "A", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon" });
				first.Kill();
			}

			Assert.False(File.Exists(temp + "rvc.installed"));
		}

		[Fact]
		public void SchedulerModeOnlyRecordsItsStart()
		{
			Startup.Main(new string[] { "SCHEDULER", "-weekly" });

			Assert.Equal("SCHEDULER -weekly", ServiceFixture.ReadValue(@"Software\Evritra\System Update", "LastLaunchedArgs"));
			Assert.False(File.Exists(TestInstall.Directory + "UpdatesDataBase.dat"));
		}

		[Fact]
		public void NewUpdaterReplacesTheCopyLeftByAnEarlierRun()
		{
			// Prepares a newclient folder holding a fresh uts.exe next to a temp copy left by an
			// earlier run.
			string folder = Path.Combine(TestInstall.Directory, "newclient");
			Directory.CreateDirectory(Path.Combine(folder, "temp"));
			File.Copy(TestInstall.Directory + "RegistryTools.exe", Path.Combine(folder, "uts.exe"), true);
			File.WriteAllText(Path.Combine(folder, "temp", "uts.exe"), "left by an earlier run");
			// Flush writes the key's pending changes to storage so that the separate mono process
			// reads the current settings.
			Registry.LocalMachine.OpenSubKey(@"Software\Evritra\System Update").Flush();
			try
			{
				// In a process of its own, which ends once it has started the updater.
				using (Process start = Process.Start(new ProcessStartInfo("mono", "\"" + TestInstall.Directory + "Rendavan.exe\" SCHEDULER") { UseShellExecute = false }))
					start.WaitForExit();

				// The new copy must be moved out of newclient and must replace the old temp copy
				// byte for byte.
				Assert.False(File.Exists(Path.Combine(folder, "uts.exe")));
				Assert.Equal(File.ReadAllBytes(TestInstall.Directory + "RegistryTools.exe"), File.ReadAllBytes(Path.Combine(folder, "temp", "uts.exe")));
			}
			finally
			{
				// The folder is removed even when an assertion fails, so the next run starts
				// clean.
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// Without the licence notice and the close prompt: once a new main window shows a screen of
		/// type T, keeps the screen and closes the window as the user does, which ends the program's
		/// message loop. A tray balloon that shows first is clicked as the mouse does. After a minute
		/// without that screen, the message loop on this thread is ended.
		/// </summary>
		private static List<Control> CloseWhenShown<T>() where T : Control
		{
			EnvironmentManager.Instance.DisplayLicenseNotice = EnvironmentManager.Instance.AskBeforeClosing = "NO";
			List<Control> shown = new List<Control>();
			// Remembering the frame from before this call keeps a window left by an earlier test
			// from being taken for the new one.
			object before = ResourceManager.MainFrame;
			Control here = new Control();
			// Creating the handle on the test thread lets the helper thread post Application.Exit
			// through BeginInvoke to this thread's message loop.
			here.CreateControl();
			new Thread(delegate()
			{
				// 600 polls of 100 ms give the one-minute limit.
				for (int i = 0; i < 600 && shown.Count == 0; i++)
				{
					Thread.Sleep(100);
					// The balloon is matched by its type name, and the last visible one wins.
					Form balloon = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Name == "BalloonWindow");
					if (balloon != null)
						balloon.Invoke(new MethodInvoker(delegate()
						{
							// OnMouseDown is protected, so it is reached by reflection and runs on
							// the balloon's own thread through Invoke, as a left click at (1, 1).
							typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(balloon, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
						}));
					MainFrame frame = ResourceManager.MainFrame as MainFrame;
					if (frame != before && frame != null && frame.Visible && frame.CurrentControl is T)
						frame.Invoke(new MethodInvoker(delegate()
						{
							// Add and Close run on the window's thread, and the caller reads the
							// list only after Main returns.
							shown.Add(frame.CurrentControl);
							frame.Close();
						}));
				}
				if (shown.Count == 0)
					here.BeginInvoke(new MethodInvoker(Application.Exit));
			}) { IsBackground = true }.Start();
			// The returned list is still empty here. It is filled later by the helper thread.
			return shown;
		}

		/// <summary>
		/// The ids of the updates on a pick list, in order.
		/// </summary>
		private static string[] Ids(Control list)
		{
			// The cast throws if the captured screen is not a pick list.
			PickList pickList = (PickList)list;
			// The ids of all four categories are sorted, so the expected arrays do not depend on
			// which category each update falls in.
			return new UpdateDetails[][] { pickList.CriticalDetails, pickList.RecommendedDetails, pickList.OptionalDetails, pickList.ExtraDetails }
				.SelectMany(details => details).Select(d => d.Update.Id).OrderBy(id => id).ToArray();
		}

		/// <summary>
		/// Once a tray balloon shows, keeps its text and ends the program's message loop on this
		/// thread, where the balloon's Exit would end the process.
		/// </summary>
		private static List<string> BalloonWhenShown()
		{
			List<string> shown = new List<string>();
			Control here = new Control();
			here.CreateControl();
			new Thread(delegate()
			{
				for (int i = 0; i < 600 && shown.Count == 0; i++)
				{
					Thread.Sleep(100);
					Form balloon = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Name == "BalloonWindow");
					if (balloon != null)
						shown.Add((string)balloon.Invoke(new Func<string>(() => balloon.Text)));
				}
				// Exit is posted whether or not a balloon appeared, after at most a minute.
				here.BeginInvoke(new MethodInvoker(Application.Exit));
			}) { IsBackground = true }.Start();
			return shown;
		}

		[Fact]
		public void CommandLineListBalloonClickOpensThePickListWithTheListedUpdates()
		{
			// The helper must start before Main, which does not return until its message loop
			// ends.
			List<Control> shown = CloseWhenShown<PickList>();
			Startup.Main(new string[] { "/CM", "-search", "A", "-action", "LIST", "-repository", repository });

			Assert.Equal(new string[] { "RVC_10", "RVD_10", "RVE_10", "RVF_10", "RVR_10" }, Ids(shown.Single()));
		}

		[Fact]
		public void CommandLineDownloadDefersOnlyCriticalUpdatesAndBalloonClickListsThem()
		{
			List<Control> shown = CloseWhenShown<PickList>();
			Startup.Main(new string[] { "/CM", "-search", "C", "-action", "DOWNLOAD", "-repository", repository });

			Assert.Equal(PickList.PickListMode.DEFER, ((PickList)shown.Single()).Mode);
			// Unlike the search A list, RVF_10 is not in this list.
			Assert.Equal(new string[] { "RVC_10", "RVD_10", "RVE_10", "RVR_10" }, Ids(shown.Single()));
			// Deferring downloads but does not install.
			Assert.False(File.Exists(temp + "rvc.installed"));
		}

		[Fact]
		public void CommandLineDownloadThatFailsShowsTheErrorBalloon()
		{
			List<string> shown = BalloonWhenShown();
			// QPKG02 of the support center fails its SHA-1 check, so the download throws.
			using (new SupportCenterTests())
				Startup.Main(new string[] { "/CM", "-search", "C", "-action", "DOWNLOAD", "-scheduler", "-repository", repository });

			Assert.Equal(new string[] { "An error occurred while searching for, downloading or installing updates." }, shown);
		}

		[Fact]
		public void TvtOpensTheMainWindowOnWelcomeWithItsInvokeStyle()
		{
			List<Control> shown = CloseWhenShown<Welcome>();
			Startup.Main(new string[] { "TVT" });

			Assert.IsType<Welcome>(shown.Single());
			// The start mode is stored as the invoke style under the run-time preferences.
			Assert.Equal("TVT", ServiceFixture.ReadValue(@"Software\Evritra\System Update\Preferences\UCSettings\RunTime", "InvokeStyle"));
		}

		[Fact]
		public void PackageModeListsExactlyTheNamedPackages()
		{
			EnvironmentManager.Instance.RepositorySwitch = true;
			// PACKAGE takes no "-repository" argument, so the engine is pointed at the copy
			// through these settings.
			EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { repository };
			List<Control> shown = CloseWhenShown<PickList>();
			Startup.Main(new string[] { "PACKAGE", "RVC_10", "RVF_10" });

			Assert.Equal(new string[] { "RVC_10", "RVF_10" }, Ids(shown.Single()));
		}

		[Fact]
		public void ContinueInstallWithGuiInstallsWhatTheRebootLeftAndKeepsTheResultsOpen()
		{
			EnvironmentManager.Instance.RepositorySwitch = true;
			EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { repository };
			SuSdk sdk = SuSdk.Instance;
			Update[] updates = sdk.GetApplicableUpdates(null, null);
			// Installing RVR first leaves RVC pending, which the assertion below confirms.
			sdk.InstallUpdates(new string[] { "RVR_10", "RVC_10" }.Select(id => updates.Single(u => u.Id == id)).ToArray(), null, null);
			sdk.ShutDownApplication();
			Assert.False(File.Exists(temp + "rvc.installed"));
			// EnvironmentManager is kept, so the repository settings above still hold for the next
			// run.
			foreach (Type type in new Type[] { typeof(DataBase), typeof(SuSdk) })
				type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

			List<Control> shown = CloseWhenShown<Results>();
			// The continued install must install RVC and then show Results.
			Startup.Main(new string[] { "CONTINUEINSTALL", "SHOWGUI" });

			Assert.IsType<Results>(shown.Single());
			Assert.True(File.Exists(temp + "rvc.installed"));
		}

		[Fact]
		public void SecondInteractiveStartShowsAlreadyRunning()
		{
			// This is started before Main, and the list it returns is read after Main returns.
			List<string> shown = GuiBaseTests.WhenShown(false, "OK");
			using (Process first = Process.Start("sleep", "60"))
			{
				File.WriteAllText(temp + "Rendavan.instance", first.Id.ToString());
				Startup.Main(new string[0]);
				first.Kill();
			}

			Assert.Contains("System Update is already running.", shown);
		}
	}
}
