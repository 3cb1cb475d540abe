/*
 * Runs the registration tool when its billboard is clicked. Once the tool exits, it switches the
 * billboard back to the step the manager was asked for, unless the environment still requests the
 * registration billboard. The click blocks its thread for as long as the tool runs.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

using Rendavan.FileDownloader;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;
using Rendavan.Environment;

namespace Rendavan.Billboard
{
	public class RegistrationBillboard : Billboard
	{
		private string regCmd = EnvironmentManager.InstallDirectory + "\\RendavanRegistration\\RendavanRegistration.exe";

		public RegistrationBillboard() : base()
		{
		}

		public override void _OnClick()
		{
			lock(this)
			{
				Cursor tempCursor = BillboardManager.Instance.BillboardControl.Cursor;
				try 
				{
					BillboardManager.Instance.BillboardControl.Cursor = Cursors.WaitCursor;
					clickProc = Process.Start(regCmd);
				}
				finally 
				{
					// The cursor is restored as soon as the process starts, not when it exits.
					BillboardManager.Instance.BillboardControl.Cursor = tempCursor;
				}
			}

			if (clickProc != null && !clickProc.HasExited)
			{
				try
				{
					// wait process is up,then get main window handle to set it front.
					clickProc.WaitForInputIdle();
					if (clickProc != null && clickProc.MainWindowHandle != System.IntPtr.Zero)
						Telrevex.Util.Win32Api.SetFrontWindow(clickProc.MainWindowHandle);

					// Polls once a second until the tool exits or the inherited Exited flag is
					// set.
					while (!clickProc.HasExited && !Exited)
						Thread.Sleep(1000);

					if (clickProc != null && clickProc.HasExited)
						AfterRegisterToolExit();
				}
				catch (Exception e)
				{
					RendavanLogger.Instance.Warning("Click on billboard exception is occured " + e.Message);
				}
			}
		}

		/// <summary>
		/// Called when RendavanRegistration.exe exited.
		/// </summary>
		public void AfterRegisterToolExit()
		{
			// Setting Step also refreshes the billboard shown on the control.
			if (!EnvironmentManager.Instance.RegistrationBillboard)
				BillboardManager.Instance.Step = BillboardManager.Instance.TobeStep;
		}
	}
}
