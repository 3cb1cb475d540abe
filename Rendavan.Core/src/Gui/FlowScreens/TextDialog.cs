using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Shows an update's readme or licence file: with Accept and Decline when the licence must be
	/// agreed to, else with Close.
	/// </summary>
	public class TextDialog : DialogForm
	{
		public enum Choice
		{
			ACCEPT, DECLINE, CLOSE
		}

		private Choice choice;

		private TextDialog(string filePath, string title, bool showAcceptDeclineButtons) : base(title, title)
		{
			this.ClientSize = new Size(600, 100);
			SUTransparentRichTextBox text = new SUTransparentRichTextBox();
			text.BorderStyle = BorderStyle.FixedSingle;
			text.ScrollBars = RichTextBoxScrollBars.Vertical;
			text.DetectUrls = true;
			Load(text, filePath);
			AddRow(text, 360);
			if(showAcceptDeclineButtons)
			{
				choice = Choice.DECLINE;
				AddButtons(new string[] { ResourceManager.GetString("ACCEPT_TEXT"), ResourceManager.GetString("DECLINE_TEXT") }, new EventHandler(Accepted), null);
			}
			else
			{
				choice = Choice.CLOSE;
				AddButtons(new string[] { ResourceManager.GetString("CLOSE_TEXT") }, (EventHandler)null);
			}
		}

		/// <summary>
		/// Loads an RTF file as rich text, an HTML file as its text without tags, any other file as
		/// plain text; an unreadable file leaves the box empty.
		/// </summary>
		private static void Load(RichTextBox box, string filePath)
		{
			try
			{
				string content = File.ReadAllText(filePath);
				if(content.StartsWith("{\\rtf"))
					box.Rtf = content;
				else if(Regex.IsMatch(filePath, "\\.html?$", RegexOptions.IgnoreCase))
					box.Text = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(content, "<(br|/p|/div|/h\\d|/li|/tr)[^>]*>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", ""));
				else
					box.Text = content;
			}
			catch(Exception e)
			{
				RendavanLogger.Instance.Severe("Could not read " + filePath, e);
			}
		}

		private void Accepted(object sender, EventArgs e)
		{
			choice = Choice.ACCEPT;
			Close();
		}

		/// <summary>
		/// Shows the file and waits; returns ACCEPT or DECLINE with the buttons, else CLOSE.
		/// </summary>
		public static Choice ShowTextDialog(string filePath, string title, bool showAcceptDeclineButtons, IWin32Window owner)
		{
			using(TextDialog dialog = new TextDialog(filePath, title, showAcceptDeclineButtons))
			{
				dialog.ShowDialog(owner);
				return dialog.choice;
			}
		}
	}
}
