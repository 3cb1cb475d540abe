/*
 * Delegate type for a handler that takes an Exception and returns nothing.
 */
using System;
using System.Windows.Forms;

using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.Util
{
	public delegate void showErrMsgDelegate(Exception e);
}
