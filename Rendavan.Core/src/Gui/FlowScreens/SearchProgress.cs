using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Billboard;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Shows the progress of a search: its steps, an activity picture, a progress bar, a status
	/// line, the billboard and a Cancel button. The ProgressThread reports to it through the
	/// ProgressScreen members. InstallProgress is the same screen with other steps.
	/// </summary>
	public class SearchProgress : Panel, FocusScreen, ProgressScreen
	{
		private static readonly string[] SEARCH_STEPS = {"SEARCH_STEP1_TEXT", "SEARCH_STEP2_TEXT", "SEARCH_STEP3_TEXT"};

		private Step[] steps;
		private PictureBox progressimage;
		private ProgressBar bar;
		private ProgressBar overall;
		private SULabel status;
		private string installingupdate = string.Empty;
		private ProgressThread progressthread;

		/// <summary>
		/// The Cancel button; eh[0] of SetActions.
		/// </summary>
		protected SUButton cancel;

		/// <summary>
		/// Creates the search screen.
		/// </summary>
		public SearchProgress() : this(SEARCH_STEPS)
		{
		}

		/// <summary>
		/// Creates a progress screen with one step per text key.
		/// </summary>
		protected SearchProgress(string[] stepKeys)
		{
			this.SuspendLayout();
			this.Size = new Size(505, 404);
			this.BackColor = SystemColors.Window;
			this.Name = "ProgressScreen";

			int y = 20;
			this.steps = new Step[stepKeys.Length];
			for (int i = 0; i < steps.Length; i++)
			{
				steps[i] = new Step();
				steps[i].Text = ResourceManager.GetString(stepKeys[i]);
				steps[i].Location = new Point(21, y);
				steps[i].Width = 465;
				steps[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				this.Controls.Add(steps[i]);
				y += steps[i].Height + 4;
			}

			this.progressimage = new PictureBox();
			this.progressimage.Location = new Point(21, y + 10);
			this.progressimage.Size = new Size(48, 48);
			this.progressimage.SizeMode = PictureBoxSizeMode.CenterImage;
			this.Controls.Add(this.progressimage);

			this.bar = NewBar(y + 14);
			this.overall = NewBar(y + 40);
			this.status = new SULabel();
			this.status.Location = new Point(21, y + 66);
			this.status.Size = new Size(465, 20);
			this.status.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(this.status);

			BillboardControl billboard = BillboardManager.Instance.BillboardControl;
			billboard.Location = new Point(21, y + 94);
			billboard.Size = new Size(465, 130);
			billboard.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(billboard);

			this.cancel = new SUButton();
			this.cancel.Text = ResourceManager.GetString("CANCEL_TEXT");
			this.cancel.Size = Tools.GetLineSize(this.cancel);
			this.cancel.Location = new Point(486 - this.cancel.Width, 365);
			this.cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.Controls.Add(this.cancel);
			this.ResumeLayout(false);
		}

		private ProgressBar NewBar(int y)
		{
			ProgressBar b = new ProgressBar();
			b.Location = new Point(80, y);
			b.Size = new Size(406, 18);
			b.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(b);
			return b;
		}

		private static int Clamp(int val)
		{
			return Math.Max(0, Math.Min(100, val));
		}

		public void SetFocusScreen()
		{
			this.cancel.Focus();
		}

		/// <summary>
		/// eh[0] cancels.
		/// </summary>
		public virtual void SetActions(EventHandler[] eh)
		{
			this.cancel.Click += eh[0];
		}

		public ProgressThread ProgressThread
		{
			set
			{
				this.progressthread = value;
				value.Screen = this;
			}
		}

		public void SetBoldStep(int which, bool bold)
		{
			steps[which].Bold = bold;
		}

		public void SetStepImage(int which, Step.StepImage image)
		{
			steps[which].Image = image;
		}

		public void SetInstallNumber(int current, int total, int progress)
		{
			this.bar.Value = Clamp(progress);
			this.status.Text = ResourceManager.GetString("INSTALLING_UPDATE_TEXT", current + "", total + "", this.installingupdate);
		}

		public int Percentaje
		{
			set { this.bar.Value = Clamp(value); }
		}

		public void SetPercentaje(int val, string downloaded, string total, string remaining)
		{
			this.bar.Value = Clamp(val);
			this.status.Text = ResourceManager.GetString("DOWNLOAD_STATUS_TEXT", downloaded, total, remaining);
		}

		public string InstallingUpdate
		{
			set { this.installingupdate = value; }
		}

		public int OverallProgress
		{
			set { this.overall.Value = Clamp(value); }
		}

		public Image ProgressImage
		{
			set { this.progressimage.Image = value; }
		}

		public void InvokeMethod(MethodInvoker invoker)
		{
			this.Invoke(invoker);
		}

		/// <summary>
		/// Starts the work of the ProgressThread once the screen can take its reports.
		/// </summary>
		public void Start()
		{
			if (this.IsHandleCreated)
				this.progressthread.Start();
			else
				this.HandleCreated += new EventHandler(this.StartOnHandle);
		}

		private void StartOnHandle(object sender, EventArgs args)
		{
			this.HandleCreated -= new EventHandler(this.StartOnHandle);
			this.progressthread.Start();
		}

		/// <summary>
		/// Marks the steps not yet done as being cancelled and disables the buttons.
		/// </summary>
		public void Cancel()
		{
			foreach (Step s in steps)
				if (s.Bold)
					s.Image = Step.StepImage.CANCELING;
			foreach (Control c in this.Controls)
				if (c is SUButton)
					c.Enabled = false;
		}
	}
}
