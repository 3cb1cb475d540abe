using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// Title bar at the top of the main window. It shows the title of the current screen in white
	/// bold letters over the masthead image of the skin.
	/// </summary>
	public class Masthead : Label
	{
		/// <summary>
		/// Creates the masthead with the colours and image of the current skin.
		/// </summary>
		public Masthead()
		{
			this.BackColor = ResourceManager.MastheadBackColor;
			this.ForeColor = ResourceManager.MastheadForeColor;
			this.Image = ResourceManager.Masthead;
			this.ImageAlign = ContentAlignment.MiddleRight;
			Font menufont = Tools.PlainFont;
			this.Font = new Font(menufont.FontFamily, menufont.Size + 4, FontStyle.Bold, menufont.Unit);
			this.TextAlign = ContentAlignment.MiddleLeft;
			this.Padding = new Padding(12, 0, 0, 0);
		}
	}
}
