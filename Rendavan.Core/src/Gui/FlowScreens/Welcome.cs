using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// The first screen: the welcome text and a link that searches for new updates. When the
	/// scheduler is hidden or disabled, the welcome text that does not mention it is shown.
	/// </summary>
	public class Welcome : Panel, FocusScreen
	{
		private SUTransparentRichTextBox text;
		private SULinkLabel search;

		/// <summary>
		/// Creates the screen for the given scheduler lock.
		/// </summary>
		public Welcome(Tools.SchedulerLockOption lockOption)
		{
			this.text = new SUTransparentRichTextBox();
			this.search = new SULinkLabel();
			this.SuspendLayout();
			this.Size = new Size(505, 404);

			this.search.Text = ResourceManager.GetString("GET_NEW_UPDATES_TEXT");
			this.search.Font = Tools.BoldFont;
			this.search.Location = new Point(21, 25);
			this.search.Size = Tools.GetLineSize(this.search.Text, this.search.Font);

			this.text.Text = lockOption.Equals(Tools.SchedulerLockOption.SHOW) ? ResourceManager.WelcomeText : ResourceManager.WelcomeTextNoScheduler;
			this.text.BackColor = SystemColors.Window;
			this.text.BorderStyle = BorderStyle.None;
			this.text.ReadOnly = true;
			this.text.Font = Tools.PlainFont;
			this.text.Location = new Point(21, 60);
			this.text.Size = new Size(465, 330);
			this.text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.text.TabStop = false;

			this.BackColor = SystemColors.Window;
			this.BackgroundImage = ResourceManager.Background;
			this.Controls.Add(this.text);
			this.Controls.Add(this.search);
			this.Name = "Welcome";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Focuses the search link.
		/// </summary>
		public void SetFocusScreen()
		{
			this.search.Focus();
		}

		/// <summary>
		/// eh[0] searches for new updates.
		/// </summary>
		public void SetActions(EventHandler[] eh)
		{
			this.search.Click += eh[0];
		}
	}
}
