/*
 * Builds a clickable navigation entry from a UserControl that holds an image label and a text
 * label. Clicks on either label, and Enter or Space key presses, are raised as a Click on the
 * control itself, so callers subscribe only to the NavigationItem's Click. The control and both
 * labels share the mouse enter and leave handlers, which bold the text while the pointer is over
 * it when hover bolding is on; the bold field keeps the lasting setting. OnPaint uses the tracked
 * focus state to draw or erase a focus rectangle inside the client area.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Rendavan.Gui;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	public class NavigationItem : System.Windows.Forms.UserControl
	{
        private SULabel textlabel;
        private SULabel imagelabel;

        private Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;

        /// <summary>
        /// Lasting bold setting; while hovering, the font can be bold even though this stays false.
        /// </summary>
        private bool bold = false;
        /// <summary>
        /// Set by OnGotFocus and OnLostFocus and read only by OnPaint.
        /// </summary>
        private bool hasfocus = false;
        private bool drawfocus = true;
        private bool boldonmousehover = false;

        public enum ItemImage { BULLET, HELP, EXPAND, COLLAPSE };

		public NavigationItem()
		{

            logger.Fine("Creating Navigation Item");

            // This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // Must run after InitializeComponent, because it attaches handlers to the labels
            // created there.
            AdjustComponent();		
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.imagelabel = new SULabel();
            this.textlabel = new SULabel();
            this.SuspendLayout();
            // 
            // imagelabel
            // 
            this.imagelabel.Anchor = AnchorStyles.Left;
            this.imagelabel.BackColor = System.Drawing.Color.Transparent;
            this.imagelabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.imagelabel.Location = new System.Drawing.Point(0, 7);
            this.imagelabel.Name = "imagelabel";
            this.imagelabel.Size = new System.Drawing.Size(16, 16);
            this.imagelabel.TabIndex = 0;
            this.imagelabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // textlabel
            // 
            this.textlabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
                | AnchorStyles.Left) 
                | AnchorStyles.Right));
            this.textlabel.Location = new System.Drawing.Point(20, 0);
            this.textlabel.Name = "textlabel";
            this.textlabel.Size = new System.Drawing.Size(100, 30);
            this.textlabel.TabIndex = 1;
            this.textlabel.Text = "Navigation Item";
            this.textlabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // NavigationItem
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.textlabel);
            this.Controls.Add(this.imagelabel);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Name = "NavigationItem";
            this.Size = new System.Drawing.Size(120, 30);
            this.ResumeLayout(false);

        }
        #endregion

        private void AdjustComponent()
        {
            logger.Fine("Adjusting Navigation Item");
            
            this.AccessibleRole = AccessibleRole.Link;
            // Same image as SelectedImage BULLET, so a new item shows a bullet by default.
            imagelabel.Image = ResourceManager.Bullet;

            this.MouseEnter += new EventHandler(MouseIn);
            this.MouseLeave += new EventHandler(MouseOut);

            // The labels cover most of the control and receive their own mouse and click events,
            // so the same handlers are attached to each label as well as to the control.
            textlabel.MouseEnter += new EventHandler(MouseIn);
            textlabel.MouseLeave += new EventHandler(MouseOut);
            textlabel.Click += new EventHandler(UserClick);

            imagelabel.MouseEnter += new EventHandler(MouseIn);
            imagelabel.MouseLeave += new EventHandler(MouseOut);
            imagelabel.Click += new EventHandler(UserClick);

            this.KeyDown += new KeyEventHandler(KeyWasPressed);
        }

        private void UserClick(object sender, System.EventArgs args)
        {
            // A disabled item ignores clicks; focusing first makes OnPaint draw the focus
            // rectangle.
            if(this.Enabled)
            {
                this.Focus();
                // Raises this control's Click, passing on the label's event args.
                this.InvokeOnClick(this, args); 
            }
        }

        private void KeyWasPressed(object sender, KeyEventArgs args)
        {
            // KeyData includes modifier keys, so Shift+Enter or Ctrl+Space does not match.
            if (args.KeyData == Keys.Enter || args.KeyData == Keys.Space)
                this.InvokeOnClick(this, EventArgs.Empty);
        }

        private void MouseIn(object sender, EventArgs e)
        {
            if (boldonmousehover)
            {
                // Example: with bold false, hovering sets the font bold through the Bold setter,
                // then resets the field to false so MouseOut's Bold = bold restores the plain
                // font. If bold was already true, the text stays bold after leaving.
                if (!bold) 
                {
                    Bold = true;
                    bold = false;
                }
                else
                    Bold = true;
            }
        }

        private void MouseOut(object sender, EventArgs e)
        {
            if (boldonmousehover)
                Bold = bold;
        }

        /// <summary>
        /// Font is delegated to the text label, so the control's own font is not changed.
        /// </summary>
        public override System.Drawing.Font Font
        {
            get
            {
                return textlabel.Font;
            }
            set
            {
                textlabel.Font = value;
            }
        }

        [Category("Altalix Custom Properties"),
        DefaultValue(false),
        Description("Sets whether this component's text should be displayed bold or not.")]
        public bool Bold
        {
            get
            {
                return bold;
            }
            set
            {
                // Replaces the label font with the shared Tools fonts, discarding any font set
                // earlier through Font.
                bold = value;
                if (bold)
                    textlabel.Font = Tools.BoldFont;
                else textlabel.Font = Tools.PlainFont;
            }
        }

        [Category("Altalix Custom Properties"),
        DefaultValue("NavigationItem"),
        Description("Sets the text for this navigation item.")]
        public override string Text
        {
            get
            {
                return textlabel.Text;
            }
            set
            {
                textlabel.Text = value;
                // Keeps the accessible name equal to the visible text, which is read out along
                // with the Link role.
                this.AccessibleName = value;
            }
        }

        [Category("Altalix Custom Properties"),
        Description("Sets the image to be displayed by this component.")]
        public ItemImage SelectedImage
        {
            // Write-only. A value outside the four cases leaves image null, which clears the icon.
            set
            {
                Image image = null;
                switch(value)
                {
                    case ItemImage.BULLET:
                        image = ResourceManager.Bullet;
                        break;
                    case ItemImage.HELP:
                        image = ResourceManager.Help;
                        break;
                    case ItemImage.EXPAND:
                        image = ResourceManager.Expand;
                        break;
                    case ItemImage.COLLAPSE:
                        image = ResourceManager.Collapse;
                        break;
                }
                imagelabel.Image = image;
            }
        }

        [Category("Altalix Custom Properties"),
        DefaultValue(true),
        Description("Sets whether this component should display a focus rectangle or not.")]
        public bool DrawFocus
        {
            get
            {
                return drawfocus;
            }
            set
            {
                // Only OnPaint reads this, and nothing invalidates here, so a change shows on the
                // next repaint.
                drawfocus = value;
            }
        }

        [Category("Altalix Custom Properties"),
        DefaultValue(false),
        Description("Sets whether this component should get bold on mouse hover or not.")]
        public bool BoldOnMouseHover
        {
            get
            {
                return boldonmousehover;
            }
            set
            {
                boldonmousehover = value;
            }
        }

        [Category("Altalix Custom Properties"),
        DefaultValue(typeof(System.Windows.Forms.Cursor)),
        Description("Sets whether this component's text should be displayed bold or not")]
        public System.Windows.Forms.Cursor CursorType
        {
            get
            {
                return this.Cursor;
            }
            set
            {
                // imagelabel gets its own Cursor in InitializeComponent, so both labels are set
                // explicitly rather than only this.Cursor.
                textlabel.Cursor = value;
                imagelabel.Cursor = value;
                this.Cursor = value;
            }
        }

        [Category("Altalix Custom Properties"),
        DefaultValue(true),
        Description("Sets whether this component should be displayed and enabled, or not")]
        public bool ShowEnabled
        {
            set
            {
                // Write-only; hides and disables together, so a hidden item also stops reacting to
                // clicks.
                this.Enabled = value;
                this.Visible = value;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            hasfocus = true;
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            hasfocus = false;
            base.OnLostFocus(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            // Forces a repaint so OnPaint can draw or erase the focus rectangle.
            this.Invalidate();
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            this.Invalidate();
            base.OnLeave(e);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            if(drawfocus)
            {
                System.Drawing.Rectangle bounds = this.ClientRectangle;
                // Shrinks the rectangle by 2 pixels on each side: for a 120x30 control it starts
                // at (2,2) and is 116x26.
                bounds.Inflate(-2,-2);

                if(hasfocus)
                    ControlPaint.DrawFocusRectangle(e.Graphics, bounds);
                else
                {
                    // When unfocused, draws over any earlier focus rectangle in the background
                    // colour to erase it.
                    Pen pen = new Pen(this.BackColor, 1f);
                    e.Graphics.DrawRectangle(pen, bounds);
                    pen.Dispose();
                }
            }
        }
	}
}
