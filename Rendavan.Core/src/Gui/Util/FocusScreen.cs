using System;
using System.Windows.Forms;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Defines a way to set focus on the screen, so the radio buttons
	/// are clickable
	/// </summary>
	public interface FocusScreen
	{
		/// <summary>
		/// Focuses the screen so its radio buttons take clicks.
		/// </summary>
		void SetFocusScreen();
		/// <summary>
		/// Handlers for the screen's actions.
		/// </summary>
		void SetActions(EventHandler[] eh);
	}
}
