///////////////////////////////////////////////////////////////////////////////
//
//    Splasher class
//
///////////////////////////////////////////////////////////////////////////////
using System;
using System.Threading;
using System.Windows.Forms;
using Rendavan.Util.Log;

using Rendavan.Gui.FlowScreens;
namespace Rendavan.Gui.Util 
{
	/// <summary>
	/// Simple static class to launch a splash screen.
	/// </summary>
	
	
	public class Splasher 
	{
		/// <summary>
		/// The state is static, so only one splash can exist per process.
		/// </summary>
		static Splash MySplashForm;
		static Thread MySplashThread;
		static TimeSpan tShowTime;
		static DateTime tStartTime;

		//Thread: Loads up a Modeless dialog, setup to be timed out
		private static void ShowThread()  
		{
			MySplashForm = new Splash();
			tStartTime = DateTime.Now;
			// Runs its own message loop on this thread, so the form must only be touched through
			// Invoke from other threads.
			Application.Run(MySplashForm);
		}
		//Creates a thread, starts the Show method on it.
		public static void Show() 
		{
			// A second call while a splash thread exists does nothing.
			if(MySplashThread != null)
				return;

			MySplashThread = new Thread( new ThreadStart(Splasher.ShowThread) );
			MySplashThread.IsBackground = true;
			// Windows Forms needs an STA thread, and IsBackground lets the process exit even if
			// the splash is still open.
			MySplashThread.ApartmentState = ApartmentState.STA;
			MySplashThread.Start();
			// Text is measured and drawn through one library that two threads must not use at
			// once, so the caller goes on only when the splash is drawn.
			while(MySplashThread.IsAlive && (MySplashForm == null || !MySplashForm.IsHandleCreated))
				Thread.Sleep(50);
			if(MySplashForm != null)
				MySplashForm.Invoke(new MethodInvoker(MySplashForm.Refresh));

		}

		public static bool CanClose
		{
			get
			{
				// tShowTime is never assigned here, so it stays zero and this is true as soon as
				// the splash has started.
				return ((DateTime.Now - tStartTime) >= tShowTime);
			}
		}


		public static string CopyrightText 
		{
			set 
			{
				// The form is created on the splash thread, so it may still be null right after
				// Show; in that case the text is dropped.
				if (MySplashThread != null && MySplashForm != null)
					MySplashForm.Invoke( new SplashTextChangedHandle(MySplashForm.SetSpalshText), new object[] { value } );
			}
		}
		// This delegate enables asynchronous calls for setting
		// the copyright property.
		delegate void SplashTextChangedHandle(string NewSplashText);

		public static void Close() 
		{

			if(MySplashThread == null)
				return;

			if (MySplashForm == null)
				return;
			try
			{
				// Closes on the splash thread, which ends its Application.Run loop.
				MySplashForm.Invoke(new MethodInvoker(MySplashForm.Close));
			}
			catch(Exception e)
			{
				RendavanLogger.Instance.Severe("Error!!!",e);
			}

			//release references
			MySplashThread = null;
			MySplashForm = null;
			
		}
	}
}
