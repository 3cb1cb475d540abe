///////////////////////////////////////////////////////////////////////////////
//
//    SplashContext class
//
///////////////////////////////////////////////////////////////////////////////
using System;
using System.Windows.Forms;
using System.Threading;

using Rendavan.Gui.FlowScreens;
using Rendavan.Util.Log;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Summary description for SplashContext.
	/// </summary>
	public class SplashAppContext : ApplicationContext
	{
		private MainFrame mainframe = null;
		private System.Windows.Forms.Timer splashtimer = new System.Windows.Forms.Timer();
		private bool framedone = false;
		
		private RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// The splash is the initial main form; the main frame takes over when the splash closes.
		/// </summary>
		public SplashAppContext(MainFrame mainframe, Form splash):base(splash){
			this.mainframe = mainframe;
			
			splashtimer.Tick +=new EventHandler(SplashTimeUp);
			// Defaults to 3 seconds, and SecondsSplashShown can override it.
			splashtimer.Interval = 3000;				// enough time for updating HTML bulletins
			splashtimer.Enabled = true;
		}

		private void SplashTimeUp(object sender, EventArgs e){
			// Stops the timer first so Close is not issued again on a later tick.
			splashtimer.Enabled=false;
			MainForm.Close();
		}

		protected override void OnMainFormClosed(object sender, EventArgs e){
			if(sender is Splash){
				// Swapping MainForm before calling base keeps the message loop running; base would
				// otherwise end the application when the splash closes.
				MainForm = mainframe; // set mainframe as MainForm. --> This prevents termination of the application
				MainForm.Show(); // show mainform
				mainframe.SetFocusOnShowingScreen(); // set focus to default screen. --> For better usability
				framedone = true;
			}else if(sender is MainFrame) // for usual close actions
				base.OnMainFormClosed(sender,e);
		}

		public int SecondsSplashShown
		{
			// Takes seconds; for example 5 becomes 5000 ms.
			set{splashtimer.Interval = value*1000;}
		}

		public MainFrame MainFrame
		{
			get
			{
				// Polls every 100 ms until the main frame has taken over from the splash and is
				// shown.
				while(!framedone)
					System.Threading.Thread.Sleep(100);
				return mainframe;
			}
		}
	}
}
