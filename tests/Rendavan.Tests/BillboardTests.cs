/*
 * Checks that the billboard manager builds its SEARCHING billboard from a live feed served over
 * HTTPS by a local SupportCenterServer, using the ENU entries under an ENU user language. It also
 * checks that clicking the billboard starts the browser stub, whose Browser.log must then hold
 * exactly the link. The finally block restores the user language and working directory, stops the
 * server and kills the browser windows left open.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Rendavan.Billboard;
using Rendavan.Environment;
using SupportCenter;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// xUnit runs tests of one collection one after another, so this test does not overlap others
	/// that share the registry and processes.
	/// </summary>
	[Collection("SUService")]
	public class BillboardTests
	{
		[Fact]
		public void SearchingBillboardComesFromTheEnglishLiveFeedAndOpensItsLink()
		{
			GuiBaseTests.NextStart("");
			string install = TestInstall.Directory;
			string root = Path.Combine(Path.GetTempPath(), "feed " + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "billboard"));
			// Three folders above the install directory is where tests/data and stubs are found.
			string data = Path.Combine(install, "..", "..", "..");
			File.Copy(Path.Combine(data, "tests", "data", "supportcenter", "billboard", "searching.png"), Path.Combine(root, "billboard", "searching.png"));
			SupportCenterServer server = new SupportCenterServer(root, 0, Path.Combine(data, "stubs", "SupportCenter", "localhost.pfx"));
			server.Start();
			string url = "https://localhost:" + server.Port + "/packages/billboard/";
			File.WriteAllText(Path.Combine(root, "billboard", "livefeed"), "<Settings><Billboards><Billboard type=\"SEARCHING\"><Images default=\"ENU\"><Image id=\"ENU\">"
				+ url + "searching.png</Image></Images><URL default=\"ENU\"><Link id=\"ENU\">" + url + "searching.html</Link></URL></Billboard></Billboards></Settings>");
			Registry.LocalMachine.CreateSubKey(@"Software\Evritra\System Update\Preferences\UCSettings\Billboard").SetValue("LiveFeed", url + "livefeed");
			RegistryKey international = Registry.CurrentUser.CreateSubKey(@"Control Panel\International");
			object language = international.GetValue("sLanguage");
			// The feed's Image and Link entries have id "ENU", so this language makes them the
			// ones chosen. The previous value saved above is put back in finally, or deleted when
			// there was none.
			international.SetValue("sLanguage", "ENU");
			string log = Path.Combine(Path.GetTempPath(), "Browser.log");
			// Removing the old log lets the wait and the exact comparison below see only this
			// run's line.
			File.Delete(log);
			string cwd = System.Environment.CurrentDirectory;
			try
			{
				// Clearing the private static instances makes the next Instance access build fresh
				// managers that read the LiveFeed value set above.
				foreach (Type type in new Type[] { typeof(EnvironmentManager), typeof(BillboardManager) })
					type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				Assert.Equal(new Size(400, 120), BillboardManager.Instance.CurrentBillboard.BillboardImage.Size);
				BillboardManager.Instance.Step = BillBoardStep.SEARCHING;
				Rendavan.Billboard.Billboard[] bills = (Rendavan.Billboard.Billboard[])typeof(BillboardManager).GetField("bills", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(BillboardManager.Instance);
				// Waits up to 100 × 100 ms = 10 s for the SEARCHING slot to be filled.
				for (int i = 0; i < 100 && bills[(int)BillBoardStep.SEARCHING] == null; i++)
					Thread.Sleep(100);
				Rendavan.Billboard.Billboard searching = bills[(int)BillBoardStep.SEARCHING];
				Assert.Equal(Color.FromArgb(70, 130, 180), ((Bitmap)searching.BillboardImage).GetPixel(10, 10));

				System.Environment.CurrentDirectory = install;
				searching._OnClick();
				// Waits up to 600 × 100 ms = 60 s until the log ends with a newline, meaning the
				// stub has written its whole line.
				for (int i = 0; i < 600 && !(File.Exists(log) && File.ReadAllText(log).EndsWith(System.Environment.NewLine)); i++)
					Thread.Sleep(100);
				Assert.Equal(url + "searching.html" + System.Environment.NewLine, File.ReadAllText(log));
			}
			finally
			{
				System.Environment.CurrentDirectory = cwd;
				server.Stop();
				if (language == null)
					international.DeleteValue("sLanguage", false);
				else
					international.SetValue("sLanguage", language);
				international.Close();
				// The stub browser keeps its window open. So any process whose /proc cmdline has
				// "iexplore.exe" followed by this url as the next argument is killed. An
				// IOException from a process that has gone away is ignored.
				foreach (Process p in Process.GetProcesses())
					try
					{
						if (File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("iexplore.exe\0" + url))
							p.Kill();
					}
					catch (IOException)
					{
					}
			}
		}
	}
}
