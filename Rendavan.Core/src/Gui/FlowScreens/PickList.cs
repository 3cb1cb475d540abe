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
	/// The list of updates found by a search (NORMAL) or deferred earlier (DEFER), grouped by
	/// severity. The user selects updates, reads their readme or licence, hides them, and goes on
	/// to the review with Next.
	/// </summary>
	public class PickList : Panel, FocusScreen
	{
		/// <summary>
		/// NORMAL lists the updates of a search; DEFER lists the deferred updates.
		/// </summary>
		public enum PickListMode { NORMAL, DEFER }

		private static readonly string[] GROUP_TEXTS = {"CRITICAL_TEXT", "RECOMMENDED_TEXT", "OPTIONAL_TEXT", "EXTRA_TEXT"};

		private PickListMode mode;
		private ArrayList[] groups = new ArrayList[GROUP_TEXTS.Length];
		private ArrayList rows = new ArrayList();
		private Panel listpanel;
		private SUButton next;
		private SUButton cancel;
		private EventHandler emptyhandler;

		/// <summary>
		/// Lists the given updates, none selected. Hidden helper packages are left out, and so are
		/// declined and deferred updates on a NORMAL list unless the user named them.
		/// </summary>
		public PickList(Update[] updates, EventHandler[] updateEvents, PickListMode mode) : this(ToDetails(updates, updateEvents, mode), updateEvents, mode)
		{
		}

		/// <summary>
		/// Lists the given details, keeping the user's earlier choices.
		/// </summary>
		public PickList(UpdateDetails[] details, EventHandler[] updateEvents, PickListMode mode)
		{
			this.mode = mode;
			for (int i = 0; i < groups.Length; i++)
				groups[i] = new ArrayList();
			foreach (UpdateDetails d in details)
				groups[Group(d.Update)].Add(d);

			this.listpanel = new Panel();
			this.next = new SUButton();
			this.cancel = new SUButton();
			this.SuspendLayout();
			this.Size = new Size(505, 404);

			this.listpanel.Location = new Point(0, 10);
			this.listpanel.Size = new Size(505, 345);
			this.listpanel.AutoScroll = true;
			this.listpanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			this.cancel.Text = ResourceManager.GetString("CANCEL_TEXT");
			this.cancel.Size = Tools.GetLineSize(this.cancel);
			this.cancel.Location = new Point(486 - this.cancel.Width, 365);
			this.cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.next.Text = ResourceManager.GetString("NEXT_TEXT");
			this.next.Size = Tools.GetLineSize(this.next);
			this.next.Location = new Point(this.cancel.Left - 10 - this.next.Width, 365);
			this.next.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			this.BackColor = SystemColors.Window;
			this.Controls.Add(this.listpanel);
			this.Controls.Add(this.next);
			this.Controls.Add(this.cancel);
			this.Name = "PickList";
			this.ArrangeItems();
			this.ResumeLayout(false);
		}

		private static UpdateDetails[] ToDetails(Update[] updates, EventHandler[] updateEvents, PickListMode mode)
		{
			ArrayList details = new ArrayList();
			foreach (Update u in updates)
			{
				if (u.Package.Hide)
					continue;
				if (mode.Equals(PickListMode.NORMAL) && !u.IsSpecified && (u.Status == UpdateStatus.DECLINED || u.Status == UpdateStatus.DEFERRED))
					continue;
				details.Add(new UpdateDetails(u, updateEvents, mode.Equals(PickListMode.DEFER) ? DeferStatus.CANNOTDEFFER : DeferStatus.UNCHECKED));
			}
			return (UpdateDetails[])details.ToArray(typeof(UpdateDetails));
		}

		/// <summary>
		/// The group of an update: Critical severity is Critical, Optional is Recommended (as on
		/// the command line, where the recommended search takes Critical and Optional), Extra is
		/// Extra, and any other severity is Optional.
		/// </summary>
		private static int Group(Update u)
		{
			switch (u.Package.Severity.Type.ToString())
			{
				case "Critical": return 0;
				case "Optional": return 1;
				case "Extra": return 3;
				default: return 2;
			}
		}

		/// <summary>
		/// Builds the rows: a heading for each group that has updates, then one row per update.
		/// </summary>
		private void ArrangeItems()
		{
			this.listpanel.Controls.Clear();
			this.rows.Clear();
			int y = 0;
			int width = this.listpanel.ClientSize.Width - 40;
			for (int i = 0; i < groups.Length; i++)
			{
				if (groups[i].Count == 0)
					continue;
				SULabel heading = new SULabel();
				heading.Text = ResourceManager.GetString(GROUP_TEXTS[i]);
				heading.Font = Tools.BoldFont;
				heading.BackColor = SystemColors.ControlLight;
				heading.TextAlign = ContentAlignment.MiddleLeft;
				heading.Location = new Point(21, y);
				heading.Size = new Size(width, 22);
				heading.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				this.listpanel.Controls.Add(heading);
				y += heading.Height + 4;
				foreach (UpdateDetails d in groups[i])
				{
					UpdatePanel row = new UpdatePanel(d, new EventHandler(this.SelectionChanged), new EventHandler(this.UpdateHidden));
					row.Location = new Point(21, y);
					row.Width = width;
					row.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					this.listpanel.Controls.Add(row);
					this.rows.Add(row);
					y += row.Height + 4;
				}
			}
			this.SelectionChanged(this, EventArgs.Empty);
		}

		private void SelectionChanged(object sender, EventArgs args)
		{
			bool selected = false;
			foreach (UpdateDetails d in AllDetails)
				selected = selected || !d.Type.Equals(UpdateDetails.ReviewType.PICKLIST);
			this.next.Enabled = selected;
		}

		/// <summary>
		/// Removes the row of an update the controller has just hidden; when none is left, tells
		/// the controller that the list is empty.
		/// </summary>
		private void UpdateHidden(object sender, EventArgs args)
		{
			UpdatePanel row = (UpdatePanel)((Control)sender).Parent.Parent;
			foreach (ArrayList g in groups)
				g.Remove(row.UpdateDetails);
			this.ArrangeItems();
			if (this.rows.Count == 0 && this.emptyhandler != null)
				this.emptyhandler(this, EventArgs.Empty);
		}

		public void SetFocusScreen()
		{
			this.listpanel.Focus();
		}

		/// <summary>
		/// eh[0] goes to the review (Next), eh[1] cancels, eh[2] runs when the list became empty.
		/// </summary>
		public void SetActions(EventHandler[] eh)
		{
			this.next.Click += eh[0];
			this.cancel.Click += eh[1];
			this.emptyhandler = eh[2];
		}

		private UpdateDetails[] AllDetails
		{
			get
			{
				ArrayList all = new ArrayList();
				foreach (ArrayList g in groups)
					all.AddRange(g);
				return (UpdateDetails[])all.ToArray(typeof(UpdateDetails));
			}
		}

		public UpdateDetails[] CriticalDetails
		{
			get { return (UpdateDetails[])groups[0].ToArray(typeof(UpdateDetails)); }
		}

		public UpdateDetails[] RecommendedDetails
		{
			get { return (UpdateDetails[])groups[1].ToArray(typeof(UpdateDetails)); }
		}

		public UpdateDetails[] OptionalDetails
		{
			get { return (UpdateDetails[])groups[2].ToArray(typeof(UpdateDetails)); }
		}

		public UpdateDetails[] ExtraDetails
		{
			get { return (UpdateDetails[])groups[3].ToArray(typeof(UpdateDetails)); }
		}

		public PickListMode Mode
		{
			get { return this.mode; }
		}

		/// <summary>
		/// The disk space the selected updates and their co-requisites need, each counted once.
		/// </summary>
		public long DiskSpaceNeeded
		{
			get
			{
				Hashtable counted = new Hashtable();
				long space = 0;
				foreach (UpdateDetails d in AllDetails)
					if (!d.Type.Equals(UpdateDetails.ReviewType.PICKLIST))
						foreach (Update u in d.UpdateList)
							if (!counted.Contains(u.Id))
							{
								counted.Add(u.Id, u);
								space += u.DiskSpaceNeeded;
							}
				return space;
			}
		}
	}
}
