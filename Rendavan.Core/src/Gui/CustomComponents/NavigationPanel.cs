using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// The navigation pane on the left of the main window: one item per task, in the order of the
	/// controller's navigation events.
	/// </summary>
	public class NavigationPanel : Panel
	{
		/// <summary>
		/// The items, in the order of GUIController.NavigationEvents.
		/// </summary>
		public enum NavigationItems { Welcome, Search, Defer, Scheduler, History, Hidden }

		/// <summary>
		/// The state of the main window: Searching locks every item while a flow runs; every other
		/// value enables the items and marks the current one.
		/// </summary>
		public enum DisableOptions { Welcome, Searching, Summary, DeferredSummary, Scheduler, History, NoneDeferred, Deferred, Hidden }

		private static readonly string[] ITEM_TEXTS = {"WELCOME_TEXT", "GET_NEW_UPDATES_TEXT", "INSTALL_DEFERRED_TEXT", "SCHEDULE_UPDATES_TEXT", "HISTORY_TEXT", "RESTORE_HIDDEN_TEXT"};

		private NavigationItem[] items = new NavigationItem[ITEM_TEXTS.Length];
		private Tools.SchedulerLockOption scheduleroption = Tools.SchedulerLockOption.SHOW;

		/// <summary>
		/// Creates the items, stacked from the top.
		/// </summary>
		public NavigationPanel()
		{
			this.SuspendLayout();
			this.BackgroundImage = ResourceManager.VerticalBackground;
			for (int i = items.Length - 1; i >= 0; i--)
			{
				items[i] = new NavigationItem();
				items[i].Text = ResourceManager.GetString(ITEM_TEXTS[i]);
				items[i].Dock = DockStyle.Top;
				items[i].Height = Tools.GetLineSize(items[i]).Height + 6;
				items[i].TabIndex = i;
				items[i].BoldOnMouseHover = true;
				this.Controls.Add(items[i]);
			}
			this.Padding = new Padding(10, 15, 5, 0);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Hooks the navigation events; eh[i] runs when item i is chosen.
		/// </summary>
		public void SetActions(EventHandler[] eh)
		{
			for (int i = 0; i < items.Length; i++)
				items[i].Click += eh[i];
		}

		/// <summary>
		/// SHOW shows the Scheduler item, HIDE hides it and DISABLE shows it disabled.
		/// </summary>
		public void ShowOptions(Tools.SchedulerLockOption opt)
		{
			this.scheduleroption = opt;
			items[(int)NavigationItems.Scheduler].Visible = !opt.Equals(Tools.SchedulerLockOption.HIDE);
			if (!opt.Equals(Tools.SchedulerLockOption.SHOW))
				items[(int)NavigationItems.Scheduler].Enabled = false;
		}

		/// <summary>
		/// Sets the state of the items for the screen being shown.
		/// </summary>
		public DisableOptions DisableItems
		{
			set
			{
				int current = -1;
				switch (value)
				{
					case DisableOptions.Welcome: current = (int)NavigationItems.Welcome; break;
					case DisableOptions.Scheduler: current = (int)NavigationItems.Scheduler; break;
					case DisableOptions.History: current = (int)NavigationItems.History; break;
					case DisableOptions.NoneDeferred:
					case DisableOptions.Deferred: current = (int)NavigationItems.Defer; break;
					case DisableOptions.Hidden: current = (int)NavigationItems.Hidden; break;
				}
				for (int i = 0; i < items.Length; i++)
				{
					items[i].Enabled = !value.Equals(DisableOptions.Searching);
					items[i].Bold = (i == current);
				}
				if (!this.scheduleroption.Equals(Tools.SchedulerLockOption.SHOW))
					items[(int)NavigationItems.Scheduler].Enabled = false;
			}
		}

		/// <summary>
		/// True when the item can be chosen (shown and enabled).
		/// </summary>
		public bool IsItemEnabled(NavigationItems item)
		{
			return items[(int)item].Enabled && items[(int)item].Visible;
		}
	}
}
