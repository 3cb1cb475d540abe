using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Beans;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// One row of the pick list: a box to select the update, its title and size, and the links to
	/// its readme, licence and web page and to hide it. The links sit in an inner panel, so that
	/// the controller finds this row as the link's Parent.Parent.
	/// </summary>
	public class UpdatePanel : Panel
	{
		private UpdateDetails details;
		private SUCheckBox select;
		private SULabel title;
		private SULabel size;
		private FlowLayoutPanel linkpanel;

		/// <summary>
		/// Creates the row. onSelect runs when the selection changes, onHide after the controller
		/// has hidden the update.
		/// </summary>
		public UpdatePanel(UpdateDetails d, EventHandler onSelect, EventHandler onHide)
		{
			this.details = d;
			Update u = d.Update;
			EventHandler[] eh = d.UpdateEvents;

			this.select = new SUCheckBox();
			this.title = new SULabel();
			this.size = new SULabel();
			this.linkpanel = new FlowLayoutPanel();
			this.SuspendLayout();

			this.select.Location = new Point(5, 2);
			this.select.Size = new Size(18, 22);
			this.title.Text = u.Title;
			this.title.Font = Tools.UpdateFont;
			this.title.TextAlign = ContentAlignment.MiddleLeft;
			this.title.Location = new Point(23, 2);
			this.title.Size = new Size(342, 22);
			this.title.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.title.Click += new EventHandler(this.TitleClicked);
			this.select.Checked = !d.Type.Equals(UpdateDetails.ReviewType.PICKLIST);
			// Expired and no longer supported updates are listed but cannot be chosen.
			this.select.Enabled = u.Status != UpdateStatus.EXPIRED && u.Status != UpdateStatus.NOT_SUPPORTED;
			this.select.CheckedChanged += new EventHandler(this.SelectChanged);
			this.select.CheckedChanged += onSelect;

			this.size.Text = Tools.GetByteSize(u.DiskSpaceNeeded);
			this.size.TextAlign = ContentAlignment.MiddleRight;
			this.size.Location = new Point(370, 2);
			this.size.Size = new Size(90, 22);
			this.size.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			this.linkpanel.Location = new Point(25, 24);
			this.linkpanel.Size = new Size(435, 22);
			this.linkpanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			if (u.IsReadmeExist)
				AddLink("README_TEXT", eh[0]);
			if (u.LicenseAvailable)
				AddLink("LICENSE_TEXT", eh[1]);
			if (u.URL.Length > 0)
				AddLink("MORE_INFO_TEXT", new EventHandler(this.ShowUrl));
			SULinkLabel hide = AddLink("HIDE_TEXT", eh[2]);
			hide.Click += onHide;

			this.BackColor = SystemColors.Window;
			this.Size = new Size(465, 48);
			this.Controls.Add(this.linkpanel);
			this.Controls.Add(this.size);
			this.Controls.Add(this.title);
			this.Controls.Add(this.select);
			this.Name = "UpdatePanel";
			this.ResumeLayout(false);
		}

		private SULinkLabel AddLink(string key, EventHandler h)
		{
			SULinkLabel link = new SULinkLabel();
			link.Text = ResourceManager.GetString(key);
			link.AutoSize = true;
			link.Click += h;
			this.linkpanel.Controls.Add(link);
			return link;
		}

		private void SelectChanged(object sender, EventArgs args)
		{
			if (!this.select.Checked)
				this.details.Type = UpdateDetails.ReviewType.PICKLIST;
			else if (this.details.Type.Equals(UpdateDetails.ReviewType.PICKLIST))
				this.details.Type = UpdateDetails.ReviewType.REVIEW;
		}

		private void TitleClicked(object sender, EventArgs args)
		{
			if (this.select.Enabled)
				this.select.Checked = !this.select.Checked;
		}

		private void ShowUrl(object sender, EventArgs args)
		{
			this.details.UpdateEvents[4](this.details.Update.URL, EventArgs.Empty);
		}

		/// <summary>
		/// The update shown in this row.
		/// </summary>
		public Update Update
		{
			get { return this.details.Update; }
		}

		/// <summary>
		/// The update and the user's choice for it.
		/// </summary>
		public UpdateDetails UpdateDetails
		{
			get { return this.details; }
		}
	}
}
