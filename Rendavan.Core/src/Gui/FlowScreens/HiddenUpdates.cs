using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// The hidden (declined) updates, each with its readme and licence links and a Restore button
	/// that restores it and then shows the list again.
	/// </summary>
	public class HiddenUpdates : Panel, FocusScreen
	{
		private ReviewUpdate[] rows;

		public HiddenUpdates(Update[] hidden, EventHandler[] updateEvents)
		{
			this.BackColor = SystemColors.Window;
			this.AutoScroll = true;
			this.Padding = new Padding(21, 0, 21, 0);
			this.Name = "HiddenUpdates";
			rows = new ReviewUpdate[hidden.Length];
			for(int i = hidden.Length - 1; i >= 0; i--)
			{
				rows[i] = new ReviewUpdate(new UpdateDetails(hidden[i], updateEvents, DeferStatus.CANNOTDEFFER));
				rows[i].ButtonText = ResourceManager.GetString("RESTORE_TEXT");
				rows[i].SetReviewAction(updateEvents[3]);
				rows[i].Dock = DockStyle.Top;
				this.Controls.Add(rows[i]);
			}
			SULabel heading = new SULabel();
			heading.Text = ResourceManager.GetString("RESTORE_HIDDEN_HEADING_TEXT");
			heading.Dock = DockStyle.Top;
			heading.Height = 40;
			heading.TextAlign = ContentAlignment.MiddleLeft;
			this.Controls.Add(heading);
		}

		public void SetFocusScreen()
		{
			this.Focus();
		}

		/// <summary>
		/// eh[0] shows the list again; it runs after the restore, added to the same buttons.
		/// </summary>
		public void SetActions(EventHandler[] eh)
		{
			foreach(ReviewUpdate row in rows)
				row.SetReviewAction(eh[0]);
		}
	}
}
