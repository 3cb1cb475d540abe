using System.Drawing;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// A link that raises its plain Click event, with the font of every screen.
	/// </summary>
	public class SULinkLabel : LinkLabel
	{
		public SULinkLabel()
		{
			this.Font = SystemInformation.MenuFont;
			this.BackColor = Color.Transparent;
			this.LinkBehavior = LinkBehavior.HoverUnderline;
		}
	}
}
