using System;
using System.IO;
using Rendavan.Beans;
using Rendavan.GenericPackageInstaller;
using Xunit;

namespace Rendavan.Tests
{
	[Collection("SUService")]
	public class GenericPackageInstallerTests
	{
		public GenericPackageInstallerTests(ServiceFixture fixture)
		{
		}

		private static string Data(string name)
		{
			DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(d.FullName, "tests/data")))
				d = d.Parent;
			return Path.Combine(d.FullName, "tests/data/" + name);
		}

		[Fact]
		public void InfParserTakesHardwareIdsOfTheManufacturersDevices()
		{
			string inf = Data("inf/acme.inf");

			Assert.Equal(@"PCI\VEN_8086&DEV_100E,USB\VID_0B95&PID_7720", new INFParser(inf, "Acme Corp", new string[] { "acme net; rev 2" }).HardwareID);
			Assert.Equal(@"PCI\VEN_8086&DEV_4229", new INFParser(inf, "%Acme%", new string[] { "WifiDesc" }).HardwareID);
			Assert.Equal(@"PCI\VEN_10EC&DEV_8139", new INFParser(inf, "Other", null).HardwareID);
			Assert.Equal("", new INFParser(inf, "Nobody", null).HardwareID);
		}

		/// <summary>
		/// Installs a package of tests/data/install from a copy in a session folder, with the
		/// installer the factory picks, in its folder as PackageInstallerProcess does.
		/// </summary>
		private static bool Install(string session, string name)
		{
			string folder = session + name + "/";
			Directory.CreateDirectory(folder);
			foreach (string file in Directory.GetFiles(Data("install/" + name)))
				File.Copy(file, folder + Path.GetFileName(file));
			Update update = new Update(folder.TrimEnd('/') + "\\" + name.ToLower() + ".xml");
			string current = System.Environment.CurrentDirectory;
			System.Environment.CurrentDirectory = update.LocalPath;
			try
			{
				return GenericPackageInstallerFactory.GetInstaller(update).InstallUpdate();
			}
			finally
			{
				System.Environment.CurrentDirectory = current;
			}
		}

		[Fact]
		public void InstallersRunThroughServiceAndCheckTheirResult()
		{
			TestInstall.Prepare();
			string temp = Path.GetTempPath();
			string session = temp + "session " + Guid.NewGuid().ToString("N") + "/";
			File.Delete(temp + "rvc.installed");
			File.Delete(temp + "newdev.log");

			Assert.True(Install(session, "RVC"));
			Assert.True(File.Exists(temp + "rvc.installed"));
			Assert.False(Install(session, "RVE"));
			Assert.True(Install(session, "RVD"));
			Assert.Contains("0\tPCI\\VEN_1AF4&DEV_1000\t" + session + "RVD", File.ReadAllText(temp + "newdev.log"));
			Directory.Delete(session, true);
		}
	}
}
