using System.Drawing;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// A check box with the font of every screen.
	/// </summary>
	public class SUCheckBox : CheckBox
	{
		public SUCheckBox()
		{
			this.Font = SystemInformation.MenuFont;
			this.BackColor = Color.Transparent;
		}
	}
}
