using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Sdk;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// Rendavan.exe's start modes through Startup.Main, with a copy of tests/data/install as the
	/// repository and SUService running.
	/// </summary>
	[Collection("SUService")]
	public class StartupTests
	{
		private readonly string temp = Path.GetTempPath();
		private readonly string repository;

		public StartupTests(ServiceFixture fixture)
		{
			string install = TestInstall.Prepare();
			File.Delete(install + "UpdatesDataBase.dat");
			foreach (string file in Directory.GetFiles(temp, "*.installed"))
				File.Delete(file);
			File.Delete(temp + "RendavanReboot.log");
			foreach (Type type in new Type[] { typeof(EnvironmentManager), typeof(DataBase), typeof(SuSdk) })
				type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			repository = Path.Combine(temp, "repository " + Guid.NewGuid().ToString("N"));
			TestInstall.Copy(Path.Combine(Path.GetDirectoryName(TestInstall.Directory.TrimEnd('/')), "..", "..", "tests", "data", "install"), repository);
		}

		[Fact]
		public void CommandLineInstallWithoutIconInstallsSilentlyWithTheRebootPackage()
		{
			Startup.Main(new string[] { "/CM", "-search", "A", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon", "-includerebootpackages", "1" });

			Assert.True(File.Exists(temp + "rvc.installed"));
			Assert.True(File.Exists(temp + "rvr.installed"));
			Assert.False(File.Exists(temp + "RendavanReboot.log"));
			Assert.Equal("/CM -search A -action INSTALL -scheduler -repository " + repository + " -noicon -includerebootpackages 1",
				ServiceFixture.ReadValue(@"Software\Evritra\System Update", "LastLaunchedArgs"));
		}

		[Fact]
		public void CommandLineInstallLeavesOutRebootPackagesNotIncluded()
		{
			Startup.Main(new string[] { "/CM", "-search", "C", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon" });

			Assert.True(File.Exists(temp + "rvc.installed"));
			Assert.False(File.Exists(temp + "rvr.installed"));
			Assert.False(File.Exists(temp + "RendavanReboot.log"));
		}

		[Fact]
		public void RebootRequiredPackageRestartsTheMachineUnlessNoReboot()
		{
			string descriptor = Path.Combine(repository, "RVC", "rvc.xml");
			File.WriteAllText(descriptor, File.ReadAllText(descriptor).Replace("<Severity type=\"1\"/>", "<Severity type=\"1\"/><Reboot type=\"3\"/>"));
			File.WriteAllText(Path.Combine(repository, "database.xml"), "<Database><Package url=\"\\RVC\\rvc.xml\" size=\"" + new FileInfo(descriptor).Length + "\"/><Package url=\"\\RVE\\rve.xml\" size=\"663\"/></Database>");

			Startup.Main(new string[] { "/CM", "-search", "C", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon", "-includerebootpackages", "3", "-noreboot" });
			Assert.True(File.Exists(temp + "rvc.installed"));
			Assert.False(File.Exists(temp + "RendavanReboot.log"));

			File.Delete(temp + "rvc.installed");
			File.Delete(temp + "rve.installed");
			File.Delete(TestInstall.Directory + "UpdatesDataBase.dat");
			typeof(DataBase).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Startup.Main(new string[] { "/CM", "-search", "C", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon", "-includerebootpackages", "3" });
			Assert.True(File.Exists(temp + "rvc.installed"));
			Assert.True(File.Exists(temp + "RendavanReboot.log"));
		}

		[Fact]
		public void InvalidCommandLineDoesNothing()
		{
			Startup.Main(new string[] { "/CM", "-search", "X", "-action", "INSTALL", "-scheduler", "-repository", repository, "-noicon" });

			Assert.False(File.Exists(temp + "rvc.installed"));
		}

		[Fact]
		public void SecondInstanceWithCommandLineEndsSilently()
		{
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
	}
}
