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
		private const string KEY = @"Software\Evritra\System Update";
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
			File.WriteAllText(folder + @"/session\su.reg", "Windows Registry Editor Version 5.00\r\n[HKEY_LOCAL_MACHINE\\" + KEY + "\\Launcher]\r\n"
				+ "\"Repository\"=\"C:\\\\repo dir\"\r\n\"List\"=hex(7):61,0,0,0,62,0,0,0,0,0\r\n", System.Text.Encoding.Unicode);

			Assert.Equal(0, Launch(folder, @"session\su.reg"));
			Assert.Equal(@"C:\repo dir", ServiceFixture.ReadValue(KEY + @"\Launcher", "Repository"));
			Assert.Equal(new string[] { "a", "b" }, ServiceFixture.ReadValue(KEY + @"\Launcher", "List"));
			Assert.Equal(1, Launch(folder, "missing.reg"));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void RegistryToolsAddsAndDeletesValueThroughService()
		{
			int added = WindowsServiceInstaller.ExecuteCommand(fixture.Folder, "RegistryTools.exe",
				"/add /path HKEY_LOCAL_MACHINE\\Software\\Evritra\\System Update /key LastLaunchedArgs /value \"a b\" /type sz");
			object value = ServiceFixture.ReadValue(KEY, "LastLaunchedArgs");
			int deleted = WindowsServiceInstaller.ExecuteCommand(fixture.Folder, "RegistryTools.exe",
				"/delete /path HKEY_LOCAL_MACHINE\\Software\\Evritra\\System Update /key LastLaunchedArgs /value \"a b\" /type sz");

			Assert.Equal(0, added);
			Assert.Equal("a b", value);
			Assert.Equal(0, deleted);
			Assert.Null(ServiceFixture.ReadValue(KEY, "LastLaunchedArgs"));
		}

		[Fact]
		public void StoppedServiceGivesErrorCodes()
		{
			fixture.Service.Stop();
			try
			{
				Assert.Equal(WindowsServiceInstaller.SERVICE_ERROR, WindowsServiceInstaller.ExecuteCommand(fixture.Folder, "RegistryTools.exe", null));
				Assert.Equal(0, WindowsServiceInstaller.ExecuteInf(fixture.Folder, "driver.inf", "PCI\\VEN_1"));
			}
			finally
			{
				fixture.Service.Initialize();
			}
		}

		[Fact]
		public void LongCommandNeitherBlocksOthersNorOutlivesItsTimeout()
		{
			ServiceRequest slow = new ServiceRequest(RequestType.COMMAND, "/", "sleep", "5");
			slow.Timeout = 2000;
			int slowResult = 0;
			Thread thread = new Thread(delegate() { slowResult = slow.Send(); });
			Stopwatch watch = Stopwatch.StartNew();
			thread.Start();
			Thread.Sleep(300);

			int quick = new ServiceRequest(RequestType.COMMAND, "/", "sh", "-c \"exit 3\"").Send();
			long quickTime = watch.ElapsedMilliseconds;
			thread.Join();

			Assert.Equal(3, quick);
			Assert.True(quickTime < 1500, "quick request waited " + quickTime + " ms");
			Assert.Equal(PipeManager.ERROR, slowResult);
			Assert.True(watch.ElapsedMilliseconds < 4500);
		}

		[Fact]
		public void WindowsArgumentsReachTheProgramUnchanged()
		{
			string line = "/value \"a \\\"b\\\" c\" C:\\dir\\ \"d:\\x y\\\\\" e\"\"f \"g\"\"h\"";
			string[] expected = { "/value", "a \"b\" c", "C:\\dir\\", "d:\\x y\\", "ef", "g\"h" };

			Assert.Equal(expected, ServiceRequest.SplitArguments(line).ToArray());
			string quoted = "";
			foreach (string argument in expected)
				quoted += ServiceRequest.QuoteArgument(argument) + " ";
			Assert.Equal(expected, ServiceRequest.SplitArguments(quoted).ToArray());
		}
	}
}
