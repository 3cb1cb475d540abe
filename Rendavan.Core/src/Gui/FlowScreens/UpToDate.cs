using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Shown when a search finds nothing to install: the system is up to date.
	/// </summary>
	public class UpToDate : Panel, FocusScreen
	{
		private SULabel message;

		/// <summary>
		/// Creates the screen.
		/// </summary>
		public UpToDate()
		{
			this.message = new SULabel();
			this.SuspendLayout();
			this.Size = new Size(505, 404);
			this.message.Text = ResourceManager.GetString("UP_TO_DATE_EXP_TEXT");
			this.message.Font = Tools.BoldFont;
			this.message.Location = new Point(21, 25);
			this.message.Width = 465;
			this.message.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.BackColor = SystemColors.Window;
			this.Controls.Add(this.message);
			this.Name = "UpToDate";
			this.ResumeLayout(false);
			Tools.ArrangeItem(this.message, 25, 0);
		}

		public void SetFocusScreen() {}

		public void SetActions(EventHandler[] eh) {}
	}
}
