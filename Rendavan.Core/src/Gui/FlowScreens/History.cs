/*
 * Shows a heading over a three-column list of updates, each marked installed or failed with its
 * install date, newest first. The constructor sorts the given array, maps each status to one of
 * two texts and formats the date. Focus goes to the list, and there are no actions to wire.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// The installation history: each update installed or failed, with its status and the date of
	/// the installation, newest first.
	/// </summary>
	public class History : Panel, FocusScreen
	{
		private ListView list;

		public History(Update[] updates)
		{
			SULabel heading = new SULabel();
			heading.Text = ResourceManager.GetString("HISTORY_HEADING_TEXT");
			heading.Dock = DockStyle.Top;
			heading.Height = 40;
			heading.TextAlign = ContentAlignment.MiddleLeft;

			list = new ListView();
			list.View = View.Details;
			list.FullRowSelect = true;
			list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			list.Font = Tools.PlainFont;
			list.Dock = DockStyle.Fill;
			list.Columns.Add(ResourceManager.GetString("HISTORY_UPDATE_TEXT"), 250, HorizontalAlignment.Left);
			list.Columns.Add(ResourceManager.GetString("HISTORY_STATUS_TEXT"), 90, HorizontalAlignment.Left);
			list.Columns.Add(ResourceManager.GetString("HISTORY_DATE_TEXT"), 130, HorizontalAlignment.Left);
			// Sorts the caller's array in place; comparing b to a gives descending order, so dates
			// 9 and 5 list 9 first.
			Array.Sort(updates, delegate(Update a, Update b) { return b.InstallDate.CompareTo(a.InstallDate); });
			foreach(Update u in updates)
			{
				// Any status other than INSTALL_SUCCESSFUL shows as failed.
				string status = ResourceManager.GetString(u.Status == UpdateStatus.INSTALL_SUCCESSFUL ? "HISTORY_INSTALLED_TEXT" : "HISTORY_FAILED_TEXT");
				// InstallDate is read as ticks and shown in the current culture's short date and
				// time pattern.
				list.Items.Add(new ListViewItem(new string[] { u.Title, status, new DateTime(u.InstallDate).ToString("g") }));
			}

			this.BackColor = SystemColors.Window;
			this.Padding = new Padding(21, 0, 21, 21);
			// Adding the Fill list before the Top heading lets the heading dock first, so the list
			// takes only the space below it.
			this.Controls.Add(list);
			this.Controls.Add(heading);
			this.Name = "History";
		}

		public void SetFocusScreen()
		{
			list.Focus();
		}

		/// <summary>
		/// The history has no actions; MainFrame passes null.
		/// </summary>
		public void SetActions(EventHandler[] eh)
		{
		}
	}
}
