/*
 * Loads the language resources for a chosen LanguageOverride and drives the modal dialogs built on
 * them from a background thread. NextStart writes the override, clears the EnvironmentManager and
 * NlsResources singletons so both are built again with it, and hands the new resources to the
 * GUI's ResourceManager. WhenShown has to be called before a dialog's Show method, since Show
 * blocks until a button is clicked; its thread finds the newest visible DialogForm and clicks on
 * the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Rendavan.Environment;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Nls;
using Telrevex.Nls;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// The language files and the dialogs built on them, clicked as a user clicks them.
	/// </summary>
	public class GuiBaseTests
	{
		/// <summary>
		/// Loads the settings and the language files anew, as the next start of the program does.
		/// </summary>
		internal static NlsResources NextStart(string languageOverride)
		{
			TestInstall.Prepare();
			Registry.LocalMachine.CreateSubKey(@"Software\Evritra\System Update").SetValue("LanguageOverride", languageOverride);
			typeof(EnvironmentManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(NlsResources).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			NlsResources nls = NlsResources.Instance;
			Rendavan.Gui.Util.ResourceManager.Nls = nls;
			return nls;
		}

		/// <summary>
		/// Once a dialog shows, ticks its check box when asked and clicks the button with that text;
		/// the list returned then holds the texts of the dialog's labels.
		/// </summary>
		internal static List<string> WhenShown(bool tick, string button)
		{
			// Empty when returned; it is filled on the UI thread only once the dialog is found.
			List<string> texts = new List<string>();
			new Thread(delegate()
			{
				// Polls 100 times at 100 ms, about ten seconds; if no dialog shows, the thread
				// ends and the blocking Show call stays open.
				for(int i = 0; i < 100; i++)
				{
					Thread.Sleep(100);
					// The last visible DialogForm in OpenForms is the one opened most recently.
					Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && x is DialogForm);
					if(f != null)
					{
						// Controls may only be touched on the thread that owns the form, so the
						// work is marshalled there with Invoke.
						f.Invoke(new MethodInvoker(delegate()
						{
							texts.AddRange(f.Controls.OfType<Label>().Select(l => l.Text));
							if(tick)
								f.Controls.OfType<SUCheckBox>().First().Checked = true;
							// Buttons are found by their English text, so the button argument must
							// match the loaded strings.
							f.Controls.OfType<SUButton>().First(b => b.Text == button).PerformClick();
						}));
						return;
					}
				}
			}) { IsBackground = true }.Start();
			return texts;
		}

		[Fact]
		public void EnglishTextsAreLoadedWithTheirValues()
		{
			NlsResources nls = NextStart("");

			// An empty override falls back to the system language, ENU here, and GetString fills
			// its argument into the stored text.
			Assert.Equal("ENU", nls.OsLanguage);
			Assert.Equal("Version 1.2", nls.TranslatedStrings.GetString("VERSION_TEXT", "1.2"));
			Assert.Equal("QUEST_TEMP", nls.TranslatedStrings["QUEST_TEMP"]);
			Assert.Contains("Get new updates", nls.WelcomeText);
		}

		[Fact]
		public void LanguageWithoutFilesIsNotFound()
		{
			Assert.Throws<LanguageNotFoundException>(() => NextStart("XYZ"));
		}

		[Fact]
		public void LanguageWithoutItsStringsIsNotLoaded()
		{
			string dir = Path.Combine(TestInstall.Directory, "nls", "XYZ");
			Directory.CreateDirectory(dir);
			try
			{
				// A language folder that exists but holds no strings fails differently from a
				// missing one; being empty, it can be removed without recursion.
				Assert.Throws<ResourceNotLoadedException>(() => NextStart("XYZ"));
			}
			finally
			{
				Directory.Delete(dir);
			}
		}

		/// <summary>
		/// Ticking with Yes gives DONOTSHOW, but ticking with No still gives DECLINE.
		/// </summary>
		[Theory]
		[InlineData(false, "Yes", Messages.MessageChoice.ACCEPT)]
		[InlineData(true, "Yes", Messages.MessageChoice.DONOTSHOW)]
		[InlineData(true, "No", Messages.MessageChoice.DECLINE)]
		public void QuestionReturnsTheChoiceClicked(bool tick, string button, Messages.MessageChoice expected)
		{
			NextStart("");
			WhenShown(tick, button);

			Assert.Equal(expected, new Messages().ShowMessage("Close?", "System Update", "Welcome", Messages.MessageType.QUESTION, true, null));
		}

		[Fact]
		public void HideMessageFromAWorkerClosesTheBox()
		{
			NextStart("");
			Messages messages = new Messages();
			new Thread(delegate()
			{
				// The worker waits until the box shows, then hides it from off the UI thread; the
				// blocking ShowMessage then returns DECLINE.
				while(!messages.Visible)
					Thread.Sleep(100);
				Thread.Sleep(500);
				messages.HideMessage();
			}) { IsBackground = true }.Start();

			Assert.Equal(Messages.MessageChoice.DECLINE, messages.ShowMessage("Searching", "System Update", "", Messages.MessageType.INFORMATION, false, null));
			Assert.False(messages.Visible);
		}

		[Theory]
		[InlineData(true, "I accept", TextDialog.Choice.ACCEPT)]
		[InlineData(true, "I decline", TextDialog.Choice.DECLINE)]
		[InlineData(false, "Close", TextDialog.Choice.CLOSE)]
		public void TextDialogReturnsTheChoiceClicked(bool acceptDecline, string button, TextDialog.Choice expected)
		{
			NextStart("");
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "Licence of the update");
			WhenShown(false, button);

			Assert.Equal(expected, TextDialog.ShowTextDialog(file, "Update", acceptDecline, null));
			File.Delete(file);
		}

		[Theory]
		[InlineData(false, "I accept", LicenseNotice.Choice.ACCEPT)]
		[InlineData(true, "I accept", LicenseNotice.Choice.DONOTSHOW)]
		[InlineData(false, "I decline", LicenseNotice.Choice.DECLINE)]
		public void LicenseNoticeReturnsTheChoiceClicked(bool tick, string button, LicenseNotice.Choice expected)
		{
			NextStart("");
			WhenShown(tick, button);

			Assert.Equal(expected, LicenseNotice.ShowLicenseNotice(true, null));
		}

		[Theory]
		[InlineData(false, "Send", UserInformation.Choice.SEND)]
		[InlineData(true, "Send", UserInformation.Choice.NEVERSHOW)]
		[InlineData(false, "Do not send", UserInformation.Choice.DONOTSEND)]
		public void UserInformationReturnsTheChoiceClicked(bool tick, string button, UserInformation.Choice expected)
		{
			NextStart("");
			Rendavan.Beans.SystemProperties props = new Rendavan.Beans.SystemProperties();
			// The trailing space is part of the input; for SEND and NEVERSHOW the prompted value
			// comes back trimmed.
			props.Mtm = "2373ABC ";
			props.Os = "Linux";
			props.OsLanguage = "EN";
			UserInformation.PromptMTM = true;
			WhenShown(tick, button);

			Assert.Equal(expected, UserInformation.ShowUserInformation(props, "User information", null));
			if(expected != UserInformation.Choice.DONOTSEND)
				Assert.Equal("2373ABC", UserInformation.MTMPrompted);
		}
	}
}
