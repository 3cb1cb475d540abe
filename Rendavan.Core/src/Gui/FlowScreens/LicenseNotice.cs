using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// The licence notice shown before updates are searched for, downloaded or installed: Accept,
	/// Decline, and "do not show again" with Accept.
	/// </summary>
	public class LicenseNotice : DialogForm
	{
		public enum Choice
		{
			ACCEPT, DECLINE, DONOTSHOW
		}

		private Choice choice = Choice.DECLINE;
		private SUCheckBox donotshow;

		private LicenseNotice(bool picklist) : base(ResourceManager.ProductName, ResourceManager.GetString("LICENSE_NOTICE_TEXT"))
		{
			this.ClientSize = new Size(520, 100);
			SUTransparentRichTextBox text = new SUTransparentRichTextBox();
			text.ScrollBars = RichTextBoxScrollBars.Vertical;
			text.Text = ResourceManager.LicenseNotice;
			AddRow(text, 200);
			donotshow = new SUCheckBox();
			donotshow.Text = ResourceManager.GetString("DO_NOT_SHOW_AGAIN_TEXT");
			AddRow(donotshow);
			AddButtons(new string[] { ResourceManager.GetString("ACCEPT_TEXT"), ResourceManager.GetString("DECLINE_TEXT") }, new EventHandler(Accepted), null);
		}

		private void Accepted(object sender, EventArgs e)
		{
			choice = donotshow.Checked ? Choice.DONOTSHOW : Choice.ACCEPT;
			Close();
		}

		/// <summary>
		/// Shows the notice and waits for the choice; picklist tells that it is shown over the
		/// list of updates found rather than for the scheduler.
		/// </summary>
		public static Choice ShowLicenseNotice(bool picklist, IWin32Window owner)
		{
			using(LicenseNotice notice = new LicenseNotice(picklist))
			{
				notice.ShowDialog(owner);
				return notice.choice;
			}
		}
	}
}
