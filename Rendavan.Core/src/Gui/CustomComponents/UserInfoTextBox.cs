using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Resources;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.CustomComponents
{
    /// <summary>
    /// This is a custom Panel that shows a description label next to a text box.
    /// </summary>
    public class UserInfoTextBox : Panel
    {
        private SULabel descriptionText;
        private SUTextBox mtmTextBox;

        private RendavanLogger logger = RendavanLogger.Instance;
        private bool bold = false;

        /// <summary>
        /// Constructor. Call various Initializing methods to construct
        /// the page.
        /// </summary>
        public UserInfoTextBox()
        {
            logger.Fine("Creating UserInfoTextBox");
            this.InitializeComponent();
            this.AdjustComponent();
        }

        /// <summary>
        /// This method is creating the label and the text box and adding
        /// them to the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.descriptionText = new SULabel();
            this.mtmTextBox = new SUTextBox();
            this.SuspendLayout();

            // 
            // descriptionText
            // 
            this.descriptionText.Dock = DockStyle.Left;
            this.descriptionText.Location = new System.Drawing.Point(0, 0);
            this.descriptionText.Name = "itemtext";
            this.descriptionText.Size = new System.Drawing.Size(285, 30);
            this.descriptionText.TabIndex = 0;
            this.descriptionText.Text = "DescriptionText";
            this.descriptionText.TextAlign = ContentAlignment.MiddleLeft;

            // 
            // mtmTextBox
            // 
            this.mtmTextBox.Dock = DockStyle.Right;
            this.mtmTextBox.Location = new System.Drawing.Point(250, 0);
            this.mtmTextBox.Name = "mtmTextBox";
            this.mtmTextBox.Size = new System.Drawing.Size(200, 30);
            this.mtmTextBox.TabIndex = 1;
            this.mtmTextBox.Text = "Mtm Text Box";
            this.mtmTextBox.TextAlign = HorizontalAlignment.Left;

            // 
            // UserInfoTextBox
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.descriptionText);
            this.Controls.Add(this.mtmTextBox);
            this.Name = "Step";
            this.Size = new System.Drawing.Size(450, 30);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// This method hooks up the resize handler and disables tab stopping.
        /// </summary>
        private void AdjustComponent()
        {
            logger.Fine("Adjusting UserInfoItem");

            // Hooked only after InitializeComponent has set the 450-pixel size, so the fixed 285
            // and 200 widths stay in place until the panel is first resized.
            this.SizeChanged += new EventHandler(this.AdjustSize);

            // The panel itself is skipped when tabbing.
            this.TabStop = false;
        }

        /// <summary>
        /// Eventhandler for changing the sizes of the step and the status
        /// when the page is resized.
        /// </summary>
        private void AdjustSize(Object sender, EventArgs args)
        {
            // Splits the row 60/40, dividing before multiplying. For a width of 500: 500 / 5 * 3 =
            // 300. The label gets 285, leaving a 15-pixel gap. The text box starts at 300 and is
            // 300 / 3 * 2 = 200 wide, so the two parts fill the full 500.
            int steplocation = this.Size.Width / 5 * 3;
            this.descriptionText.Size = new System.Drawing.Size(steplocation - 15, this.descriptionText.Size.Height);
            this.mtmTextBox.Location = new System.Drawing.Point(steplocation, 0);
            this.mtmTextBox.Size = new System.Drawing.Size(steplocation / 3 * 2, this.mtmTextBox.Size.Height);
        }

        #region Custom properties

        /// <summary>
        /// Overridden Text property. Returns and sets the text property
        /// of the description label.
        /// </summary>
        [Category("Quinn Custom Properties"), DefaultValue("DescriptionText"), Description("Sets this step's text.")]
        public override String Text
        {
            get { return this.descriptionText.Text; }
            set { this.descriptionText.Text = value; }
        }

        /// <summary>
        /// Gets and sets the text of the text box. 
        /// </summary>
        [Category("Quinn Custom Properties"), DefaultValue("Mtm Text Box"), Description("Sets this step's status text.")]
        public String MTMText
        {
            get { return this.mtmTextBox.Text; }
            set { this.mtmTextBox.Text = value; }
        }

        /// <summary>
        /// Gets and sets the value which determines if the label is in bold or not.
        /// </summary>
        [Category("Quinn Custom Properties"), DefaultValue(false), Description("Sets whether this component's text should be displayed bold or not.")]
        public bool Bold
        {
            get { return this.bold; }
            set
            {
                // The flag is kept for the getter; only the label's font changes, and the text box
                // keeps its own.
                this.bold = value;
                if (this.bold)
                {
                    this.descriptionText.Font = Tools.BoldFont;
                }
                else
                {
                    this.descriptionText.Font = Tools.PlainFont;
                }
            }
        }

        /// <summary>
        /// Sets whether the label will be displayed bold or not.
        /// </summary>
        [Category("Quinn Custom Properties"), DefaultValue(false), Description("Sets whether this component's status should be displayed bold or not.")]
        public bool BoldStatus
        {
            set
            {
                // Changes the same label as Bold does, but without updating the stored flag.
                if (value)
                    this.descriptionText.Font = Tools.BoldFont;
                else
                    this.descriptionText.Font = Tools.PlainFont;
            }
        }

        /// <summary>
        /// Overridden Font property. Sets the font property for the label
        /// and the text box.
        /// </summary>
        public override Font Font
        {
            get { return this.descriptionText.Font; }
            set
            {
                // Sets both the label and the text box; the getter returns only the label's font,
                // and the stored bold flag is left unchanged.
                this.descriptionText.Font = value;
                this.mtmTextBox.Font = value;
            }
        }

        /// <summary>
        /// Gets only the width of the description label.
        /// </summary>
        [Category("Quinn Custom Properties"), Description("Gets this step's width in pixels")]
        public int StepWidth
        {
            get { return this.descriptionText.Width; }
        }

        /// <summary>
        /// Gets only the width of the text box.
        /// </summary>
        [Category("Quinn Custom Properties"), Description("Gets this status' width in pixels")]
        public int StatusWidth
        {
            get { return this.mtmTextBox.Width; }
        }

        [Category("Quinn Custom Properties"), Description("Gets a reference to the text box")]
        public TextBox SUTextBox
        {
            // Hands out the inner text box itself, so callers can hook its events or change it
            // directly without going through this panel's properties.
            get { return this.mtmTextBox; }
        }

        #endregion // Custom properties

    }
}
