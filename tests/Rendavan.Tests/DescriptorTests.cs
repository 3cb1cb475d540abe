using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Gur;
using Telrevex.FileDownloader;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace Rendavan.Tests
{
	public class DescriptorTests
	{
		/// <summary>The folder of a test descriptor, written with backslashes as the engine does.</summary>
		static string Folder(string name)
		{
			return Path.GetFullPath(TestInstall.Directory + "../../../tests/data/descriptors/" + name) + "\\";
		}

		static Update Load(string folder, string file)
		{
			Update u = new Update(Folder(folder) + file);
			u.ServerURL = u.LocalPath;
			return u;
		}

		static string Names(IList files)
		{
			string names = "";
			foreach (FileToDownloadBean f in files)
				names += f.LocalPath.Substring(f.LocalPath.LastIndexOf('\\') + 1) + " ";
			return names.Trim();
		}

		[Fact]
		public void DescriptorsLoadIntoUpdates()
		{
			TestInstall.Prepare();
			Update cmd = Load("cmdtool", "cmdtool.xml");
			Assert.Equal("CMDTOOL01", cmd.Id);
			Assert.Equal("CmdTool command-line tool", cmd.Title);
			Assert.Equal("1.2.0", cmd.Package.Version);
			Assert.Equal("CRITICAL", cmd.Package.Severity.Type.ToString().ToUpper());
			Assert.Null(cmd.Package.Reboot);
			Assert.Equal("setup.sh", Names(cmd.GetInstallerFiles()));
			Assert.Equal("license_en.txt", Names(cmd.GetLicenseFiles()));
			Assert.Equal("readme_en.txt", Names(cmd.GetReadmeFiles()));
			Assert.True(cmd.LicenseAvailable);
			Assert.Equal("sh setup.sh /s", cmd.GetInstallCommands.InstallCommand);
			Assert.Equal(InstallType.COMMAND, cmd.GetInstallCommands.Type);
			Assert.True(PackageProcessor.ValidateDescriptor(cmd.LocalPath + cmd.FileName, EnvironmentManager.InstallDirectory + "PCDSchema2_30.xsd"));

			// An INF package gets its INF file and manufacturer; "reboot required" is what the command
			// line and the results screen look for.
			Update inf = Load("acmedrv", "acmedrv.xml");
			Assert.Equal(InstallType.INF, inf.GetInstallCommands.Type);
			Assert.EndsWith("acmedrv.inf", inf.GetInstallCommands.InfFile);
			Assert.Equal("Acme", inf.GetInstallCommands.Manufacturer);
			Assert.Equal(RebootType.Immediately, inf.Package.Reboot.Type);
			Assert.Equal("RebootRequired", inf.Package.Reboot.Type.ToString());
			Assert.True(PackageProcessor.ValidateDescriptor(inf.LocalPath + inf.FileName, EnvironmentManager.InstallDirectory + "PCDSchema2_29.xsd"));

			// With no install line in the NLS or default language there are no install commands.
			Assert.Null(Load("nocommand", "nocmd.xml").GetInstallCommands);
			Assert.Null(Load("nocommand", "noinf.xml").GetInstallCommands);

			// A bare file name is read from the working directory and is the whole file name.
			string directory = Directory.GetCurrentDirectory();
			try
			{
				Directory.SetCurrentDirectory(Folder("cmdtool"));
				Assert.Equal("cmdtool.xml", new Update("cmdtool.xml").FileName);
			}
			finally
			{
				Directory.SetCurrentDirectory(directory);
			}

			// A forced reboot is the same value under the installer's, the ordering's and the command line's names.
			Update forced = Load("biosflash", "biosflash.xml");
			Assert.Equal(RebootType.FORCED_REBOOT, forced.Package.Reboot.Type);
			Assert.Equal(RebootType.FORCE_IPL, forced.Package.Reboot.Type);
			Assert.Equal("RebootForced", forced.Package.Reboot.Type.ToString());
			Assert.Equal("flash_en.gif", Names(forced.GetExternalFiles()));
			Assert.True(PackageProcessor.ValidateDescriptor(forced.LocalPath + forced.FileName, EnvironmentManager.InstallDirectory + "PCDSchema2_30X.xsd"));

			Update coreq = Load("coreqa", "coreqa.xml");
			Assert.Equal(new string[] { "PackageB" }, new CoreqLoader(coreq.LocalPath + coreq.FileName).CoreqNames);
			Assert.True(PackageProcessor.ValidateDescriptor(coreq.LocalPath + coreq.FileName, EnvironmentManager.InstallDirectory + "PCDSchema2_30.xsd"));

			// The database stores updates with the binary formatter.
			MemoryStream stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, cmd);
			stream.Position = 0;
			Assert.Equal("CmdTool command-line tool", ((Update)new BinaryFormatter().Deserialize(stream)).Title);
		}

		[Fact]
		public void MalformedDescriptorsAndUnknownVersionsAreRejected()
		{
			string install = TestInstall.Prepare();
			Assert.False(PackageProcessor.ValidateDescriptor(Folder("bad") + "malformed.xml", install + "PCDSchema2_30.xsd"));
			// A descriptor checked against another version's schema fails.
			Assert.False(PackageProcessor.ValidateDescriptor(Folder("biosflash") + "biosflash.xml", install + "PCDSchema2_30.xsd"));
			// A descriptor version no schema names is rejected by all three.
			foreach (string schema in new string[] { "PCDSchema2_29.xsd", "PCDSchema2_30.xsd", "PCDSchema2_30X.xsd" })
				Assert.False(PackageProcessor.ValidateDescriptor(Folder("bad") + "badversion.xml", install + schema));
			Assert.Throws<FileNotFoundException>(() => Load("cmdtool", "none.xml"));
		}

		[Fact]
		public void VersionPatternsCompareAsTheCallersExpect()
		{
			// CleanUpProcess keeps the other update when it is "v^", the same version or later.
			Assert.True(LevelVersionParser.parseVersion("1.2.0^", "1.10"));
			Assert.False(LevelVersionParser.parseVersion("1.10^", "1.2.0"));
			// PackageDescriminatorProcess: "^v" is v or earlier; "v" is v itself, missing parts are 0.
			Assert.True(LevelVersionParser.parseVersion("^2.0", "1.9.9"));
			Assert.False(LevelVersionParser.parseVersion("^2.0", "2.0.1"));
			Assert.True(LevelVersionParser.parseVersion("2.0", "2.0.0"));
			Assert.False(LevelVersionParser.parseVersion("2.0", "2.1"));
			// LevelVersionParser.Main: a range with spaces and letters.
			Assert.True(LevelVersionParser.parseVersion("2.01.2 ^ 2.643", "2.1.5b0"));
			Assert.False(LevelVersionParser.parseVersion("2.01.2 ^ 2.643", "2.1.1"));
			Assert.True(LevelVersionParser.parseLevel("3.4*", "3.4.0.0"));
			Assert.False(LevelVersionParser.parseLevel("3.4*", "3.5.0.0"));
			// A level ending in ".*" also takes the value that stops before the dot.
			Assert.True(LevelVersionParser.parseLevel("1.2.*", "1.2"));
			Assert.False(LevelVersionParser.parseLevel("1.2.*", "1.3"));
			Assert.True(LevelVersionParser.parseLevel(".*", "7"));
		}
	}
}
