using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Beans;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// One entry of a review grid: the update's title and size, its readme and licence links, a
	/// box to defer it and a button that sends it back to the pick list (or restores it, on the
	/// hidden updates screen). The button and links sit in an inner panel, so that their handlers
	/// find this entry as Parent.Parent.
	/// </summary>
	public class ReviewUpdate : Panel
	{
		private UpdateDetails details;
		private Panel inner;
		private SULabel title;
		private SUButton reviewbutton;
		private SUCheckBox defercheck;
		private EventHandler deferhandler;

		/// <summary>
		/// Creates the entry for the given details.
		/// </summary>
		public ReviewUpdate(UpdateDetails d)
		{
			this.details = d;
			Update u = d.Update;
			this.inner = new Panel();
			this.title = new SULabel();
			this.reviewbutton = new SUButton();
			this.defercheck = new SUCheckBox();
			this.SuspendLayout();
			this.Size = new Size(450, 52);
			this.inner.Size = this.Size;

			this.title.Text = u.Title + "  (" + Tools.GetByteSize(u.DiskSpaceNeeded) + ")";
			this.title.Font = Tools.UpdateFont;
			this.title.Location = new Point(5, 3);
			this.title.Size = new Size(330, 20);
			this.title.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			this.ButtonText = ResourceManager.GetString("REMOVE_TEXT");
			this.reviewbutton.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			this.defercheck.Text = ResourceManager.GetString("DEFER_TEXT");
			this.defercheck.Size = Tools.GetLineSize(this.defercheck);
			this.defercheck.Location = new Point(5, 24);
			this.defercheck.Checked = d.Type.Equals(UpdateDetails.ReviewType.TODEFER);
			this.defercheck.Visible = !d.DeferStatus.Equals(DeferStatus.CANNOTDEFFER);
			this.defercheck.CheckedChanged += new EventHandler(this.DeferChanged);

			int x = this.defercheck.Visible ? this.defercheck.Right + 10 : 5;
			if (d.UpdateEvents != null)
			{
				if (u.IsReadmeExist)
					x = AddLink("README_TEXT", d.UpdateEvents[0], x);
				if (u.LicenseAvailable)
					AddLink("LICENSE_TEXT", d.UpdateEvents[1], x);
			}

			this.inner.Dock = DockStyle.Fill;
			this.inner.Controls.Add(this.title);
			this.inner.Controls.Add(this.reviewbutton);
			this.inner.Controls.Add(this.defercheck);
			this.BackColor = SystemColors.Window;
			this.Controls.Add(this.inner);
			this.Name = "ReviewUpdate";
			this.ResumeLayout(false);
		}

		private int AddLink(string key, EventHandler h, int x)
		{
			SULinkLabel link = new SULinkLabel();
			link.Text = ResourceManager.GetString(key);
			link.AutoSize = true;
			link.Location = new Point(x, 28);
			link.Click += h;
			this.inner.Controls.Add(link);
			return x + Tools.GetLineSize(link.Text, link.Font).Width;
		}

		private void DeferChanged(object sender, EventArgs args)
		{
			this.details.Type = this.defercheck.Checked ? UpdateDetails.ReviewType.TODEFER : UpdateDetails.ReviewType.REVIEW;
			if (this.deferhandler != null)
				this.deferhandler(this, args);
		}

		/// <summary>
		/// The text of the entry's button.
		/// </summary>
		public string ButtonText
		{
			set
			{
				this.reviewbutton.Text = value;
				this.reviewbutton.Size = Tools.GetLineSize(this.reviewbutton);
				this.reviewbutton.Location = new Point(445 - this.reviewbutton.Width, 3);
			}
		}

		/// <summary>
		/// Adds a handler to the entry's button.
		/// </summary>
		public void SetReviewAction(EventHandler h)
		{
			this.reviewbutton.Click += h;
		}

		/// <summary>
		/// Sets the handler that runs after the defer box changed the entry's type.
		/// </summary>
		public void SetDeferAction(EventHandler h)
		{
			this.deferhandler = h;
		}

		public UpdateDetails UpdateDetails
		{
			get { return this.details; }
		}

		/// <summary>
		/// The update followed by its co-requisites.
		/// </summary>
		public IEnumerable UpdateList
		{
			get { return this.details.UpdateList; }
		}
	}
}
