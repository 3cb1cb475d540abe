using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Nls;
using Rendavan.Sdk;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// The main window's jobs, clicked through GUIController as Rendavan.exe with no argument joins
	/// it, over a copy of the GUI test repository (tests/data/repository, descriptors/cmdtool and
	/// gui), with SUService running. Dialogs are answered from a helper thread as a user clicks them.
	/// </summary>
	[Collection("SUService")]
	public class SearchInstallTests : IDisposable
	{
		/// <summary>
		/// GetTempPath ends with a separator, so temp + name forms a path.
		/// </summary>
		private readonly string temp = Path.GetTempPath();
		private readonly List<string> dialogs = new List<string>();
		private GUIController controller;
		/// <summary>
		/// Set by Dispose on the test thread and read by every answering thread, which stops once
		/// it sees true.
		/// </summary>
		private volatile bool finished;

		public SearchInstallTests(ServiceFixture fixture)
		{
		}

		public void Dispose()
		{
			// Stops the answering threads first, and resets the static PackageFromUser so the next
			// test starts with it off.
			finished = true;
			EnvironmentManager.PackageFromUser = false;
			if (controller != null)
			{
				controller.Sdk.ShutDownApplication();
				// A test that restarts has already disposed the first frame; this one is the
				// current one.
				if (!Frame.IsDisposed)
					Frame.Dispose();
			}
		}

		private MainFrame Frame
		{
			get { return (MainFrame)ResourceManager.MainFrame; }
		}

		private Control Screen
		{
			get { return Frame.CurrentControl; }
		}

		/// <summary>
		/// Opens the main window as GUIManager.StartGUI does, on a clean machine whose only local
		/// repository is a fresh copy of the GUI test repository. quiet turns off the
		/// user-information dialog and the licence notice.
		/// </summary>
		private void Open(bool quiet)
		{
			string install = TestInstall.Prepare();
			File.Delete(install + "UpdatesDataBase.dat");
			// Removing session means no saved installation from an earlier run gets resumed.
			if (Directory.Exists(install + "session"))
				Directory.Delete(install + "session", true);
			// The reboot log goes too, since one test waits for it to appear.
			foreach (string file in Directory.GetFiles(temp, "*.installed").Concat(new string[] { temp + "RendavanReboot.log" }))
				File.Delete(file);
			// TrimEnd makes GetDirectoryName return the parent: "/a/b/install/" becomes
			// "/a/b/install", then "/a/b".
			string data = Path.Combine(Path.GetDirectoryName(TestInstall.Directory.TrimEnd('/')), "..", "..", "tests", "data");
			string repository = Path.Combine(temp, "gui " + Guid.NewGuid().ToString("N"));
			TestInstall.Copy(Path.Combine(data, "repository"), repository);
			// The three sources are copied into one folder in this order: repository, then CMDTOOL
			// descriptors, then gui.
			TestInstall.Copy(Path.Combine(data, "descriptors", "cmdtool"), Path.Combine(repository, "CMDTOOL"));
			TestInstall.Copy(Path.Combine(data, "gui"), repository);
			Start(repository, quiet);
		}

		/// <summary>
		/// Starts the program again over the same machine and repository.
		/// </summary>
		private void Start(string repository, bool quiet)
		{
			// Clears all four singletons so settings, database, SDK and strings are read afresh,
			// as in a new process.
			foreach (Type type in new Type[] { typeof(EnvironmentManager), typeof(DataBase), typeof(SuSdk), typeof(NlsResources) })
				type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			EnvironmentManager env = EnvironmentManager.Instance;
			env.RepositorySwitch = true;
			env.AryStrLocalRepositories = new string[] { repository };
			if (quiet)
				env.DisplayInformationScreen = env.DisplayLicenseNotice = "NO";
			GUIManager.InitializeGUI();
			controller = new GUIController(SuSdk.Instance, new GUIModel(ScreenNames.WELCOME));
			controller.StartGUI(false);
			WaitFor(() => Frame.Visible);
		}

		/// <summary>
		/// Runs the window's messages until done holds.
		/// </summary>
		private static void WaitFor(Func<bool> done)
		{
			// The test thread is the window's thread, so DoEvents must run its messages or no
			// screen would change. The 120-second limit fails the test with "timed out".
			DateTime end = DateTime.Now.AddSeconds(120);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Answers the next dialogs in turn: each step is the text of the button to click,
		/// "[x]Button" ticks the dialog's check box first, "typed>Button" types into its text box
		/// first. A dialog nobody asked for is closed after ten seconds and noted as UNEXPECTED.
		/// The texts of the dialogs go to the dialogs list.
		/// </summary>
		private void Answer(params string[] steps)
		{
			// Each call starts its own thread; it runs until Dispose sets finished.
			new Thread(delegate()
			{
				Queue<string> queue = new Queue<string>(steps);
				Form last = null;
				int waited = 0;
				while (!finished)
				{
					Thread.Sleep(100);
					// Takes the newest visible modal form other than the last one handled, so a
					// dialog still closing is not answered twice.
					Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && x != last);
					if (f == null)
					{
						waited = 0;
						continue;
					}
					// Once the steps run out the step is empty, and a dialog then times out as
					// unexpected unless it has a button with empty text.
					string step = queue.Count > 0 ? queue.Peek() : "";
					bool tick = step.StartsWith("[x]");
					string button = tick ? step.Substring(3) : step;
					// "2373ABC>Send" gives typed "2373ABC" and button "Send". Without '>' IndexOf
					// is -1, so Substring(0) keeps the whole text.
					string typed = button.Contains(">") ? button.Substring(0, button.IndexOf('>')) : null;
					button = button.Substring(button.IndexOf('>') + 1);
					bool done = false;
					try
					{
						// A form closed in between makes Invoke throw; the exception is swallowed
						// and the poll is tried again.
						f.Invoke(new MethodInvoker(delegate()
						{
							SUButton b = All(f).OfType<SUButton>().FirstOrDefault(x => x.Text == button && x.Visible);
							string text = string.Join(" ", All(f).Where(c => c is Label || c is TextBoxBase).Select(c => c.Text).ToArray());
							// waited counts 100 ms polls, so 100 of them is the ten seconds; until
							// then nothing is recorded.
							if (b == null && ++waited < 100)
								return;
							lock (dialogs)
								dialogs.Add(b == null ? "UNEXPECTED: " + text : text);
							if (b == null)
							{
								f.Close();
								return;
							}
							if (typed != null)
								All(f).OfType<TextBox>().First().Text = typed;
							if (tick)
								All(f).OfType<SUCheckBox>().First().Checked = true;
							b.PerformClick();
							done = true;
						}));
					}
					catch (Exception)
					{
					}
					// A step is used up only when its button was clicked.
					if (done)
						queue.Dequeue();
					// A dialog answered or given up on is remembered so it is skipped while it is
					// still in OpenForms.
					if (done || waited >= 100)
					{
						last = f;
						waited = 0;
					}
				}
			}) { IsBackground = true }.Start();
		}

		private static IEnumerable<Control> All(Control c)
		{
			foreach (Control child in c.Controls)
			{
				yield return child;
				foreach (Control grandchild in All(child))
					yield return grandchild;
			}
		}

		/// <summary>
		/// Clicks a control as the mouse does (a link's plain Click).
		/// </summary>
		private static void Click(Control c)
		{
			// OnClick is protected; links react to Click, and a plain Control has no PerformClick.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
		}

		private static SUButton Button(Control screen, string text)
		{
			return All(screen).OfType<SUButton>().Single(b => b.Text == text);
		}

		private UpdatePanel Row(string id)
		{
			return All(Screen).OfType<UpdatePanel>().Single(r => r.Update.Id == id);
		}

		private static string[] Ids(UpdateDetails[] details)
		{
			return details.Select(d => d.Update.Id).ToArray();
		}

		/// <summary>
		/// Gets new updates from the navigation pane and waits for the search to end.
		/// </summary>
		private void Search()
		{
			// NavigationEvents follows the pane from the top: 1 is Get new updates, 2 deferred
			// updates, 4 history.
			controller.NavigationEvents[1](null, EventArgs.Empty);
			WaitFor(() => !(Screen is SearchProgress));
		}

		/// <summary>
		/// Selects the updates on the pick list, goes on to the review and installs.
		/// </summary>
		private void Install(params string[] ids)
		{
			foreach (string id in ids)
				All(Row(id)).OfType<SUCheckBox>().Single().Checked = true;
			Button(Screen, "Next").PerformClick();
			WaitFor(() => Screen is ReviewUpdates);
			Button(Screen, "Install").PerformClick();
			WaitFor(() => Screen is Results);
		}

		private bool Installed(string name)
		{
			return File.Exists(temp + name + ".installed");
		}

		[Fact]
		public void WindowOpensOnWelcomeWithMastheadNavigationAndText()
		{
			Open(false);

			Assert.IsType<Welcome>(Screen);
			Assert.Equal("Welcome", All(Frame).OfType<Masthead>().Single().Text);
			Assert.Equal(new string[] { "Welcome", "Get new updates", "Install deferred updates", "Schedule updates", "Installation history", "Restore hidden updates" },
				All(Frame).OfType<NavigationPanel>().Single().Controls.Cast<Control>().OrderBy(c => c.Top).Select(c => c.Text).ToArray());
			Assert.Contains("Get new updates", All(Screen).OfType<SUTransparentRichTextBox>().Single().Text);
		}

		[Fact]
		public void SearchStoresTheTypedMachineTypeAndListsUpdatesBySeverity()
		{
			Open(false);
			// An empty machine type makes the search ask for one, which the first answer types.
			EnvironmentManager.Instance.MTM = "";
			Answer("2373ABC>Send", "I accept");
			Search();

			PickList list = Assert.IsType<PickList>(Screen);
			Assert.Equal("2373ABC", EnvironmentManager.Instance.MTM);
			Assert.Contains("CMDTOOL01", Ids(list.CriticalDetails));
			Assert.Contains("RVA_10", Ids(list.RecommendedDetails));
			Assert.Contains("RVH_10", Ids(list.ExtraDetails));
			Assert.Contains(All(Row("CMDTOOL01")).OfType<SULabel>(), l => l.Text == "4.00 KB");
			Assert.False(Button(Screen, "Next").Enabled);

			Search();
			Assert.IsType<PickList>(Screen);
			// Only the two dialogs of the first search; the second search asks nothing.
			Assert.Equal(2, dialogs.Count);
		}

		[Fact]
		public void PickListShowsTheReadmeAndHidingTheLastUpdateShowsTheSummary()
		{
			Open(true);
			Search();
			// Arranged before the click so the Readme dialog is closed while it is open.
			Answer("Close");
			Click(All(Row("CMDTOOL01")).OfType<SULinkLabel>().Single(l => l.Text == "Readme"));
			Assert.Contains("Command-line tool for the test repository.", dialogs.Single());

			int count = All(Screen).OfType<UpdatePanel>().Count();
			Click(All(Row("RVA_10")).OfType<SULinkLabel>().Single(l => l.Text == "Hide"));
			Assert.Empty(All(Screen).OfType<UpdatePanel>().Where(r => r.Update.Id == "RVA_10"));
			Assert.Contains("RVA_10", controller.Sdk.GetUpdatesByStatus(UpdateStatus.DECLINED).Select(u => u.Id));
			// Hides rows one by one until Results replaces the list; count includes RVA_10 hidden
			// above.
			while (Screen is PickList)
				Click(All(All(Screen).OfType<UpdatePanel>().First()).OfType<SULinkLabel>().Single(l => l.Text == "Hide"));
			Assert.IsType<Results>(Screen);
			Assert.Equal(count, controller.Model.InstallationSummary.HiddenUpdates);
			Assert.Contains(All(Screen).OfType<SULabel>(), l => l.Visible && l.Text == count + " updates were hidden.");
		}

		[Fact]
		public void SearchWithNothingApplicableShowsUpToDate()
		{
			Open(true);
			string empty = Path.Combine(temp, "gui " + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(empty);
			// A database with no entries yields no applicable updates.
			File.WriteAllText(Path.Combine(empty, "database.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Database>\n</Database>\n");
			EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { empty };
			Search();

			Assert.IsType<UpToDate>(Screen);
		}

		[Fact]
		public void SearchErrorShowsItsMessageAndGoesBackToWelcome()
		{
			Open(true);
			// A missing repository folder is reported with the corrupted-database message.
			EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { Path.Combine(temp, "no repository here") };
			Answer("OK");
			Search();

			Assert.IsType<Welcome>(Screen);
			Assert.EndsWith(ResourceManager.GetString("CORRUPTED_DATABASE_MESSAGE"), dialogs.Single());
		}

		[Fact]
		public void CancellingTheSearchAsksAndStopsIt()
		{
			Open(true);
			Answer("Yes");
			// Starts the search without waiting so Cancel is pressed while SearchProgress is on
			// screen.
			controller.NavigationEvents[1](null, EventArgs.Empty);
			Button(Screen, "Cancel").PerformClick();
			WaitFor(() => !(Screen is SearchProgress));

			Assert.EndsWith(ResourceManager.GetString("STOP_SEARCH_UPDATES_MESSAGE"), dialogs.Single());
			Assert.IsType<Welcome>(Screen);
		}

		[Fact]
		public void ClosingAsksAndDoNotShowAgainStoresNo()
		{
			Open(true);
			Answer("[x]Yes");

			Assert.True(controller.AskBeforeClosing());
			Assert.Contains(ResourceManager.GetString("CLOSE_APPLICATION_MESSAGE"), dialogs.Single());
			// Clearing the cached EnvironmentManager makes the value come from stored settings,
			// showing "NO" was saved, not just held in memory.
			typeof(EnvironmentManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Assert.Equal("NO", EnvironmentManager.Instance.AskBeforeClosing);
		}

		[Fact]
		public void InstallingTwoUpdatesAsksTheLicenceAndShowsTheResultsAndHistory()
		{
			Open(true);
			Search();
			Answer("I accept");
			Install("RVB_10", "RVG_10");

			Assert.Contains("Licence of RVB", dialogs.Single());
			Assert.Equal(2, controller.Model.InstallationSummary.InstalledUpdates);
			Assert.True(Installed("rvb") && Installed("rvg"));
			controller.NavigationEvents[4](null, EventArgs.Empty);
			Assert.IsType<History>(Screen);
			Assert.Equal(new string[] { "RVB_10", "RVG_10" }, controller.Model.HistoryUpdates.Select(u => u.Id).OrderBy(id => id).ToArray());
		}

		[Fact]
		public void DecliningALicenceLeavesOutTheUpdateAndItsDependant()
		{
			Open(true);
			Search();
			// The second dialog, answered No, is the one ending with PACKAGE_LICENSE_MESSAGE.
			Answer("I decline", "No");
			Install("CMDTOOL01", "RVL_10", "RVG_10");

			Assert.EndsWith(ResourceManager.GetString("PACKAGE_LICENSE_MESSAGE"), dialogs[1]);
			Assert.Equal(1, controller.Model.InstallationSummary.InstalledUpdates);
			Assert.True(Installed("rvg"));
			Assert.False(Installed("cmdtool") || Installed("rvl"));
		}

		[Fact]
		public void RemovedReviewEntriesLeaveTheOthersAndThenTheEmptyLabelInView()
		{
			Open(true);
			Search();
			foreach (string id in new string[] { "RVB_10", "RVQ_10", "RVS_10", "RVG_10" })
				All(Row(id)).OfType<SUCheckBox>().Single().Checked = true;
			Button(Screen, "Next").PerformClick();
			WaitFor(() => Screen is ReviewUpdates);

			// Removing the first entry twice leaves two, which must still fit in the visible area.
			for (int i = 0; i < 2; i++)
				All(All(Screen).OfType<ReviewUpdate>().First()).OfType<SUButton>().Single().PerformClick();
			ReviewUpdate[] left = All(Screen).OfType<ReviewUpdate>().ToArray();
			Assert.Equal(2, left.Length);
			Assert.All(left, r => Assert.True(r.Bottom <= r.Parent.ClientSize.Height));
			foreach (ReviewUpdate r in left)
				All(r).OfType<SUButton>().Single().PerformClick();
			Label empty = All(Screen).OfType<Label>().First(l => l.Text == ResourceManager.GetString("NO_SELECTIONS_TEXT"));
			Assert.True(empty.Bottom <= empty.Parent.ClientSize.Height);
		}

		[Fact]
		public void DeferredUpdateIsListedAndInstalledLater()
		{
			Open(true);
			Search();
			All(Row("RVG_10")).OfType<SUCheckBox>().Single().Checked = true;
			Button(Screen, "Next").PerformClick();
			// The defer check box is in the entry's first child.
			All(Screen).OfType<ReviewUpdate>().Single().Controls[0].Controls.OfType<SUCheckBox>().Single().Checked = true;
			Button(Screen, "Install").PerformClick();
			WaitFor(() => Screen is Results);
			Assert.Equal(1, controller.Model.InstallationSummary.DeferredUpdates);
			Assert.False(Installed("rvg"));

			controller.NavigationEvents[2](null, EventArgs.Empty);
			PickList deferred = Assert.IsType<PickList>(Screen);
			Assert.Equal(PickList.PickListMode.DEFER, deferred.Mode);
			Install("RVG_10");
			Assert.Equal(1, controller.Model.InstallationSummary.InstalledUpdates);
			Assert.True(Installed("rvg"));
		}

		[Fact]
		public void PausedInstallCancelledAndKeptResumesOnTheNextStart()
		{
			Open(true);
			Search();
			All(Row("RVG_10")).OfType<SUCheckBox>().Single().Checked = true;
			All(Row("RVS_10")).OfType<SUCheckBox>().Single().Checked = true;
			Button(Screen, "Next").PerformClick();
			Answer("Yes", "Yes");
			Button(Screen, "Install").PerformClick();
			SUButton pause = Button(Screen, "Pause");
			// Pause is clicked only once progress exists, so the install has begun.
			WaitFor(() => controller.Sdk.Progress != null);
			pause.PerformClick();
			Assert.Equal("Continue", pause.Text);
			Button(Screen, "Cancel").PerformClick();
			WaitFor(() => Screen is Results);
			Assert.EndsWith(ResourceManager.GetString("CANCEL_PAUSED_INSTALLATION_MESSAGE"), dialogs[1]);
			// Cancelling while paused leaves the pair not both installed.
			Assert.False(Installed("rvg") && Installed("rvs"));
			int asked = dialogs.Count;

			controller.Sdk.ShutDownApplication();
			Frame.Dispose();
			// After the restart the first dialog is the saved-installation question; Yes resumes
			// it.
			Answer("Yes", "No");
			// Same repository copy and install folder, so the kept session is found.
			Start(EnvironmentManager.Instance.AryStrLocalRepositories[0], true);
			controller.NavigationEvents[1](null, EventArgs.Empty);
			WaitFor(() => Screen is Results);
			Assert.EndsWith(ResourceManager.GetString("LAST_SAVED_INSTALLATION_MESSAGE"), dialogs[asked]);
			Assert.NotEqual(0, controller.Model.InstallationSummary.InstalledUpdates);
			Assert.True(Installed("rvg") && Installed("rvs"));
		}

		[Fact]
		public void RebootIsAskedBeforeAndAfterAndTheAcceptedRestartIsRequested()
		{
			Open(true);
			Search();
			Answer("Yes", "Yes");
			Install("RVQ_10", "RVS_10");
			// The log can appear after Results, so the test waits for it here.
			WaitFor(() => File.Exists(temp + "RendavanReboot.log"));

			Assert.EndsWith(ResourceManager.GetString("REBOOT_BEFORE_INSTALL_MESSAGE"), dialogs[0]);
			Assert.EndsWith(ResourceManager.GetString("REBOOT_AFTER_INSTALL_MESSAGE"), dialogs[1]);
			Assert.True(Installed("rvq") && Installed("rvs"));
		}

		[Fact]
		public void TooLittleFreeSpaceShowsTheDiskSpaceWarning()
		{
			Open(true);
			Search();
			Answer("OK");
			All(Row("RVH_10")).OfType<SUCheckBox>().Single().Checked = true;
			Button(Screen, "Next").PerformClick();

			Assert.EndsWith(ResourceManager.GetString("DISK_SPACE_MESSAGE"), dialogs.Single());
			Assert.IsType<PickList>(Screen);
		}
	}
}
