using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// A text box with the font of every screen.
	/// </summary>
	public class SUTextBox : TextBox
	{
		public SUTextBox()
		{
			this.Font = SystemInformation.MenuFont;
		}
	}
}
