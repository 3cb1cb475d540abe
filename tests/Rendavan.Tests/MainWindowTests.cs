/*
 * Opens the main window over a fresh copy of tests/data/install and reaches its screens as a user
 * would. Press invokes MainFrame's non-public OnKeyDown with Ctrl and a key (R for hidden updates,
 * H for history, S for the schedule), and About is clicked in the private help menu. Start takes
 * settings and language from GuiBaseTests.NextStart, which already rebuilt EnvironmentManager, so
 * it clears only the DataBase and SuSdk singletons before setting the repository. Each test closes
 * the window and shuts the SDK down in finally, and dialogs that block are answered from
 * background threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Commonscheduler;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Sdk;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// The main window's history and hidden-update screens, reached by their keyboard shortcuts,
	/// and About from the Help button's menu, over a copy of tests/data/install searched with
	/// SUService running.
	/// </summary>
	[Collection("SUService")]
	public class MainWindowTests
	{
		public MainWindowTests(ServiceFixture fixture)
		{
		}

		/// <summary>
		/// A first start on a clean machine with a copy of tests/data/install as the repository.
		/// </summary>
		private static SuSdk Start()
		{
			GuiBaseTests.NextStart("");
			string install = TestInstall.Directory;
			File.Delete(install + "UpdatesDataBase.dat");
			foreach (string file in Directory.GetFiles(Path.GetTempPath(), "*.installed"))
				File.Delete(file);
			string repository = Path.Combine(Path.GetTempPath(), "repository " + Guid.NewGuid().ToString("N"));
			// Three levels up from the install folder, the same place EngineTests.Start reaches
			// with GetDirectoryName and two ..
			TestInstall.Copy(Path.Combine(install, "..", "..", "..", "tests", "data", "install"), repository);
			foreach (Type type in new Type[] { typeof(DataBase), typeof(SuSdk) })
				type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			EnvironmentManager.Instance.RepositorySwitch = true;
			EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { repository };
			return SuSdk.Instance;
		}

		/// <summary>
		/// Opens the main window on the Welcome screen.
		/// </summary>
		private static MainFrame Open(SuSdk sdk)
		{
			new GUIController(sdk, new GUIModel(ScreenNames.WELCOME)).StartGUI(false);
			// StartGUI leaves the window it built in ResourceManager.MainFrame.
			return (MainFrame)ResourceManager.MainFrame;
		}

		/// <summary>
		/// Opens the main window on the Welcome screen and presses Ctrl and the key.
		/// </summary>
		private static MainFrame Press(SuSdk sdk, Keys key)
		{
			MainFrame frame = Open(sdk);
			typeof(MainFrame).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frame, new object[] { new KeyEventArgs(Keys.Control | key) });
			return frame;
		}

		private static void Close(MainFrame frame, SuSdk sdk)
		{
			frame.Dispose();
			sdk.ShutDownApplication();
		}

		[Fact]
		public void RestoredUpdateLeavesTheHiddenListAndIsOfferedAgain()
		{
			SuSdk sdk = Start();
			// Hiding RVF gives the hidden list a single entry, so the screen has one ReviewUpdate
			// with one button; Single throws if there are more.
			sdk.DeclineUpdate(sdk.GetApplicableUpdates(null, null).First(u => u.Id == "RVF_10"));
			MainFrame frame = Press(sdk, Keys.R);
			try
			{
				Assert.IsType<HiddenUpdates>(frame.CurrentControl);
				SUButton restore = frame.CurrentControl.Controls.OfType<ReviewUpdate>().Single().Controls.OfType<Control>()
					.SelectMany(c => c.Controls.OfType<SUButton>()).Single();
				restore.PerformClick();

				// With nothing hidden any more the screen turns empty, and the next search offers
				// RVF again.
				Assert.IsType<EmptyPanel>(frame.CurrentControl);
				Assert.Contains(sdk.GetApplicableUpdates(null, null), u => u.Id == "RVF_10");
			}
			finally
			{
				Close(frame, sdk);
			}
		}

		[Fact]
		public void HistoryListsEachInstalledOrFailedUpdateWithItsDate()
		{
			SuSdk sdk = Start();
			MainFrame frame = Press(sdk, Keys.H);
			// Before any install the history is empty; the window is disposed and reopened on the
			// same SDK after the installs.
			Assert.IsType<EmptyPanel>(frame.CurrentControl);
			frame.Dispose();

			Update[] updates = sdk.GetApplicableUpdates(null, null);
			DateTime before = DateTime.Now;
			// RVC installs and RVE fails on its exit code, giving one history row of each.
			sdk.InstallUpdates(new Update[] { updates.First(u => u.Id == "RVC_10"), updates.First(u => u.Id == "RVE_10") }, null, null);
			frame = Press(sdk, Keys.H);
			try
			{
				ListView list = frame.CurrentControl.Controls.OfType<ListView>().Single();
				// Rows are sorted so the list's own order doesn't matter.
				string[] rows = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "|" + i.SubItems[1].Text).OrderBy(r => r).ToArray();
				Assert.Equal(new string[] { "Install package RVC_10|Installed", "Install package RVE_10|Failed" }, rows);
				// Only dates are compared, and the range from before to now holds even across
				// midnight.
				Assert.InRange(DateTime.Parse(list.Items[0].SubItems[2].Text).Date, before.Date, DateTime.Now.Date);
			}
			finally
			{
				Close(frame, sdk);
			}
		}

		/// <summary>
		/// Depth-first over the control tree, returning the first match in control order, or null
		/// when none matches.
		/// </summary>
		private static T Find<T>(Control root, Func<T, bool> match) where T : Control
		{
			foreach (Control c in root.Controls)
			{
				if (c is T && match((T)c))
					return (T)c;
				T found = Find(c, match);
				if (found != null)
					return found;
			}
			return null;
		}

		private static void Pick(Control screen, string item)
		{
			SUComboBox box = Find<SUComboBox>(screen, b => b.Items.Contains(item));
			box.SelectedIndex = box.Items.IndexOf(item);
		}

		[Fact]
		public void SavedScheduleAfterTheLicenceNoticeIsRegisteredAndShownAgain()
		{
			SuSdk sdk = Start();
			// The scheduler task file is deleted so the assertion reads only what this Save
			// writes.
			string task = Path.Combine(Path.GetTempPath(), "SchedulerTasks", SchedulerManager.TASK_NAME + ".txt");
			File.Delete(task);
			MainFrame frame = Press(sdk, Keys.S);
			try
			{
				Control screen = frame.CurrentControl;
				Find<SUCheckBox>(screen, c => true).Checked = true;
				Find<SURadioButton>(screen, r => r.Text == "Download and install them").Checked = true;
				Pick(screen, "All updates");
				Pick(screen, "Monday");
				Pick(screen, "10:00 AM");
				// Save shows the licence notice and blocks until it is answered, so the answer is
				// set up first.
				GuiBaseTests.WhenShown(false, "I accept");
				Find<SUButton>(screen, b => b.Text == "Save").PerformClick();

				Assert.IsNotType<ScheduleUpdates>(frame.CurrentControl);
				Assert.Contains("/CM -search A -action INSTALL -scheduler\nSchedule: WEEKLY\nDay: MON\nStartTime: 10:00\n", File.ReadAllText(task));
				// Ctrl+S again reopens the schedule screen, which shows the saved day.
				typeof(MainFrame).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frame, new object[] { new KeyEventArgs(Keys.Control | Keys.S) });
				Assert.Equal("Monday", Find<SUComboBox>(frame.CurrentControl, b => b.Items.Contains("Monday")).Text);
			}
			finally
			{
				Close(frame, sdk);
			}
		}

		[Fact]
		public void AboutFromTheHelpMenuShowsTheVersionAndBuildDate()
		{
			SuSdk sdk = Start();
			MainFrame frame = Open(sdk);
			string text = null;
			// The thread waits, with no limit, for About to show, then reads its text and closes
			// it on the UI thread so that PerformClick returns.
			new Thread(delegate()
			{
				About about;
				while ((about = Application.OpenForms.OfType<About>().FirstOrDefault(f => f.Visible)) == null)
					Thread.Sleep(100);
				about.Invoke(new MethodInvoker(delegate()
				{
					text = about.Controls.OfType<SUTransparentRichTextBox>().Single().Text;
					about.Close();
				}));
			}) { IsBackground = true }.Start();
			try
			{
				ContextMenu help = (ContextMenu)typeof(MainFrame).GetField("helpmenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frame);
				help.MenuItems.Cast<MenuItem>().Single(i => i.Text == "About").PerformClick();

				Assert.Contains("Version " + typeof(EnvironmentManager).Assembly.GetName().Version, text);
				// The build date is the last write time of the assembly file, in short date form.
				Assert.Contains("Build date: " + File.GetLastWriteTime(typeof(EnvironmentManager).Assembly.Location).ToShortDateString(), text);
			}
			finally
			{
				Close(frame, sdk);
			}
		}
	}
}
