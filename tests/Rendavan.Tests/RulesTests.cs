using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Egather;
using Rendavan.Egather.Exceptions;
using Rendavan.Gur;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// The system inventory gathered by ia.exe through the launcher and SUService, and the
	/// applicability rules evaluated over it and over this machine's files and registry.
	/// </summary>
	[Collection("SUService")]
	public class RulesTests
	{
		private const string KEY = @"SOFTWARE\RendavanRules";
		private readonly string install = TestInstall.Prepare();

		private static string Data(string name)
		{
			DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(d.FullName, "tests/data")))
				d = d.Parent;
			return d.FullName + "/tests/data/rules/" + name;
		}

		/// <summary>
		/// The update of a descriptor, its path written the way the program writes it.
		/// </summary>
		private static Update Load(string folder, string file)
		{
			return new Update(Data(folder) + "\\" + file);
		}

		private static GUR2 Rules(Update update)
		{
			GUR2 gur = new GUR2();
			gur.SetXmlDescriptor(update);
			gur.EGatherParser = new EgatherParser(Data("sysreco.XML"));
			return gur;
		}

		[Fact]
		public void InventoryComesFromThisMachine()
		{
			string locale = System.Environment.GetEnvironmentVariable("LC_ALL");
			System.Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
			EgatherManager.InvalidateEgather();
			try
			{
				EgatherParser inventory = EgatherManager.Egather;

				Assert.Equal("Linux", inventory.OS);
				Assert.Equal("DE", inventory.OSLanguage);
				string vendor = "/sys/class/dmi/id/sys_vendor";
				Assert.Equal(File.Exists(vendor) ? File.ReadAllText(vendor).Trim() : "", inventory.SystemVendor);
				// The first installed package of the package database, where there is one.
				string status = "/var/lib/dpkg/status";
				Match package = Regex.Match(File.Exists(status) ? File.ReadAllText(status) : "", @"^Package: (.+)(\n.+)*?\nStatus: .* installed$", RegexOptions.Multiline);
				if (package.Success)
					Assert.Contains(package.Groups[1].Value, inventory.AddRemoveProgramsProductCodes);
			}
			finally
			{
				System.Environment.SetEnvironmentVariable("LC_ALL", locale);
				EgatherManager.InvalidateEgather();
			}
		}

		[Fact]
		public void UnwritableInventoryIsAnEgatherError()
		{
			string report = install + "egather/sysreco.XML";
			File.Delete(report);
			Directory.CreateDirectory(report);
			try
			{
				EgatherManager.InvalidateEgather();
				Assert.Throws<EgatherIOException>(() => EgatherManager.Egather);
			}
			finally
			{
				Directory.Delete(report);
			}
		}

		[Fact]
		public void RuleTreeFollowsTheMachineState()
		{
			GUR2 gur = Rules(Load("machine", "machine.xml"));
			string marker = Path.GetTempPath() + "rulemachine.installed";
			File.Delete(marker);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY))
			{
				key.SetValue("Level", 2);
				key.SetValue("Edition", "Trial");

				// OS, vendor, BIOS level, the inventory tool's file version and the registry value.
				Assert.True(gur.EvaluateDependencies(true));
				Assert.Null(gur.CoreqUpdates);
				Assert.True(gur.EvaluateSeverityOverride());
				Assert.False(gur.EvaluateDetectInstall());

				File.WriteAllText(marker, "");
				Assert.False(gur.EvaluateDetectInstall());
				key.SetValue("Edition", "Full");
				Assert.True(gur.EvaluateDetectInstall());
				File.Delete(marker);
				Assert.False(gur.EvaluateDetectInstall());

				key.SetValue("Level", 3);
				Assert.False(gur.EvaluateDependencies(true));
			}
		}

		[Fact]
		public void InventoryRulesMatchTheGatheredFacts()
		{
			// Language, CPU, model, BIOS date, EC, programs, drivers, disk and device IDs hold;
			// none of the near misses under Not does.
			Assert.True(Rules(Load("inventory", "inventory.xml")).EvaluateDependencies(true));
		}

		[Fact]
		public void ExternalDetectionRunsThroughTheService()
		{
			GUR2 gur = Rules(Load("extdet", "extdet.xml"));
			string marker = Path.GetTempPath() + "ruleextdet.found";
			File.Delete(marker);

			Assert.False(gur.EvaluateDetectInstall());
			File.WriteAllText(marker, "");
			try
			{
				Assert.True(gur.EvaluateDetectInstall());
				// Without rc the detection program is to exit with 0.
				Assert.True(Rules(Load("extdet", "norc.xml")).EvaluateDetectInstall());
			}
			finally
			{
				File.Delete(marker);
			}
			// A detection program that cannot run does not detect: Not(missing.sh) holds.
			Assert.True(gur.EvaluateDependencies(true));
		}

		[Fact]
		public void FileRulesReadTheDateInTheirTimeZone()
		{
			GUR2 gur = Rules(Load("files", "files.xml"));
			string stamp = Path.GetTempPath() + "rulefiles.stamp";
			File.WriteAllText(stamp, "");
			File.SetLastWriteTimeUtc(stamp, new DateTime(2020, 5, 10, 23, 30, 0, DateTimeKind.Utc));
			try
			{
				// 23:30 UTC on the 10th is the 11th two hours east of UTC.
				Assert.True(gur.EvaluateDetectInstall());
				// A Date without TimeZone is UTC; a file without a version resource has no version.
				Assert.True(gur.EvaluateDependencies(true));
			}
			finally
			{
				File.Delete(stamp);
			}
		}

		[Fact]
		public void PathTokensExpandToTheirFolders()
		{
			string windir = System.Environment.GetEnvironmentVariable("windir");
			string folder = Path.GetTempPath() + "rulewindows";
			System.Environment.SetEnvironmentVariable("windir", folder);
			System.Environment.SetEnvironmentVariable("RULESHARE", "\\\\server\\share");
			try
			{
				// A folder that does not exist yet keeps its name.
				Assert.Equal(folder + "\\setup.exe", PathExpander.getExpandedPath("%WINDOWS%\\setup.exe"));
				// A percent sign without a partner is text.
				Assert.Equal("setup.exe -use 50%", PathExpander.getExpandedPath("setup.exe -use 50%"));
				Assert.Equal(folder + "\\setup.exe -use 50%", PathExpander.getExpandedPath("%WINDOWS%setup.exe -use 50%"));
				// A share keeps its leading double backslash, also inside a command.
				Assert.Equal("\\\\server\\share\\setup.exe", PathExpander.getExpandedPath("%RULESHARE%\\setup.exe"));
				Assert.Equal("setup.exe -f\\\\server\\share\\", PathExpander.getExpandedPath("setup.exe -f%RULESHARE%"));
			}
			finally
			{
				System.Environment.SetEnvironmentVariable("windir", windir);
				System.Environment.SetEnvironmentVariable("RULESHARE", null);
			}
		}

		[Fact]
		public void RuleTreeReportFollowsTheDescriptor()
		{
			string descriptor = Path.GetTempPath() + "ruletree.xml";
			string gone = Path.GetTempPath() + "ruletreegone.xml";
			File.Copy(Data("tree/tree.xml"), descriptor, true);
			File.Delete(Path.GetTempPath() + "ruletreegone.gur");
			TextReader input = Console.In;
			Console.SetIn(new StringReader(""));
			try
			{
				GurDebugger.Main(new string[] { descriptor, gone });
			}
			finally
			{
				Console.SetIn(input);
			}

			// The twelve parts of the package in the descriptor's order; no report for a missing file.
			string[] parts = Array.FindAll(File.ReadAllLines(Path.GetTempPath() + "ruletree.gur"), l => l.StartsWith("   -"));
			Assert.Equal("Title Summary Url Severity Reboot DiskSpaceNeeded DetectVersion Files Install DetectInstall Dependencies SeverityOverride",
				String.Join(" ", Array.ConvertAll(parts, l => l.Substring(4, l.IndexOf('(') - 4))));
			Assert.False(File.Exists(Path.GetTempPath() + "ruletreegone.gur"));
		}

		[Fact]
		public void MissingDescriptorIsAGurError()
		{
			Update update = Load("machine", "machine.xml");
			update.FileName = "gone.xml";
			Assert.Throws<GurException>(() => new GUR2().SetXmlDescriptor(update));
		}

		[Fact]
		public void InstalledVersionIsReadFromAFileAndFromTheRegistry()
		{
			string descriptor = Path.GetTempPath() + "fileversion.xml";
			File.WriteAllText(descriptor, File.ReadAllText(Data("version/file.xml")).Replace("INSTALLDIR/", install));
			Assert.Equal("1.0.0.0", new Update(Path.GetTempPath() + "\\fileversion.xml").InstalledVersion);

			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY))
			{
				key.SetValue("Version", "3.1.4");
				key.Flush();
			}
			Assert.Equal("3.1.4", Load("version", "registry.xml").InstalledVersion);
		}

		[Fact]
		public void CoreqProcessorKeepsApplicableUpdatesWithTheirCoreqsFirst()
		{
			Update app = Load("coreq", "app.xml");
			Update lib = Load("coreq", "lib.xml");
			Update done = Load("coreq", "done.xml");
			Update other = Load("coreq", "other.xml");
			File.Delete(Path.GetTempPath() + "ruleapp.installed");
			File.Delete(Path.GetTempPath() + "rulelib.installed");
			EgatherManager.InvalidateEgather();

			// The inventory comes from ia.exe on this machine; done is installed, other is for Windows.
			Update[] result = new CoreqProcessor().ProcessUpdates(new Update[] { app, done, lib, other });

			Assert.Equal(new Update[] { lib, app }, result);
			Assert.Equal(new Update[] { lib }, app.Detector.CoreqUpdates);
			Assert.Equal(SeverityType.Critical, lib.Package.Severity.Type);

			// Two updates that are each other's coreq are both kept.
			Update ping = Load("coreqcycle", "ping.xml");
			Update pong = Load("coreqcycle", "pong.xml");
			Assert.Equal(new Update[] { pong, ping }, new CoreqProcessor().ProcessUpdates(new Update[] { ping, pong }));

			// A cancelled order of install gives null.
			OrderOfInstallProcessor order = new OrderOfInstallProcessor();
			order.Cancel();
			Assert.Null(order.ProcessUpdates(new Update[] { app, lib }));
		}
	}
}
