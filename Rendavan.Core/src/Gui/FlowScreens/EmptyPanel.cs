using System;
using System.Windows.Forms;
using System.Drawing;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens {
    /// <summary>
    /// The EmptyPanel is used when there is no software to be installed, or
    /// no history to view. It has a simple bold message indicating that
    /// fact to the user.
    /// </summary>
    public class EmptyPanel : Panel, FocusScreen {
        private SULabel message;

        private RendavanLogger logger = RendavanLogger.Instance;

        /// <summary>
        /// Constructor. Call various Initializing methods to construct
        /// the page.
        /// </summary>
        public EmptyPanel() {
            this.InitializeComponent();
            this.AdjustComponent();
        }

        //overload constructor purely for panels clothed in warning temporarily
        public EmptyPanel(string m) {
            // The text is set before AdjustComponent so the first ArrangeItems call lays out the
            // given message; the default constructor keeps the no-history text.
            this.InitializeComponent();
            this.message.Text = m;
            this.AdjustComponent();
        }


        /// <summary>
        /// This method is creating the message label and adding
        /// it to the panel.
        /// </summary>
        private void InitializeComponent() {
            this.message = new SULabel();
            this.SuspendLayout();

            // 
            // Message
            // 
            this.message.Location = new System.Drawing.Point(21, 25);
            this.message.Name = "message";
            this.message.Size = new System.Drawing.Size(408, 23);
            this.message.TabIndex = 0;
            this.message.Text = "There is no installation history to view.";

            // 
            // EmptyPanel
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.message);
            this.Name = "Rendavan";
            this.Size = new System.Drawing.Size(505, 404);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// This method sets the message font to bold, arranges the message
        /// and adds the event handler for resizing the panel.
        /// </summary>
        private void AdjustComponent() {
            this.message.Font = Tools.BoldFont;
            this.ArrangeItems();

            // Hooked after the first ArrangeItems, so later resizes keep the label width in step
            // with the panel.
            this.SizeChanged += new EventHandler(this.AdjustSize);
        }

        /// <summary>
        /// Eventhandler which calls the arrangeitems method when the entire panel is resized
        /// </summary>
        private void AdjustSize(Object sender, EventArgs args) {
            this.ArrangeItems();
        }

        /// <summary>
        /// This method sets the width and the location of the message label.
        /// </summary>
        private void ArrangeItems() {
            // The width follows the panel with a 31-pixel margin, e.g. 505 - 31 = 474 at the
            // initial size.
            this.message.Width = this.Width - 31;
            Tools.ArrangeItem(this.message, 25, 0);
        }

        /// <summary>
        /// Custom property which allows us to change messages to indicate 
        /// things like no history or no updates.
        /// </summary>
        public String Message {
            set {
                this.message.Text = value;
                // Re-arranged on every change so the new text is placed the same way as at
                // construction.
                this.ArrangeItems();
            }
        }

        /// <summary>
        /// Allows the screen to do what it needs to do to be in the "focused" state.
        /// </summary>
        public void SetFocusScreen() {
        }

        public void SetActions(EventHandler[] eh) { }
    }
}
