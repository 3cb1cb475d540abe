using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Beans;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// The review of the selected updates, one grid per severity group. An entry can be sent back
	/// to the pick list or marked to defer; Install goes on with what is left.
	/// </summary>
	public class ReviewUpdates : Panel, FocusScreen
	{
		private static readonly string[] GROUP_TEXTS = {"CRITICAL_TEXT", "RECOMMENDED_TEXT", "OPTIONAL_TEXT", "EXTRA_TEXT"};

		private PickList.PickListMode mode;
		private UpdateDetails[][] groups;
		private ArrayList grids = new ArrayList();
		private Panel gridpanel;
		private SUButton back;
		private SUButton install;
		private SUButton cancel;

		/// <summary>
		/// Creates the review of the details selected in each group of the pick list.
		/// </summary>
		public ReviewUpdates(UpdateDetails[] critical, UpdateDetails[] recommended, UpdateDetails[] optional, UpdateDetails[] extra, PickList.PickListMode mode)
		{
			this.mode = mode;
			this.groups = new UpdateDetails[][] {critical, recommended, optional, extra};
			this.gridpanel = new Panel();
			this.back = NewButton("BACK_TEXT");
			this.install = NewButton("INSTALL_TEXT");
			this.cancel = NewButton("CANCEL_TEXT");
			this.SuspendLayout();
			this.Size = new Size(505, 404);

			this.gridpanel.Location = new Point(21, 10);
			this.gridpanel.Size = new Size(465, 345);
			this.gridpanel.AutoScroll = true;
			this.gridpanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			EventHandler[] gridevents = {new EventHandler(this.SelectionChanged), new EventHandler(this.SelectionChanged)};
			for (int i = groups.Length - 1; i >= 0; i--)
			{
				if (groups[i].Length == 0)
					continue;
				ReviewGrid grid = new ReviewGrid(groups[i], gridevents);
				grid.Text = ResourceManager.GetString(GROUP_TEXTS[i]);
				grid.Dock = DockStyle.Top;
				grid.ArrangeItems();
				this.gridpanel.Controls.Add(grid);
				this.grids.Add(grid);
			}

			this.cancel.Location = new Point(486 - this.cancel.Width, 365);
			this.install.Location = new Point(this.cancel.Left - 10 - this.install.Width, 365);
			this.back.Location = new Point(this.install.Left - 10 - this.back.Width, 365);
			this.BackColor = SystemColors.Window;
			this.Controls.Add(this.gridpanel);
			this.Controls.Add(this.back);
			this.Controls.Add(this.install);
			this.Controls.Add(this.cancel);
			this.Name = "ReviewUpdates";
			this.ResumeLayout(false);
			this.SelectionChanged(this, EventArgs.Empty);
		}

		private SUButton NewButton(string key)
		{
			SUButton b = new SUButton();
			b.Text = ResourceManager.GetString(key);
			b.Size = Tools.GetLineSize(b);
			b.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			return b;
		}

		/// <summary>
		/// Lays the grids out again after an entry was removed or deferred; Install is enabled
		/// only while something is left to install or defer.
		/// </summary>
		private void SelectionChanged(object sender, EventArgs args)
		{
			foreach (ReviewGrid grid in grids)
				grid.ArrangeItems();
			this.install.Enabled = this.UpdatesToInstall.Length + this.UpdatesToDefer.Length > 0;
		}

		public void SetFocusScreen()
		{
			this.install.Focus();
		}

		/// <summary>
		/// eh[0] goes back to the pick list, eh[1] installs, eh[2] cancels.
		/// </summary>
		public void SetActions(EventHandler[] eh)
		{
			this.back.Click += eh[0];
			this.install.Click += eh[1];
			this.cancel.Click += eh[2];
		}

		public PickList.PickListMode Mode
		{
			get { return this.mode; }
		}

		/// <summary>
		/// The updates to install, with their co-requisites.
		/// </summary>
		public Update[] UpdatesToInstall
		{
			get
			{
				Update[] all = null;
				foreach (ReviewGrid grid in grids)
					all = Tools.JoinLists(all, grid.UpdatesToInstall);
				return Tools.JoinLists(all, null);
			}
		}

		/// <summary>
		/// The updates to defer, with their co-requisites.
		/// </summary>
		public Update[] UpdatesToDefer
		{
			get
			{
				Update[] all = null;
				foreach (ReviewGrid grid in grids)
					all = Tools.JoinLists(all, grid.UpdatesToDefer);
				return Tools.JoinLists(all, null);
			}
		}

		/// <summary>
		/// Every update held by the review entries.
		/// </summary>
		public Update[] AllUpdates
		{
			get
			{
				Update[] all = null;
				foreach (ReviewGrid grid in grids)
					all = Tools.JoinLists(all, grid.AllUpdates());
				return Tools.JoinLists(all, null);
			}
		}

		/// <summary>
		/// The details of all four groups, the ones sent back to the pick list included.
		/// </summary>
		public UpdateDetails[] AllUpdateDetails
		{
			get
			{
				UpdateDetails[] all = null;
				foreach (UpdateDetails[] g in groups)
					all = Tools.JoinLists(all, g);
				return Tools.JoinLists(all, null);
			}
		}
	}
}
