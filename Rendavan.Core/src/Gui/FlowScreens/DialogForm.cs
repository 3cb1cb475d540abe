using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// The look of the program's modal dialogs: a heading line on top, rows of controls below it
	/// and a row of buttons at the bottom right.
	/// </summary>
	public class DialogForm : Form
	{
		protected const int GAP = 12;
		/// <summary>
		/// Where the next row goes.
		/// </summary>
		protected int y = GAP;

		public DialogForm(string title, string heading)
		{
			this.Text = title;
			this.Font = SystemInformation.MenuFont;
			this.BackColor = SystemColors.Window;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Icon = ResourceManager.Icon;
			this.ClientSize = new Size(460, 100);
			if(heading != null && heading.Length > 0)
			{
				SULabel label = new SULabel();
				label.Text = heading;
				label.Font = new Font(this.Font, FontStyle.Bold);
				label.BackColor = ResourceManager.MastheadBackColor;
				label.ForeColor = ResourceManager.MastheadForeColor;
				label.TextAlign = ContentAlignment.MiddleLeft;
				label.Padding = new Padding(GAP, 0, 0, 0);
				label.Bounds = new Rectangle(0, 0, ClientSize.Width, 30);
				label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				Controls.Add(label);
				y += label.Height;
			}
		}

		/// <summary>
		/// Adds the control across the dialog's width, as high as its text needs unless given a
		/// height.
		/// </summary>
		protected void AddRow(Control c, int height)
		{
			c.Location = new Point(GAP, y);
			c.Width = ClientSize.Width - 2 * GAP;
			c.Height = height > 0 ? height : c.GetPreferredSize(new Size(c.Width, 0)).Height;
			Controls.Add(c);
			y += c.Height + GAP / 2;
		}

		protected void AddRow(Control c)
		{
			AddRow(c, 0);
		}

		/// <summary>
		/// Adds the buttons from left to right at the bottom right and fits the dialog around
		/// them. A button with a null handler closes the dialog as Escape does.
		/// </summary>
		protected SUButton[] AddButtons(string[] texts, params EventHandler[] handlers)
		{
			SUButton[] buttons = new SUButton[texts.Length];
			y += GAP / 2;
			int x = ClientSize.Width - GAP;
			for(int i = texts.Length - 1; i >= 0; i--)
			{
				SUButton button = new SUButton();
				button.Text = texts[i];
				button.Size = new Size(Math.Max(85, button.GetPreferredSize(Size.Empty).Width + 20), 26);
				x -= button.Width;
				button.Location = new Point(x, y);
				x -= GAP / 2;
				if(handlers[i] != null)
					button.Click += handlers[i];
				else
				{
					button.DialogResult = DialogResult.Cancel;
					this.CancelButton = button;
				}
				Controls.Add(button);
				buttons[i] = button;
			}
			this.AcceptButton = buttons[0];
			this.ClientSize = new Size(ClientSize.Width, y + 26 + GAP);
			return buttons;
		}
	}
}
