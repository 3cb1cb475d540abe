using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// Shows the billboard of the current step on the progress screens. A click opens the
	/// billboard's link. The billboard and the cursor may be set from any thread.
	/// </summary>
	public class BillboardControl : PictureBox
	{
		private Rendavan.Billboard.Billboard billboard;
		private Cursor cursor = Cursors.Default;

		/// <summary>
		/// Creates the control with no billboard.
		/// </summary>
		public BillboardControl()
		{
			this.BackColor = SystemColors.Window;
			this.SizeMode = PictureBoxSizeMode.CenterImage;
			this.Click += new EventHandler(this.BillboardClick);
		}

		/// <summary>
		/// Shows the given billboard; a billboard with a link gets the hand cursor.
		/// </summary>
		public void SetBillboard(Rendavan.Billboard.Billboard b)
		{
			this.billboard = b;
			this.cursor = (b.URL != null || b is Rendavan.Billboard.RegistrationBillboard) ? b.Cursor : Cursors.Default;
			this.ShowBillboard(null, EventArgs.Empty);
		}

		/// <summary>
		/// The cursor over the billboard.
		/// </summary>
		public override Cursor Cursor
		{
			get { return this.cursor; }
			set
			{
				this.cursor = value;
				this.ShowBillboard(null, EventArgs.Empty);
			}
		}

		private void ShowBillboard(object sender, EventArgs args)
		{
			if (this.InvokeRequired)
				this.BeginInvoke(new EventHandler(this.ShowBillboard));
			else
			{
				base.Cursor = this.cursor;
				if (this.billboard != null)
					this.Image = this.billboard.BillboardImage;
			}
		}

		private void BillboardClick(object sender, EventArgs args)
		{
			if (this.billboard != null)
				this.billboard.OnClick();
		}
	}
}
