using System;
using System.Windows.Forms;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Defines a way to save and run a callback if the thread
	/// finishes or an error is throw
	/// </summary>
	public interface ProgressScreen
	{
		/// <summary>
		/// Lets the screen refer to the thread whose progress it shows.
		/// </summary>
		ProgressThread ProgressThread{ set; }

		/// <summary>
		/// which is the index of a step on the screen.
		/// </summary>
		void SetBoldStep(int which, bool bold);
		void SetStepImage(int which, CustomComponents.Step.StepImage image);
		/// <summary>
		/// current of total updates, with progress for the current one.
		/// </summary>
		void SetInstallNumber(int current, int total, int progress);

		int Percentaje{ set; }

		/// <summary>
		/// Sets the Progress Bar and the Download Status
		/// </summary>
		/// <param name="val">Value for the progress bar</param>
		/// <param name="downloaded">Downloaded Bytes (String)</param>
		/// <param name="total">Total Bytes (String)</param>
		/// <param name="remaining">Time Remaining (HH:MM:SS)</param>
		void SetPercentaje(int val, string downloaded, string total, string remaining);

		string InstallingUpdate{ set; }

		int OverallProgress{ set; }

		System.Drawing.Image ProgressImage { set; }

		/// <summary>
		/// Runs invoker on the screen's UI thread.
		/// </summary>
		void InvokeMethod(MethodInvoker invoker);

		void Start();
		void Cancel();
	}
}
