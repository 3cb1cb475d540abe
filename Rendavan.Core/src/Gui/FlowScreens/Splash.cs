using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// A borderless splash window over the centre of the screen: the splash image with a line of
	/// text below it.
	/// </summary>
	public class Splash : Form
	{
		private SULabel text;

		public Splash()
		{
			PictureBox picture = new PictureBox();
			picture.Image = ResourceManager.Splash;
			picture.SizeMode = PictureBoxSizeMode.AutoSize;
			text = new SULabel();
			text.Dock = DockStyle.Bottom;
			text.Height = 24;
			text.TextAlign = ContentAlignment.MiddleCenter;
			this.Controls.Add(picture);
			this.Controls.Add(text);
			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ShowInTaskbar = false;
			this.BackColor = SystemColors.Window;
			this.ClientSize = new Size(picture.Width, picture.Height + text.Height);
		}

		/// <summary>
		/// Sets the line of text under the image.
		/// </summary>
		public void SetSpalshText(string s)
		{
			text.Text = s;
		}
	}
}
