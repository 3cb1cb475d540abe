using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Shows the download and installation of the chosen updates, with Pause/Continue and Cancel.
	/// </summary>
	public class InstallProgress : SearchProgress
	{
		private static readonly string[] INSTALL_STEPS = {"INSTALL_STEP1_TEXT", "INSTALL_STEP2_TEXT"};

		private SUButton pause;

		/// <summary>
		/// Creates the screen for a NORMAL install or for the install of deferred updates; both
		/// show the download step, as deferred updates whose files are missing are downloaded again.
		/// </summary>
		public InstallProgress(PickList.PickListMode mode) : base(INSTALL_STEPS)
		{
			this.pause = new SUButton();
			this.pause.Text = ResourceManager.GetString("PAUSE_TEXT", "0");
			this.pause.Size = Tools.GetLineSize(this.pause);
			this.pause.Location = new Point(this.cancel.Left - 10 - this.pause.Width, this.cancel.Top);
			this.pause.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.Controls.Add(this.pause);
		}

		/// <summary>
		/// eh[0] cancels; eh[1] pauses or continues, with the Pause button as sender.
		/// </summary>
		public override void SetActions(EventHandler[] eh)
		{
			base.SetActions(eh);
			this.pause.Click += eh[1];
		}
	}
}
