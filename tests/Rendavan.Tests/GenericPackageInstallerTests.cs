using System;
using System.IO;
using Rendavan.GenericPackageInstaller;
using Xunit;

namespace Rendavan.Tests
{
	public class GenericPackageInstallerTests
	{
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
	}
}
