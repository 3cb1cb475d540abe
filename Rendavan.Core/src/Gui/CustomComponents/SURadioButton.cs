using System.Drawing;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// A radio button with the font of every screen.
	/// </summary>
	public class SURadioButton : RadioButton
	{
		public SURadioButton()
		{
			this.Font = SystemInformation.MenuFont;
			this.BackColor = Color.Transparent;
		}
	}
}
