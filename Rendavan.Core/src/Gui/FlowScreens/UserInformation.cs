using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Shows the system information sent to the Support Center (machine type and model, operating
	/// system and its language) and, when asked, prompts for the machine type and model: Send,
	/// Do not send, and "do not show again" with Send.
	/// </summary>
	public class UserInformation : DialogForm
	{
		public enum Choice
		{
			SEND, DONOTSEND, NEVERSHOW
		}

		private static bool promptmtm;
		private static string mtmprompted = "";

		private Choice choice = Choice.DONOTSEND;
		private SUCheckBox donotshow;
		private UserInfoTextBox mtm;

		private UserInformation(SystemProperties props, string title) : base(ResourceManager.ProductName, title)
		{
			SULabel heading = new SULabel();
			heading.Text = ResourceManager.GetString("USER_INFORMATION_HEADING_TEXT");
			AddRow(heading);
			if(promptmtm)
			{
				mtm = new UserInfoTextBox();
				mtm.Text = ResourceManager.GetString("MTM_PROMPT_TEXT");
				mtm.MTMText = props.Mtm;
				AddRow(mtm, 30);
			}
			else
				AddItem("MTM_TEXT", props.Mtm);
			AddItem("OS_TEXT", props.Os);
			AddItem("OS_LANGUAGE_TEXT", props.OsLanguage);
			donotshow = new SUCheckBox();
			donotshow.Text = ResourceManager.GetString("DO_NOT_SHOW_AGAIN_TEXT");
			AddRow(donotshow);
			AddButtons(new string[] { ResourceManager.GetString("SEND_TEXT"), ResourceManager.GetString("DO_NOT_SEND_TEXT") }, new EventHandler(Send), null);
		}

		private void AddItem(string key, string value)
		{
			UserInfoItem item = new UserInfoItem();
			item.Text = ResourceManager.GetString(key);
			item.DescriptionText = value;
			AddRow(item, 30);
		}

		private void Send(object sender, EventArgs e)
		{
			if(mtm != null)
				mtmprompted = mtm.MTMText.Trim();
			choice = donotshow.Checked ? Choice.NEVERSHOW : Choice.SEND;
			Close();
		}

		/// <summary>
		/// Whether the next dialog prompts for the machine type and model.
		/// </summary>
		public static bool PromptMTM
		{
			set { promptmtm = value; }
		}

		/// <summary>
		/// The machine type and model entered in the last dialog that prompted for it.
		/// </summary>
		public static string MTMPrompted
		{
			get { return mtmprompted; }
		}

		/// <summary>
		/// Shows the information and waits for the user's choice.
		/// </summary>
		public static Choice ShowUserInformation(SystemProperties props, string title, IWin32Window owner)
		{
			using(UserInformation dialog = new UserInformation(props, title))
			{
				dialog.ShowDialog(owner);
				return dialog.choice;
			}
		}
	}
}
