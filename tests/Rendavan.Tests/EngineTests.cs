/*
 * Runs the engine's search, hide, defer, install, cancel and reboot paths through the SuSdk
 * singleton, each test over its own copy of a folder under tests/data. Start clears what an
 * earlier run left: the database file, the session folder, and the *.installed and log files in
 * the temp folder. It then copies the data folder under a new name and calls Restart, which
 * empties the static instance fields so settings, database and SDK load again as at a new program
 * start. Every test calls Start first, since Restart reuses the repository path Start stores, and
 * results are read back through GetUpdatesByStatus and the files the installers leave in the temp
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Rendavan.GenericPackageInstaller;
using Rendavan.Sdk;
using Rendavan.Sdk.Exceptions;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// The engine's jobs through SuSdk, as the command line calls it, over copies of the test
	/// repositories under tests/data, with SUService running.
	/// </summary>
	[Collection("SUService")]
	public class EngineTests
	{
		/// <summary>
		/// Registry key whose values Windows runs at the next logon; the forced-reboot test expects
		/// the engine's ContinueAfterReboot value here, and expects it gone after the continued
		/// install.
		/// </summary>
		private const string RUN_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
		private readonly string temp = Path.GetTempPath();
		/// <summary>
		/// Install folder given by TestInstall.Prepare in Start; it is joined to file names with +,
		/// so it carries its trailing separator.
		/// </summary>
		private string install;
		private string repository;

		/// <summary>
		/// Takes the SUService collection's shared fixture, which xUnit supplies; nothing is kept
		/// from it.
		/// </summary>
		public EngineTests(ServiceFixture fixture)
		{
		}

		/// <summary>
		/// A first start of the engine on a clean machine, with a copy of tests/data/NAME as its
		/// only local repository.
		/// </summary>
		private SuSdk Start(string name)
		{
			install = TestInstall.Prepare();
			// Without the database file the engine starts with no recorded statuses, so hidden,
			// deferred or installed updates of an earlier test don't show; File.Delete does
			// nothing when the file is missing.
			File.Delete(install + "UpdatesDataBase.dat");
			if (Directory.Exists(install + "session"))
				Directory.Delete(install + "session", true);
			// Marker files from earlier installs would otherwise be read by this test's assertions
			// as its own results.
			foreach (string file in Directory.GetFiles(temp, "*.installed").Concat(new string[] { temp + "newdev.log", temp + "RendavanReboot.log" }))
				File.Delete(file);
			// A fresh GUID in "N" form (32 hex digits, no hyphens) keeps each test's repository
			// apart; the path also holds a space.
			repository = Path.Combine(temp, "repository " + Guid.NewGuid().ToString("N"));
			// The trailing '/' is trimmed so GetDirectoryName goes one level up instead of
			// returning the folder itself: /src/a/b/c/ gives /src/a/b, and the two .. then reach
			// /src, where tests/data/NAME is taken.
			TestInstall.Copy(Path.Combine(Path.GetDirectoryName(TestInstall.Directory.TrimEnd('/')), "..", "..", "tests", "data", name), repository);
			return Restart();
		}

		/// <summary>The next run of the program: settings, database and engine loaded again.</summary>
		private SuSdk Restart()
		{
			// Each type keeps its singleton in a private static field named instance; nulling it
			// makes the next Instance read build a new object. All three are cleared before any
			// Instance is read again.
			foreach (Type type in new Type[] { typeof(EnvironmentManager), typeof(DataBase), typeof(SuSdk) })
				type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// The repository settings go into the new EnvironmentManager before SuSdk.Instance is
			// read, so the SDK is built after the copied folder is its only local repository.
			EnvironmentManager.Instance.RepositorySwitch = true;
			EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { repository };
			return SuSdk.Instance;
		}

		/// <summary>
		/// Gives null when no update carries the id, which tests use to assert that an update is
		/// not offered.
		/// </summary>
		private static Update Find(Update[] updates, string id)
		{
			return updates.FirstOrDefault(u => u.Id == id);
		}

		private static string[] Ids(Update[] updates)
		{
			return updates.Select(u => u.Id).ToArray();
		}

		/// <summary>
		/// Asks for each status's list in enum declaration order and returns the first that holds
		/// the id, so one call costs one GetUpdatesByStatus per enum value; an id in no list
		/// throws.
		/// </summary>
		private static UpdateStatus StatusOf(SuSdk sdk, string id)
		{
			foreach (UpdateStatus status in Enum.GetValues(typeof(UpdateStatus)))
				if (Find(sdk.GetUpdatesByStatus(status), id) != null)
					return status;
			throw new Exception(id + " is not in the database");
		}

		[Fact]
		public void SearchReturnsApplicableUpdatesCoreqsFirst()
		{
			SuSdk sdk = Start("repository");
			// The marker is written before the search, and RVI is not among the three ids expected
			// from it.
			File.WriteAllText(temp + "rvi.installed", "rvi\n");
			sdk.GetSystemProperties();
			Update[] updates = sdk.GetApplicableUpdates(null, null);

			// Compared sorted, since order is checked on its own in the next assertion: RVB_10
			// must come before RVA_10.
			Assert.Equal(new string[] { "RVA_10", "RVB_10", "RVP_10" }, Ids(updates).OrderBy(id => id).ToArray());
			Assert.True(Array.IndexOf(Ids(updates), "RVB_10") < Array.IndexOf(Ids(updates), "RVA_10"));
			Assert.Equal(RepositoryTypes.LOCAL, Find(updates, "RVA_10").RepositoryType);
			Assert.Equal(RepositoryTypes.PRELOAD, Find(updates, "RVP_10").RepositoryType);
			Assert.All(updates, u => Assert.Equal(UpdateStatus.PICK_LIST, u.Status));
			Assert.True(File.Exists(install + @"session/RVA_10/rva.xml"));
		}

		[Fact]
		public void HiddenAndDeferredUpdatesKeepTheirStatusAcrossRuns()
		{
			SuSdk sdk = Start("repository");
			Update[] updates = sdk.GetApplicableUpdates(null, null);
			// RVB is hidden, and RVP, passed in the second array, is only downloaded, so it
			// becomes DEFERRED.
			sdk.DeclineUpdate(Find(updates, "RVB_10"));
			sdk.InstallUpdates(null, new Update[] { Find(updates, "RVP_10") }, null);

			// Shutdown and Restart make the statuses come from the saved database rather than from
			// memory.
			sdk.ShutDownApplication();
			sdk = Restart();
			updates = sdk.GetApplicableUpdates(null, null);
			Assert.Equal(UpdateStatus.DECLINED, Find(updates, "RVB_10").Status);
			Assert.Equal(UpdateStatus.DEFERRED, Find(updates, "RVP_10").Status);
			Assert.Equal(new string[] { "RVB_10" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.DECLINED)));

			sdk.RestoreDeclinedUpdates(sdk.GetUpdatesByStatus(UpdateStatus.DECLINED));
			Directory.Delete(Path.Combine(repository, "RVP"), true);
			// A directory sitting at the .tmp path makes the database save throw, and the search
			// passes that exception on; it is removed in finally so later saves work even if the
			// assertion fails.
			Directory.CreateDirectory(install + "UpdatesDataBase.dat.tmp");
			try
			{
				Assert.Throws<UnauthorizedAccessException>(() => sdk.GetApplicableUpdates(null, null));
			}
			finally
			{
				Directory.Delete(install + "UpdatesDataBase.dat.tmp");
			}
			// With saving working again, RVB is back in the pick list, and RVP, whose folder was
			// deleted, is kept in the database as NOT_SUPPORTED instead of being offered.
			updates = sdk.GetApplicableUpdates(null, null);
			Assert.Equal(UpdateStatus.PICK_LIST, Find(updates, "RVB_10").Status);
			Assert.Null(Find(updates, "RVP_10"));
			Assert.Equal(UpdateStatus.NOT_SUPPORTED, StatusOf(sdk, "RVP_10"));

			sdk.DeleteExpiredAndNotSupportedUpdates();
			Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.NOT_SUPPORTED));
			Assert.False(Directory.Exists(install + "session/RVP_10"));
		}

		[Fact]
		public void DeferralExpiresAfterItsTimeSpan()
		{
			SuSdk sdk = Start("repository");
			Update[] updates = sdk.GetApplicableUpdates(null, null);
			sdk.InstallUpdates(null, new Update[] { Find(updates, "RVP_10") }, null);

			// A time span of 0 lets the reload turn the deferred RVP into EXPIRED.
			EnvironmentManager.Instance.Valid_TimeSpan = "0";
			sdk.ReloadUpdateData();
			Assert.Equal(UpdateStatus.EXPIRED, StatusOf(sdk, "RVP_10"));
			EnvironmentManager.Instance.Valid_TimeSpan = "30";
		}

		[Fact]
		public void ReadmeAndLicenseAreFetchedIntoTheSession()
		{
			SuSdk sdk = Start("repository");
			Update rvb = Find(sdk.GetApplicableUpdates(null, null), "RVB_10");

			Assert.Equal("Readme of RVB\n", File.ReadAllText(sdk.GetReadme(rvb)));
			Assert.Equal("Licence of RVB\n", File.ReadAllText(sdk.GetLicense(rvb)));
			Assert.Null(sdk.GetLicense(Find(sdk.GetApplicableUpdates(null, null), "RVA_10")));
		}

		[Fact]
		public void EmptyRepositoryGivesNoUpdatesAndMissingOrCorruptedOneFails()
		{
			SuSdk sdk = Start("repository");
			// An index cut off inside an element can't be parsed and the search throws; with the
			// folder present but no index file, the search finds nothing and doesn't throw, while
			// a missing folder throws again.
			File.WriteAllText(Path.Combine(repository, "database.xml"), "<Database><Package");
			Assert.Throws<LocalRepositoryDatabaseException>(() => sdk.GetApplicableUpdates(null, null));
			File.Delete(Path.Combine(repository, "database.xml"));
			Assert.Empty(sdk.GetApplicableUpdates(null, null));

			Directory.Delete(repository, true);
			Assert.Throws<LocalRepositoryDatabaseException>(() => sdk.GetApplicableUpdates(null, null));
		}

		[Fact]
		public void SecondEngineProcessIsRefused()
		{
			Start("repository");
			// The instance file in the temp folder holds the id of a live process, so a new SuSdk
			// refuses to start; once that process is dead the same file no longer blocks.
			using (Process other = Process.Start("sleep", "30"))
			{
				File.WriteAllText(temp + "SuSdk.instance", other.Id.ToString());
				typeof(SuSdk).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				Assert.Throws<AnotherInstanceRunningException>(() => SuSdk.Instance);
				other.Kill();
				other.WaitForExit();
			}
			Assert.NotNull(SuSdk.Instance);
		}

		[Fact]
		public void InstallRunsInstallersThroughServiceAndRecordsSuccess()
		{
			SuSdk sdk = Start("install");
			Update[] updates = sdk.GetApplicableUpdates(null, null);
			Update[] result = sdk.InstallUpdates(new Update[] { Find(updates, "RVC_10"), Find(updates, "RVD_10") }, null, null);

			Assert.Equal(new string[] { "RVC_10", "RVD_10" }, Ids(result));
			Assert.All(result, u => Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, u.Status));
			Assert.True(File.Exists(install + "session/RVC_10/rvc.sh"));
			Assert.Equal("rvc\n", File.ReadAllText(temp + "rvc.installed"));
			Assert.Contains(@"PCI\VEN_1AF4&DEV_1000", File.ReadAllText(temp + "newdev.log"));
			// InstallDate holds ticks; one within the last five minutes shows it was set by this
			// install.
			Assert.True(Find(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_SUCCESSFUL), "RVC_10").InstallDate > DateTime.Now.AddMinutes(-5).Ticks);
			updates = sdk.GetApplicableUpdates(null, null);
			Assert.Null(Find(updates, "RVC_10"));
			Assert.Null(Find(updates, "RVD_10"));
		}

		[Fact]
		public void WrongExitCodeFailsAndItsDependantIsNotInstalled()
		{
			SuSdk sdk = Start("install");
			Update[] updates = sdk.GetApplicableUpdates(null, null);
			// RVF is passed first, yet RVE runs: its marker exists although it failed, so the
			// failure comes from its exit code, and RVF, which depends on it, is never started and
			// is recorded as failed too.
			Update[] result = sdk.InstallUpdates(new Update[] { Find(updates, "RVF_10"), Find(updates, "RVE_10") }, null, null);

			Assert.Equal(UpdateStatus.INSTALL_FAILED, Find(result, "RVE_10").Status);
			Assert.Equal(UpdateStatus.INSTALL_FAILED, Find(result, "RVF_10").Status);
			Assert.True(File.Exists(temp + "rve.installed"));
			Assert.False(File.Exists(temp + "rvf.installed"));
		}

		[Fact]
		public void UpdatesThatAreEachOthersCoreqAreFoundAndInstalled()
		{
			SuSdk sdk = Start("coreqcycle");
			Update[] result = sdk.InstallUpdates(sdk.GetApplicableUpdates(null, null), null, null);

			Assert.Equal(new string[] { "RVY_10", "RVZ_10" }, Ids(result).OrderBy(id => id).ToArray());
			Assert.All(result, u => Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, u.Status));
		}

		[Fact]
		public void UpdateWithoutItsCommandFailsToInstall()
		{
			SuSdk sdk = Start("nocommand");
			Update rvm = Find(sdk.GetApplicableUpdates(null, null), "RVM_10");

			Assert.False(new CmdInstaller(rvm).InstallUpdate());
			Assert.Equal(UpdateStatus.INSTALL_FAILED, sdk.InstallUpdates(new Update[] { rvm }, null, null)[0].Status);
		}

		[Fact]
		public void InstallStoppedByAnErrorIsRecordedAsFailed()
		{
			SuSdk sdk = Start("repository");
			Update rvp = Find(sdk.GetApplicableUpdates(null, null), "RVP_10");
			Directory.Delete(Path.Combine(repository, "RVP"), true);

			Assert.Equal(UpdateStatus.INSTALL_FAILED, sdk.InstallUpdates(new Update[] { rvp }, null, null)[0].Status);
			Assert.Equal(UpdateStatus.INSTALL_FAILED, StatusOf(sdk, "RVP_10"));
		}

		[Fact]
		public void DownloadOnlyDefersAndDeferredInstallLater()
		{
			SuSdk sdk = Start("install");
			Update[] result = sdk.InstallUpdates(null, new Update[] { Find(sdk.GetApplicableUpdates(null, null), "RVC_10") }, null);

			Assert.Equal(UpdateStatus.DEFERRED, result[0].Status);
			Assert.True(File.Exists(install + "session/RVC_10/rvc.sh"));
			Assert.False(File.Exists(temp + "rvc.installed"));

			sdk = Restart();
			result = sdk.InstallDeferredUpdates(sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED));
			Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, result[0].Status);
			Assert.True(File.Exists(temp + "rvc.installed"));
		}

		[Fact]
		public void ForcedRebootLeavesTheRestForContinueInstall()
		{
			SuSdk sdk = Start("install");
			Update[] updates = sdk.GetApplicableUpdates(null, null);
			// RVR forces a reboot; RVC and RVD after it are left as INSTALL_AFTER_REBOOT, and the
			// engine registers itself under RUN_KEY with CONTINUEINSTALL.
			Update[] result = sdk.InstallUpdates(new Update[] { Find(updates, "RVR_10"), Find(updates, "RVC_10"), Find(updates, "RVD_10") }, null, null);

			Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, Find(result, "RVR_10").Status);
			Assert.Equal(UpdateStatus.INSTALL_AFTER_REBOOT, Find(result, "RVC_10").Status);
			Assert.Equal(UpdateStatus.INSTALL_AFTER_REBOOT, Find(result, "RVD_10").Status);
			Assert.Equal(install + "Rendavan.exe CONTINUEINSTALL", ServiceFixture.ReadValue(RUN_KEY, "ContinueAfterReboot"));

			// Restart clears the singletons so ContinueAfterReboot runs as a freshly started
			// program would; the second Restart then reads the statuses it saved.
			sdk.ShutDownApplication();
			Restart();
			new ContinueAfterReboot().StartAfterReboot(new string[] { "CONTINUEINSTALL" });
			sdk = Restart();
			Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, StatusOf(sdk, "RVC_10"));
			Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, StatusOf(sdk, "RVD_10"));
			Assert.Null(ServiceFixture.ReadValue(RUN_KEY, "ContinueAfterReboot"));
		}

		[Fact]
		public void ForcedRebootAfterHiddenUpdatesLeavesOnlyTheLaterOnes()
		{
			SuSdk sdk = Start("install");
			foreach (string name in new string[] { "RVE", "RVF" })
			{
				string descriptor = Path.Combine(repository, name, name.ToLower() + ".xml");
				File.WriteAllText(descriptor, File.ReadAllText(descriptor).Replace("PCDDescriptorVersion=\"230\"", "PCDDescriptorVersion=\"230\" hide=\"true\""));
			}
			string index = Path.Combine(repository, "database.xml");
			// The edit changes the descriptors' lengths, so every size attribute in the index is
			// set to 0.
			File.WriteAllText(index, Regex.Replace(File.ReadAllText(index), "size=\"\\d+\"", "size=\"0\""));
			Update[] updates = sdk.GetApplicableUpdates(null, null);
			Update[] result = sdk.InstallUpdates(new string[] { "RVE_10", "RVF_10", "RVR_10", "RVC_10" }.Select(id => Find(updates, id)).ToArray(), null, null);

			Assert.Equal(UpdateStatus.INSTALL_FAILED, Find(result, "RVF_10").Status);
			Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, Find(result, "RVR_10").Status);
			Assert.Equal(UpdateStatus.INSTALL_AFTER_REBOOT, Find(result, "RVC_10").Status);
		}

		[Fact]
		public void CancelOfRunningInstallFailsTheRest()
		{
			SuSdk sdk = Start("install");
			Update[] updates = sdk.GetApplicableUpdates(null, null);
			bool? cancelled = null;
			// The callback acts once, on the first event from the installer group, and keeps what
			// Cancel returned.
			Update[] result = sdk.InstallUpdates(new Update[] { Find(updates, "RVC_10"), Find(updates, "RVD_10") }, null,
				delegate(Rendavan.Sdk.Event.IEvent e) { if (cancelled == null && e.GroupProcessName == "InstallerGroup") cancelled = sdk.Cancel(); });

			// The installer running when Cancel came may finish; the updates after it fail.
			Assert.False(cancelled);
			Assert.Equal(UpdateStatus.INSTALL_FAILED, result[result.Length - 1].Status);
		}

		[Fact]
		public void CancelOfPausedInstallIsResumedAtTheNextStart()
		{
			SuSdk first = Start("install");
			Update[] updates = first.GetApplicableUpdates(null, null);
			// Every event pauses the install and, once Pause(true) succeeds, cancels it, so no
			// installer runs: RVC is left paused-cancelled and the download-only RVD
			// paused-cancelled-deferred.
			Update[] result = first.InstallUpdates(new Update[] { Find(updates, "RVC_10") }, new Update[] { Find(updates, "RVD_10") },
				delegate { if (first.Pause(true)) first.Cancel(); });
			SuSdk sdk = first;

			Assert.Equal(UpdateStatus.INSTALL_PAUSE_CANCEL, result[0].Status);
			Assert.Equal(UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED, StatusOf(sdk, "RVD_10"));
			Assert.False(File.Exists(temp + "rvc.installed"));

			sdk = Restart();
			// Both lists are read before DeletePauseUpdates, which clears the paused statuses from
			// the database; passed back the same way, RVC installs and RVD is deferred again.
			Update[] paused = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_PAUSE_CANCEL);
			Update[] pausedDeferred = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
			sdk.DeletePauseUpdates();
			Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_PAUSE_CANCEL));
			result = sdk.InstallUpdates(paused, pausedDeferred, null);
			Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, result[0].Status);
			Assert.Equal(UpdateStatus.DEFERRED, result[1].Status);
		}
	}
}
