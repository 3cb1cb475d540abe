using System.Drawing;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// A read-only rich text box without a border, coloured like the screen behind it.
	/// </summary>
	public class SUTransparentRichTextBox : RichTextBox
	{
		public SUTransparentRichTextBox()
		{
			this.Font = SystemInformation.MenuFont;
			this.BorderStyle = BorderStyle.None;
			this.ReadOnly = true;
			this.BackColor = SystemColors.Window;
		}
	}
}
