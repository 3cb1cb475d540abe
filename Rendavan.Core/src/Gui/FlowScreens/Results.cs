/*
 * Shows a summary after an update session: the constructor keeps the ResultsInfo, builds labels at
 * fixed positions, logs the four counts, swaps the placeholder texts for resource strings chosen
 * by singular or plural, then stacks only the nonzero count labels and sizes the results panel to
 * fit. AdjustComponent must run after InitializeComponent, because it rewrites the labels that
 * InitializeComponent creates.
 */
namespace Rendavan.Gui.FlowScreens {
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using Rendavan.Util.Log;
	using Rendavan.Gui.CustomComponents;
	using Rendavan.Gui.Util;

	public class Results : System.Windows.Forms.Panel, FocusScreen {	
		private System.Windows.Forms.Panel resultspanel;
		private SULabel hiddenupdates;
		private SULabel deferredupdates;
		private SULabel failedupdates;
		private SULabel installedupdates;
		private SULabel resultslabel;
		private SULabel heading;
		private Rendavan.Gui.Util.ResultsInfo info;
		private RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// info must not be null, since AdjustComponent reads its counts during construction.
		/// </summary>
		public Results(Rendavan.Gui.Util.ResultsInfo info) {
			this.info = info;
			InitializeComponent();
			AdjustComponent();
		}

		/// <summary>
		/// The texts set here are placeholders that SetNLSTexts overwrites.
		/// </summary>
		private void InitializeComponent() {
			this.resultspanel = new System.Windows.Forms.Panel();
			this.hiddenupdates = new SULabel();
			this.deferredupdates = new SULabel();
			this.failedupdates = new SULabel();
			this.installedupdates = new SULabel();
			this.resultslabel = new SULabel();
			this.heading = new SULabel();
			this.resultspanel.SuspendLayout();
			this.SuspendLayout();

			this.resultspanel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.resultspanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.resultspanel.Controls.Add(this.hiddenupdates);
			this.resultspanel.Controls.Add(this.deferredupdates);
			this.resultspanel.Controls.Add(this.failedupdates);
			this.resultspanel.Controls.Add(this.installedupdates);
			this.resultspanel.Controls.Add(this.resultslabel);
			this.resultspanel.Location = new System.Drawing.Point(25, 113);
			this.resultspanel.Name = "resultspanel";
			this.resultspanel.Size = new System.Drawing.Size(455, 172);
			this.resultspanel.TabIndex = 1;

			this.hiddenupdates.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.hiddenupdates.Location = new System.Drawing.Point(50, 140);
			this.hiddenupdates.Name = "hiddenupdates";
			this.hiddenupdates.Size = new System.Drawing.Size(384, 16);
			this.hiddenupdates.TabIndex = 4;
			this.hiddenupdates.Text = "2 Packages were declined";

			this.deferredupdates.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.deferredupdates.Location = new System.Drawing.Point(50, 110);
			this.deferredupdates.Name = "deferredupdates";
			this.deferredupdates.Size = new System.Drawing.Size(384, 16);
			this.deferredupdates.TabIndex = 3;
			this.deferredupdates.Text = "2 Packages were deferred";

			this.failedupdates.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.failedupdates.Location = new System.Drawing.Point(50, 80);
			this.failedupdates.Name = "failedupdates";
			this.failedupdates.Size = new System.Drawing.Size(384, 16);
			this.failedupdates.TabIndex = 2;
			this.failedupdates.Text = "1 Package did not install";

			this.installedupdates.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.installedupdates.Location = new System.Drawing.Point(50, 50);
			this.installedupdates.Name = "installedupdates";
			this.installedupdates.Size = new System.Drawing.Size(384, 16);
			this.installedupdates.TabIndex = 1;
			this.installedupdates.Text = "3 Packages were successfully downloaded and installed";

			this.resultslabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.resultslabel.Location = new System.Drawing.Point(21, 18);
			this.resultslabel.Name = "resultslabel";
			this.resultslabel.Size = new System.Drawing.Size(413, 16);
			this.resultslabel.TabIndex = 0;
			this.resultslabel.Text = "Results from this session:";
			
			this.heading.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.heading.Location = new System.Drawing.Point(21, 25);
			this.heading.Name = "heading";
			this.heading.Size = new System.Drawing.Size(463, 16);
			this.heading.TabIndex = 0;
			this.heading.Text = "System Update has finished updating your system";


			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.resultspanel);
			this.Controls.Add(this.heading);
			this.Name = "Results";						
			this.Size = new System.Drawing.Size(505, 404);
			this.resultspanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void AdjustComponent()
		{
			logger.Info("System updated: \n\n" +
				"\tInstalled=" + info.InstalledUpdates + "\n" +
				"\tNot Installed=" + info.FailedUpdates + "\n" +
				"\tDeferred=" + info.DeferredUpdates + "\n" + 
				"\tHidden=" + info.HiddenUpdates);

			SetNLSTexts();
			ArrangeItems();
		}

