using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Modal message boxes: information, error and warning boxes with OK, questions with Yes and
	/// No, each with an optional "do not show again" box. One box is open at a time.
	/// </summary>
	public class Messages
	{
		public enum MessageType
		{
			INFORMATION, ERROR, QUESTION, WARNING
		}

		/// <summary>
		/// ACCEPT for OK or Yes, DONOTSHOW for OK or Yes with "do not show again" ticked, DECLINE for
		/// No or a box closed otherwise.
		/// </summary>
		public enum MessageChoice
		{
			ACCEPT, DECLINE, DONOTSHOW
		}

		private MessageForm form;

		/// <summary>
		/// True while a box is open.
		/// </summary>
		public bool Visible
		{
			get { return form != null; }
		}

		/// <summary>
		/// Shows the box and waits for the user's choice.
		/// </summary>
		public MessageChoice ShowMessage(string message, string title, string masthead, MessageType type, bool allowDoNotShow, IWin32Window owner)
		{
			MessageForm f = new MessageForm(message, title, masthead, type, allowDoNotShow);
			form = f;
			try
			{
				f.ShowDialog(owner);
			}
			finally
			{
				form = null;
				f.Dispose();
			}
			return f.Choice;
		}

		/// <summary>
		/// Closes the open box, if any, from any thread; the box then returns DECLINE.
		/// </summary>
		public void HideMessage()
		{
			MessageForm f = form;
			if(f != null)
				f.CloseFromAnyThread();
		}

		/// <summary>
		/// Shows a box without an owner, also before the language files are loaded.
		/// </summary>
		public static MessageChoice ShowStaticMessage(string message, string title, string masthead, MessageType type, bool allowDoNotShow)
		{
			return new Messages().ShowMessage(message, title, masthead, type, allowDoNotShow, null);
		}

		/// <summary>
		/// The translated text of the key, or the English one while no language files are loaded.
		/// </summary>
		internal static string GetText(string key, string english)
		{
			try
			{
				return ResourceManager.GetString(key);
			}
			catch(Exception)
			{
				return english;
			}
		}

		private class MessageForm : DialogForm
		{
			public MessageChoice Choice = MessageChoice.DECLINE;
			private SUCheckBox donotshow;
			private bool closerequested;

			public MessageForm(string message, string title, string masthead, MessageType type, bool allowDoNotShow) : base(title, masthead)
			{
				Icon icon = SystemIcons.Information;
				if(type == MessageType.ERROR) icon = SystemIcons.Error;
				else if(type == MessageType.QUESTION) icon = SystemIcons.Question;
				else if(type == MessageType.WARNING) icon = SystemIcons.Warning;
				PictureBox picture = new PictureBox();
				picture.Image = icon.ToBitmap();
				picture.Size = new Size(32, 32);
				picture.Location = new Point(GAP, y);
				Controls.Add(picture);

				SULabel text = new SULabel();
				text.Text = message;
				text.Location = new Point(GAP + 44, y);
				text.Size = text.GetPreferredSize(new Size(ClientSize.Width - 2 * GAP - 44, 0));
				text.Height = Math.Max(text.Height, 32);
				Controls.Add(text);
				y += text.Height + GAP;

				if(allowDoNotShow)
				{
					donotshow = new SUCheckBox();
					donotshow.Text = GetText("DO_NOT_SHOW_AGAIN_TEXT", "Do not show this message again");
					AddRow(donotshow);
				}
				if(type == MessageType.QUESTION)
					AddButtons(new string[] { GetText("YES_TEXT", "Yes"), GetText("NO_TEXT", "No") }, new EventHandler(Accepted), null);
				else
					AddButtons(new string[] { GetText("OK_TEXT", "OK") }, new EventHandler(Accepted));
			}

			private void Accepted(object sender, EventArgs e)
			{
				Choice = (donotshow != null && donotshow.Checked) ? MessageChoice.DONOTSHOW : MessageChoice.ACCEPT;
				Close();
			}

			public void CloseFromAnyThread()
			{
				closerequested = true;
				if(IsHandleCreated)
					BeginInvoke(new MethodInvoker(Close));
			}

			protected override void OnShown(EventArgs e)
			{
				base.OnShown(e);
				if(closerequested)
					Close();
			}
		}
	}
}
