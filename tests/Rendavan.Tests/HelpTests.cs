/*
 * Opens the history screen's help with the install folder as working directory, then waits up to
 * 60 s (600 × 100 ms) until the viewer's log holds a full line naming the ENU help file and the
 * topic joined by |. The finally block restores the working directory and kills the viewer
 * processes started on the install folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Rendavan.Gui.Util;
using Xunit;

namespace Rendavan.Tests
{
	public class HelpTests
	{
		[Fact]
		public void ContextHelpOpensTheViewerOnTheScreensTopic()
		{
			GuiBaseTests.NextStart("");
			string log = Path.Combine(Path.GetTempPath(), "HelpViewer.log");
			File.Delete(log);
			string cwd = System.Environment.CurrentDirectory;
			System.Environment.CurrentDirectory = TestInstall.Directory;
			try
			{
				HelpManager.ShowHelp(ScreenNames.HISTORY);
				for(int i = 0; i < 600 && !(File.Exists(log) && File.ReadAllText(log).EndsWith(System.Environment.NewLine)); i++)
					Thread.Sleep(100);
				Assert.Equal(TestInstall.Directory + "nls/ENU/SystemUpdate.htm|InstallationHistory.htm" + System.Environment.NewLine, File.ReadAllText(log));
			}
			finally
			{
				System.Environment.CurrentDirectory = cwd;
				foreach(Process p in Process.GetProcesses())
					try
					{
						// /proc cmdline separates arguments with NUL; processes that end or can't
						// be read throw IOException and are skipped.
						if(File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("hh.exe\0" + TestInstall.Directory))
							p.Kill();
					}
					catch(IOException)
					{
					}
			}
		}
	}
}
