using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// One step of a progress screen: a status image followed by the step's text.
	/// </summary>
	public class Step : Panel
	{
		/// <summary>
		/// The status images a step can show.
		/// </summary>
		public enum StepImage { NONE, PROCESSING, DONE, FAILED, CANCELING, CLOSING }

		private SULabel imagelabel;
		private SULabel steptext;
		private bool bold = false;

		/// <summary>
		/// Creates an empty step with no status image.
		/// </summary>
		public Step()
		{
			this.imagelabel = new SULabel();
			this.steptext = new SULabel();
			this.SuspendLayout();

			this.imagelabel.Dock = DockStyle.Left;
			this.imagelabel.Name = "imagelabel";
			this.imagelabel.Size = new Size(24, 24);

			this.steptext.Dock = DockStyle.Fill;
			this.steptext.Name = "steptext";
			this.steptext.TextAlign = ContentAlignment.MiddleLeft;

			this.BackColor = SystemColors.Window;
			this.Controls.Add(this.steptext);
			this.Controls.Add(this.imagelabel);
			this.Name = "Step";
			this.Size = new Size(450, 24);
			this.TabStop = false;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The text of the step.
		/// </summary>
		public override string Text
		{
			get { return this.steptext.Text; }
			set { this.steptext.Text = value; }
		}

		/// <summary>
		/// The current step is shown in bold.
		/// </summary>
		public bool Bold
		{
			get { return this.bold; }
			set
			{
				this.bold = value;
				this.steptext.Font = value ? Tools.BoldFont : Tools.PlainFont;
			}
		}

		/// <summary>
		/// Sets the status image shown before the text.
		/// </summary>
		public StepImage Image
		{
			set
			{
				Image image = null;
				switch (value)
				{
					case StepImage.PROCESSING: image = ResourceManager.ProcessingStatus; break;
					case StepImage.DONE: image = ResourceManager.DoneStatus; break;
					case StepImage.FAILED: image = ResourceManager.FailedStatus; break;
					case StepImage.CANCELING: image = ResourceManager.CancelingStatus; break;
					case StepImage.CLOSING: image = ResourceManager.ClosingStatus; break;
				}
				this.imagelabel.Image = image;
			}
		}
	}
}