		private void SetNLSTexts()
		{
			heading.Text = ResourceManager.GetString("RESULTS_HEADING_TEXT");		
			resultslabel.Text = ResourceManager.GetString("RESULTS_SESSION_TEXT");	
			
			// A count of exactly 1 takes the singular key, while 0 and every other value take the
			// plural key; the count is passed as a string argument.
			if(info.InstalledUpdates == 1)
				installedupdates.Text = ResourceManager.GetString("RESULTS_INSTALLED_TEXT", info.InstalledUpdates + "");
			else
				installedupdates.Text = ResourceManager.GetString("RESULTS_INSTALLED_PLURAL_TEXT", info.InstalledUpdates + "");
			
			if(info.FailedUpdates == 1)
				failedupdates.Text = ResourceManager.GetString("RESULTS_FAILED_TEXT", info.FailedUpdates + "");
			else
				failedupdates.Text = ResourceManager.GetString("RESULTS_FAILED_PLURAL_TEXT", info.FailedUpdates + "");

			if(info.DeferredUpdates == 1)
				deferredupdates.Text = ResourceManager.GetString("RESULTS_DEFERRED_TEXT", info.DeferredUpdates + "");
			else
				deferredupdates.Text = ResourceManager.GetString("RESULTS_DEFERRED_PLURAL_TEXT", info.DeferredUpdates + "");

			if(info.HiddenUpdates == 1)
				hiddenupdates.Text = ResourceManager.GetString("RESULTS_HIDDEN_TEXT", info.HiddenUpdates + "");
			else
				hiddenupdates.Text = ResourceManager.GetString("RESULTS_HIDDEN_PLURAL_TEXT", info.HiddenUpdates + "");
		}

		private void ArrangeItems()
		{
			Tools.ArrangeItem(heading, 25, 0);
			// pos is the running vertical offset inside resultspanel, and each ArrangeItem call
			// returns an amount that is added to it; heading is placed at 25, outside this chain.
			int pos = 20;
			pos += Tools.ArrangeItem(resultslabel, pos, 10);
			
			// A zero count hides its label and adds nothing, so the labels after it move up with
			// no gap.
			if(info.InstalledUpdates > 0)
				pos += Tools.ArrangeItem(installedupdates, pos, 5);
			else 
				installedupdates.Visible = false;
			
			if(info.FailedUpdates > 0)
				pos += Tools.ArrangeItem(failedupdates, pos, 5);
			else
				failedupdates.Visible = false;
			
			if(info.DeferredUpdates > 0)
				pos += Tools.ArrangeItem(deferredupdates, pos, 5);
			else
				deferredupdates.Visible = false;
			
			if(info.HiddenUpdates > 0)
				pos += Tools.ArrangeItem(hiddenupdates, pos, 5);
			else
				hiddenupdates.Visible = false;
			// If only installed updates are nonzero, the height is 20 plus the two returned
			// amounts.
			resultspanel.Height = pos;
		}

		/// <summary>
		/// Both interface members do nothing here, and the handlers in eh are not used.
		/// </summary>
		public void SetFocusScreen() {}

		public void SetActions(System.EventHandler[] eh) {}
	}
}
