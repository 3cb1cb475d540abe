using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// A pick-only combo box with the font of every screen; its items are strings.
	/// </summary>
	public class SUComboBox : ComboBox
	{
		public SUComboBox()
		{
			this.Font = SystemInformation.MenuFont;
			this.DropDownStyle = ComboBoxStyle.DropDownList;
		}
	}
}
