using System;
using System.IO;
using Rendavan.Gur;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace Rendavan.Tests
{
	public class DescriptorTests
	{
		static string Root()
		{
			DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(d.FullName, "tests/data")))
				d = d.Parent;
			return d.FullName + "/";
		}

		static string Descriptor(string name)
		{
			return Root() + "tests/data/descriptors/" + name;
		}

		static PackageElement Load(string name)
		{
			PackageProcessor p = new PackageProcessor();
			p.File = Descriptor(name);
			p.LoadFromFile();
			return p.Package;
		}

		[Fact]
		public void EachDescriptorValidatesAgainstItsSchemaAndAMalformedOneIsRejected()
		{
			string install = Root() + "003_Rendavan/install/";
			Assert.True(PackageProcessor.ValidateDescriptor(Descriptor("cmdtool/cmdtool.xml"), install + "PCDSchema2_30.xsd"));
			Assert.True(PackageProcessor.ValidateDescriptor(Descriptor("acmedrv/acmedrv.xml"), install + "PCDSchema2_29.xsd"));
			Assert.True(PackageProcessor.ValidateDescriptor(Descriptor("biosflash/biosflash.xml"), install + "PCDSchema2_30X.xsd"));
			Assert.True(PackageProcessor.ValidateDescriptor(Descriptor("coreqa/coreqa.xml"), install + "PCDSchema2_30.xsd"));
			Assert.True(PackageProcessor.ValidateDescriptor(Descriptor("coreqb/coreqb.xml"), install + "PCDSchema2_30.xsd"));
			Assert.False(PackageProcessor.ValidateDescriptor(Descriptor("bad/malformed.xml"), install + "PCDSchema2_30.xsd"));
			// A descriptor checked against another version's schema, or against no schema file, fails.
			Assert.False(PackageProcessor.ValidateDescriptor(Descriptor("biosflash/biosflash.xml"), install + "PCDSchema2_30.xsd"));
			Assert.False(PackageProcessor.ValidateDescriptor(Descriptor("cmdtool/cmdtool.xml"), install));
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
		}

		[Fact]
		public void LoadingAMissingDescriptorThrows()
		{
			Assert.Throws<FileNotFoundException>(() => Load("cmdtool/none.xml"));
		}
	}
}
