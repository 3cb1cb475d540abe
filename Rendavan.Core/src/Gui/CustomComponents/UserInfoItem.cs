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
    /// This is a custom Panel that shows an item label next to a description label.
    /// </summary>
    public class UserInfoItem : Panel
    {
        private SULabel descriptiontext;
        private SULabel itemtext;

        private RendavanLogger logger = RendavanLogger.Instance;
        private bool bold = false;

        /// <summary>
        /// Constructor. Call various Initializing methods to construct
        /// the page.
        /// </summary>
        public UserInfoItem()
        {
            logger.Fine("Creating UserInfoItem");
            this.InitializeComponent();
            this.AdjustComponent();
        }

        /// <summary>
        /// This method is creating different labels with custom coloring and adding
        /// them to the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.itemtext = new SULabel();
            this.descriptiontext = new SULabel();
            this.SuspendLayout();

            // 
            // itemtext
            // 
            this.itemtext.Dock = DockStyle.Left;
            this.itemtext.Location = new System.Drawing.Point(0, 0);
            this.itemtext.Name = "itemtext";
            this.itemtext.Size = new System.Drawing.Size(285, 30);
            this.itemtext.TabIndex = 0;
            this.itemtext.Text = "ItemText";
            this.itemtext.TextAlign = ContentAlignment.MiddleLeft;

            // 
            // descriptiontext
            // 
            this.descriptiontext.Dock = DockStyle.Right;
            this.descriptiontext.Location = new System.Drawing.Point(250, 0);
            this.descriptiontext.Name = "descriptiontext";
            this.descriptiontext.Size = new System.Drawing.Size(200, 30);
            this.descriptiontext.TabIndex = 1;
            this.descriptiontext.Text = "DescriptionText";
            this.descriptiontext.TextAlign = ContentAlignment.MiddleLeft;

            // 
            // UserInfoItem
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.descriptiontext);
            this.Controls.Add(this.itemtext);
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
            // Splits the row 60/40, dividing before multiplying. For a width of 450: 450 / 5 * 3 =
            // 270. The item label gets 255, leaving a 15-pixel gap. The description starts at 270
            // and is 270 / 3 * 2 = 180 wide, so the two parts fill the full 450.
            int steplocation = this.Size.Width / 5 * 3;
            this.itemtext.Size = new System.Drawing.Size(steplocation - 15, this.itemtext.Size.Height);
            this.descriptiontext.Location = new System.Drawing.Point(steplocation, 0);
            this.descriptiontext.Size = new System.Drawing.Size(steplocation / 3 * 2, this.descriptiontext.Size.Height);
        }

        #region Custom properties

        /// <summary>
        /// Overridden Text property. Returns and sets the text property
        /// of the step label.
        /// </summary>
        [Category("Morgan Custom Properties"), DefaultValue("ItemText"), Description("Sets this step's text.")]
        public override String Text
        {
            get { return this.itemtext.Text; }
            set { this.itemtext.Text = value; }
        }

        /// <summary>
        /// Gets and sets the status text of this step. 
        /// </summary>
        [Category("Morgan Custom Properties"), DefaultValue("DescriptionText"), Description("Sets this step's status text.")]
        public String DescriptionText
        {
            get { return this.descriptiontext.Text; }
            set { this.descriptiontext.Text = value; }
        }

        /// <summary>
        /// Gets and sets the value which determines if the step is in bold or not.
        /// </summary>
        [Category("Morgan Custom Properties"), DefaultValue(false), Description("Sets whether this component's text should be displayed bold or not.")]
        public bool Bold
        {
            get { return this.bold; }
            set
            {
                // The flag is kept so the getter can report it; the Font and BoldStatus setters
                // change fonts without touching it.
                this.bold = value;
                if (this.bold)
                {
                    this.itemtext.Font = Tools.BoldFont;
                    this.descriptiontext.Font = Tools.BoldFont;

                }
                else
                {
                    this.itemtext.Font = Tools.PlainFont;
                    this.descriptiontext.Font = Tools.PlainFont;
                }
            }
        }

        /// <summary>
        /// Sets whether the status will be displayed bold or not.
        /// </summary>
        [Category("Morgan Custom Properties"), DefaultValue(false), Description("Sets whether this component's status should be displayed bold or not.")]
        public bool BoldStatus
        {
            set
            {
                // Only the description changes here; the item label keeps whatever font it already
                // has.
                if (value)
                    this.descriptiontext.Font = Tools.BoldFont;
                else
                    this.descriptiontext.Font = Tools.PlainFont;
            }
        }

        /// <summary>
        /// Overridden Font property. Sets the font property for both labels.
        /// </summary>
        public override Font Font
        {
            get { return this.itemtext.Font; }
            set
            {
                // After this both labels share one font; the getter reads the item label's font.
                this.itemtext.Font = value;
                this.descriptiontext.Font = value;
            }
        }

        /// <summary>
        /// Gets only the width of the Step label.
        /// </summary>
        [Category("Morgan Custom Properties"), Description("Gets this step's width in pixels")]
        public int StepWidth
        {
            // Holds the width last set by AdjustSize, or 285 before any resize.
            get { return this.itemtext.Width; }
        }

        /// <summary>
        /// Gets only the width of the status label.
        /// </summary>
        [Category("Morgan Custom Properties"), Description("Gets this status' width in pixels")]
        public int StatusWidth
        {
            get { return this.descriptiontext.Width; }
        }

        #endregion // Custom properties

    }
}
