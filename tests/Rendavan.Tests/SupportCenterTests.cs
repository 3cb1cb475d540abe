/*
 * Runs searches, installs and downloads against a local HTTPS server that serves
 * tests/data/supportcenter. Other tests also wrap Startup.Main in an instance of this class to
 * make the engine use that server. The constructor starts the server on a port it picks and points
 * the settings at it through Set. Set writes into the private settings table of every settings
 * object the engine holds and records each old value, so Dispose can stop the server and put the
 * old values back. Tests then change the server's behaviour (ReturnCode, RetryAfter, MovedTo) or a
 * setting before calling into SuSdk or GeneralDownloader.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Rendavan.Beans;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Rendavan.FileDownloader;
using Rendavan.Sdk;
using SupportCenter;
using Telrevex.FileDownloader;
using Telrevex.Helpcenter.Quest;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// Searches and installs through SuSdk against the support-center server stand-in serving
	/// tests/data/supportcenter on a free loopback port.
	/// </summary>
	[Collection("SUService")]
	public class SupportCenterTests : IDisposable
	{
		private SupportCenterServer server;
		private string install;
		private string url;
		/// <summary>
		/// Holds flat triples of settings table, name and old value, one triple per holder for each
		/// Set call.
		/// </summary>
		private ArrayList restore = new ArrayList();

		public SupportCenterTests()
		{
			install = TestInstall.Prepare();
			// Three levels up from the install folder, for example from
			// "/src/Rendavan/bin/Debug/", is the solution root "/src".
			string root = Path.GetFullPath(Path.Combine(install, "..", "..", ".."));
			// Port 0 lets the server pick a free port, which is read back through Port once Start
			// has run.
			server = new SupportCenterServer(Path.Combine(root, "tests", "data", "supportcenter"), 0,
				Path.Combine(root, "stubs", "SupportCenter", "localhost.pfx"));
			server.Start();
			url = "https://localhost:" + server.Port + "/";
			Set(EnviromentSettingName.ContactQuest, "YES");
			Set(EnviromentSettingName.AryStrLocalRepositories, new string[0]);
			Set(EnviromentSettingName.SelectionServer, url + "quest");
			Set(EnviromentSettingName.HTTPSPackageServerName, url);
			Set(EnviromentSettingName.Domains, new string[] { "localhost" });
			Set(EnviromentSettingName.HTTPSPackageDomains, new string[] { "localhost" });
			Set(EnviromentSettingName.MTM, "1234ABC");
			Set(EnviromentSettingName.QuestTemporarilyUnavailable, "NO");
			Set(EnviromentSettingName.HTTPSPackageRetryLimit, "0");
		}

		public void Dispose()
		{
			server.Stop();
			// The triples are walked from last to first, so a name set twice ends with its
			// earliest value. For example, with triples for values a and then b, b is written back
			// first and a last.
			for (int i = restore.Count - 3; i >= 0; i -= 3)
				((Hashtable)restore[i])[restore[i + 1]] = restore[i + 2];
		}

		/// <summary>
		/// Sets a setting in every settings object the engine holds, until the test ends.
		/// </summary>
		private void Set(EnviromentSettingName name, object value)
		{
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
			// Several engine classes keep their own settings object in a field, so changing only
			// EnvironmentManager.Instance would leave the others on the shipped values.
			object[] holders = new object[] {
				EnvironmentManager.Instance,
				typeof(HelpCenterQuestProcess).GetField("environment", flags).GetValue(null),
				typeof(AbstractDownloaderProcess).GetField("em", flags).GetValue(null),
				typeof(NetWorkDownloadBase).GetField("em", flags).GetValue(null),
				typeof(SuSdk).GetField("env", flags).GetValue(SuSdk.Instance) };
			foreach (object env in holders)
			{
				Hashtable settings = (Hashtable)typeof(EnvironmentManager).GetField("settings", flags).GetValue(env);
				restore.Add(settings);
				restore.Add(name);
				// Hashtable returns null for a missing key, so a setting that was absent is
				// restored as a null entry.
				restore.Add(settings[name]);
				settings[name] = value;
			}
		}

		/// <summary>
		/// Returns the first update whose package has the given id, or null, which the tests use to
		/// assert absence.
		/// </summary>
		private static Update Find(Update[] updates, string id)
		{
			foreach (Update u in updates)
				if (u.Package.Id == id)
					return u;
			return null;
		}

		[Fact]
		public void SearchReturnsTheSupportCenterUpdatesThatFitThisMachine()
		{
			Update[] updates = SuSdk.Instance.GetApplicableUpdates(null, null);

			Assert.Equal(RepositoryTypes.SUPPORTCENTER, Find(updates, "QPKG01").RepositoryType);
			Assert.NotNull(Find(updates, "QPKG02"));
			// QPKG03 is served but does not fit this machine, so it must not be offered.
			Assert.Null(Find(updates, "QPKG03"));

			// Without a package server name, the search must fail.
			Set(EnviromentSettingName.HTTPSPackageServerName, null);
			Assert.ThrowsAny<Exception>(() => SuSdk.Instance.GetApplicableUpdates(null, null));
		}

		[Fact]
		public void InstallDownloadsOverHttpsChecksTheSha1AndInstalls()
		{
			string log = Path.Combine(Path.GetTempPath(), "supportcenter-install.log");
			File.Delete(log);
			Update u = Find(SuSdk.Instance.GetApplicableUpdates(null, null), "QPKG01");

			Update[] result = SuSdk.Instance.InstallUpdates(new Update[] { u }, null, null);

			Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, result[0].Status);
			Assert.Contains("qpkg01.sh installed", File.ReadAllText(log));
		}

		[Fact]
		public void FileWithAnotherSha1IsNotInstalled()
		{
			string log = Path.Combine(Path.GetTempPath(), "supportcenter-install.log");
			File.Delete(log);
			Update u = Find(SuSdk.Instance.GetApplicableUpdates(null, null), "QPKG02");

			// The mismatch must stop the install before the package's script runs or its file
			// stays in LocalPath.
			Assert.Throws<DownloadException>(() => SuSdk.Instance.InstallUpdates(new Update[] { u }, null, null));
			Assert.False(File.Exists(log));
			Assert.False(File.Exists(u.LocalPath + "qpkg02.sh"));
		}

		[Fact]
		public void CertificateOfAnUntrustedDomainIsRefused()
		{
			// With localhost no longer among the trusted domains, the server's certificate is
			// refused.
			Set(EnviromentSettingName.Domains, new string[] { "example.com" });

			Assert.Throws<CertificateValidationException>(() => SuSdk.Instance.GetApplicableUpdates(null, null));
		}

		[Fact]
		public void ReturnCodeOfTheServerIsReported()
		{
			server.ReturnCode = 12;

			ReturnCodeException e = Assert.Throws<ReturnCodeException>(() => SuSdk.Instance.GetApplicableUpdates(null, null));
			Assert.Equal(12, e.Code);
		}

		[Fact]
		public void MachineTypeTooLongIsSentAgainCutToSevenCharacters()
		{
			// A machine type of nine characters is cut to "1234ABC", the value the constructor
			// sets.
			Set(EnviromentSettingName.MTM, "1234ABCDE");
			Set(EnviromentSettingName.Vendor, "EVRITRA");

			Assert.NotNull(Find(SuSdk.Instance.GetApplicableUpdates(null, null), "QPKG01"));
		}

		[Fact]
		public void TemporarilyUnavailableIsStoredAndHonouredByTheNextSearch()
		{
			server.RetryAfter = 3600;
			ServiceUnavailableException e = Assert.Throws<ServiceUnavailableException>(() => SuSdk.Instance.GetApplicableUpdates(null, null));
			Assert.Equal(3600, e.Time);
			Assert.Equal("YES", EnvironmentManager.Instance.QuestTemporarilyUnavailable);

			// The second search throws even though the server no longer asks for a wait. Its time,
			// between 3500 and 3600 seconds, comes from the stored state.
			server.RetryAfter = 0;
			e = Assert.Throws<ServiceUnavailableException>(() => SuSdk.Instance.GetApplicableUpdates(null, null));
			Assert.InRange(e.Time, 3500, 3600);
		}

		[Fact]
		public void MovedPermanentlyStoresTheNewAddressInTheSettingsAndTheDefaults()
		{
			string defaults = install + "default" + Path.DirectorySeparatorChar + "default.reg";
			// The shipped defaults file is kept in memory and written back in finally, so later
			// tests import it unchanged.
			byte[] shipped = File.ReadAllBytes(defaults);
			server.MovedTo = url + "quest2";
			try
			{
				Assert.NotNull(Find(SuSdk.Instance.GetApplicableUpdates(null, null), "QPKG01"));

				Assert.Equal(url + "quest2", EnvironmentManager.Instance.SelectionServer);
				Assert.Contains("\"SelectionServer\"=\"" + url + "quest2\"", File.ReadAllText(defaults));
			}
			finally
			{
				File.WriteAllBytes(defaults, shipped);
			}
		}

		[Fact]
		public void GeneralDownloaderFetchesAFileOverHttps()
		{
			string local = Path.Combine(Path.GetTempPath(), "billboard", "qpkg01.sh");
			File.Delete(local);
			bool success;

			GeneralDownloader.Download(url + "packages/qpkg01/qpkg01.sh", local, out success);

			Assert.True(success);
			Assert.True(File.Exists(local));

			// Downloading to a path that is an existing folder reports failure through success.
			string folder = Path.Combine(Path.GetTempPath(), "billboard", "folder");
			Directory.CreateDirectory(folder);
			GeneralDownloader.Download(url + "packages/qpkg01/qpkg01.sh", folder, out success);
			Assert.False(success);
		}

		[Fact]
		public void GeneralDownloaderReportsAnUntrustedServerAsAConnectionFailure()
		{
			// Only the package domains are narrowed here, and the refusal surfaces as
			// ConnectException.
			Set(EnviromentSettingName.HTTPSPackageDomains, new string[] { "example.com" });
			bool success;

			Assert.Throws<ConnectException>(() => GeneralDownloader.Download(url + "packages/qpkg01/qpkg01.sh", Path.GetTempPath() + "x.sh", out success));
		}

		[Fact]
		public void ContactQuestNoGivesTheDisabledError()
		{
			Set(EnviromentSettingName.ContactQuest, "NO");

			Assert.Throws<HelpCenterServiceDisableException>(() => SuSdk.Instance.GetApplicableUpdates(null, null));
		}
	}
}
