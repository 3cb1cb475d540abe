using System.Drawing;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// A label with the font of every screen, drawn over its parent's background.
	/// </summary>
	public class SULabel : Label
	{
		public SULabel()
		{
			this.Font = SystemInformation.MenuFont;
			this.BackColor = Color.Transparent;
		}
	}
}
