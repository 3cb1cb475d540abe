using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.Util;
using Rendavan.Environment;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// The About page which is invoked from the Administration page.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
        private Rendavan.Gui.CustomComponents.SUTransparentRichTextBox abouttext;
        private PictureBox image;

        private System.ComponentModel.Container components = null;

        private RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// The order matters, because AdjustComponent assigns to image and abouttext, which stay
		/// null until InitializeComponent creates them.
		/// </summary>
		public About()
		{
            logger.Fine("Creating About");
			this.InitializeComponent();
            this.AdjustComponent();
		}

		private void InitializeComponent()
		{
            this.abouttext = new Rendavan.Gui.CustomComponents.SUTransparentRichTextBox();
            this.image = new PictureBox();
            this.SuspendLayout();
            // 
            // About Text
            // 
            this.abouttext.BackColor = System.Drawing.Color.White;
            this.abouttext.BorderStyle = BorderStyle.None;
            this.abouttext.Font = new Font("Microsoft Sans Serif", 12, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            this.abouttext.ForeColor = System.Drawing.Color.Black;
            this.abouttext.Location = new System.Drawing.Point(16, 250);
            this.abouttext.Name = "abouttext";
            this.abouttext.ReadOnly = true;
            this.abouttext.Size = new System.Drawing.Size(320, 90);
            this.abouttext.TabIndex = 1;
            this.abouttext.Text = "";
            this.abouttext.KeyDown += new KeyEventHandler(UserKeyPressed);

            //
            // abouticon
            //
            image.Location = new System.Drawing.Point(0, 0);
            image.Name = "image";
            image.Size = new System.Drawing.Size(350, 350);
            image.TabIndex = 0;
            image.TabStop = false;
            image.KeyDown += new KeyEventHandler(UserKeyPressed);

            // 
            // About
            // 
            this.ClientSize = new System.Drawing.Size(350, 350);
            this.Controls.Add(this.image);
            this.Controls.Add(this.abouttext);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About";
            this.ResumeLayout(false);
		}

        /// <summary>
		/// This method set the backround image and writes the version,
        /// build date, and copyright labels on it.
		/// </summary>
		private void AdjustComponent()
		{   
            this.image.Image = ResourceManager.About;
            this.image.Click += new EventHandler(this.HideForm);

            // Text pieces alternate with newlines, so the concatenation gives four lines with no
            // trailing newline; the version and build date are passed as arguments to their
            // resource lookups.
            String[] text = {ResourceManager.GetString("VERSION_TEXT", EnvironmentManager.Version), System.Environment.NewLine,  
                ResourceManager.GetString("BUILD_DATE_TEXT", EnvironmentManager.BuildDate), System.Environment.NewLine,
                ResourceManager.GetString("COPYRIGHT_EVRITRA_TEXT"), System.Environment.NewLine,
                ResourceManager.GetString("COPYRIGHT_IBM_TEXT")};
            this.abouttext.Text = String.Concat(text);
            this.abouttext.ForeColor = System.Drawing.Color.FromArgb(1, 1, 1);
            // The picture was added first and covers the whole 350x350 client area, so the text is
            // raised above it to stay visible.
            this.abouttext.BringToFront();
            this.Text = ResourceManager.ProductName;
        }

        /// <summary>
        /// EventHandler for the imageclicked event which cloeses the form
        /// </summary>
        private void HideForm(Object sender, EventArgs args)
        {
            this.Close();
        }

        protected override void Dispose( bool disposing )
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles key presses while focus is on a child control, where the form's OnKeyDown is not
        /// reached.
        /// </summary>
        private void UserKeyPressed(Object sender, KeyEventArgs args)
        {
            if(args.KeyCode.Equals(Keys.Escape))
                HideForm(sender, EventArgs.Empty);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape closes the form, but base.OnKeyDown still runs so KeyDown subscribers see the
            // key.
            if(e.KeyCode == Keys.Escape)
                this.Close();
            base.OnKeyDown(e);
        }
	}
}
