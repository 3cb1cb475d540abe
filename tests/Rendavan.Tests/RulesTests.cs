using System.IO;
using Rendavan.Egather;
using Rendavan.Egather.Exceptions;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// The system inventory gathered by ia.exe through the launcher and SUService, and the
	/// applicability rules evaluated over it.
	/// </summary>
	[Collection("SUService")]
	public class RulesTests
	{
		private readonly string install = TestInstall.Prepare();

		[Fact]
		public void InventoryComesFromThisMachine()
		{
			EgatherManager.InvalidateEgather();
			EgatherParser inventory = EgatherManager.Egather;

			Assert.Equal("Linux", inventory.OS);
			Assert.Equal("EN", inventory.OSLanguage);
			string vendor = "/sys/class/dmi/id/sys_vendor";
			Assert.Equal(File.Exists(vendor) ? File.ReadAllText(vendor).Trim() : "", inventory.SystemVendor);
			Assert.Contains("mono-runtime", inventory.AddRemoveProgramsProductCodes);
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
	}
}
