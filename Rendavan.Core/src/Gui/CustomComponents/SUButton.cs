using System.Drawing;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// A push button with the font of every screen.
	/// </summary>
	public class SUButton : Button
	{
		public SUButton()
		{
			this.Font = SystemInformation.MenuFont;
			this.FlatStyle = FlatStyle.System;
			this.BackColor = SystemColors.Control;
		}
	}
}
