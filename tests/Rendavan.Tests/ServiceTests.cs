using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Rendavan.Engine;
using Rendavan.Service.Common.InterProcessComm;
using Xunit;

namespace Rendavan.Tests
{
	[Collection("SUService")]
	public class ServiceTests
	{
		private readonly ServiceFixture fixture;

		public ServiceTests(ServiceFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Runs the launcher the way Settings.ImportRegFile does, with the .reg file in tripled quotes.
		/// </summary>
		private int Launch(string directory, string regFile)
		{
			ProcessStartInfo info = new ProcessStartInfo(Path.Combine(fixture.Folder, "RendavanCommandLauncher.exe"),
				"/execute regedit /arguments /s \"\"\"" + regFile + "\"\"\" /directory " + directory + " /type COMMAND");
			info.UseShellExecute = false;
			using (Process launcher = Process.Start(info))
			{
				launcher.WaitForExit();
				return launcher.ExitCode;
			}
		}

		[Fact]
		public void LauncherRunsCommandThroughServiceAndExitsWithItsCode()
		{
			string folder = Path.Combine(Path.GetTempPath(), "launcher test " + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "session"));
			// On a '/' file system the backslash stays in the name, so this creates a file named
			// session\su.reg directly in folder, matching the relative path passed below.
			// Encoding.Unicode writes UTF-16 with a byte order mark.
			File.WriteAllText(folder + @"/session\su.reg", "Windows Registry Editor Version 5.00\r\n", System.Text.Encoding.Unicode);

			Assert.Equal(0, Launch(folder, @"session\su.reg"));
			// With no such file regedit fails, and the launcher exits with 1.
			Assert.Equal(1, Launch(folder, "missing.reg"));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void StoppedServiceGivesErrorCodes()
		{
			fixture.Service.Stop();
			try
			{
				Assert.Equal(WindowsServiceInstaller.SERVICE_ERROR, WindowsServiceInstaller.ExecuteCommand(fixture.Folder, "RegistryTools.exe", null));
				// ExecuteInf still returns 0 with the service stopped, unlike ExecuteCommand.
				Assert.Equal(0, WindowsServiceInstaller.ExecuteInf(fixture.Folder, "driver.inf", "PCI\\VEN_1"));
			}
			finally
			{
				// Restarted in finally so later tests in the collection still find the service.
				fixture.Service.Initialize();
			}
		}

		[Fact]
		public void LongCommandNeitherBlocksOthersNorOutlivesItsTimeout()
		{
			// A 5-second sleep against a 2000 ms timeout, so it must be cut off.
			ServiceRequest slow = new ServiceRequest(RequestType.COMMAND, "/", "sleep", "5");
			slow.Timeout = 2000;
			int slowResult = 0;
			Thread thread = new Thread(delegate() { slowResult = slow.Send(); });
			Stopwatch watch = Stopwatch.StartNew();
			thread.Start();
			// The 300 ms head start makes sure the slow command is already running when the quick
			// one is sent.
			Thread.Sleep(300);

			int quick = new ServiceRequest(RequestType.COMMAND, "/", "sh", "-c \"exit 3\"").Send();
			long quickTime = watch.ElapsedMilliseconds;
			thread.Join();

			Assert.Equal(3, quick);
			// Under 1500 ms is well before the slow request's 2 s timeout, so the quick one was
			// not queued behind it.
			Assert.True(quickTime < 1500, "quick request waited " + quickTime + " ms");
			Assert.Equal(PipeManager.ERROR, slowResult);
			// Under 4500 ms, less than the 5 s sleep, so the slow request ended on its timeout.
			Assert.True(watch.ElapsedMilliseconds < 4500);
		}
	}
}
