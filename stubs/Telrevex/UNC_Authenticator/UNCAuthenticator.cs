// Stand-in for the maker's share access library (Telrevex.UNC_Authenticator), written from its
// callers: connects to a \\server\share with "net use" run through the caller's command executor,
// asking for credentials when told to. A path that is not a share, or that is already reachable,
// needs no connection.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Telrevex.Util.Log;

namespace Telrevex.UNC_Authenticator
{
	/// <summary>
	/// Connects to the share that holds a path before its files are read.
	/// </summary>
	public interface IUncAuthenticator
	{
		void Connect(string shareName);
		void Disconnect();
	}

	/// <summary>
	/// Runs a command with the rights it needs and returns its exit code.
	/// </summary>
	public interface IWindowsServiceCommandExecutor
	{
		int ExecuteCommand(string cmd, string args);
	}

	/// <summary>The share could not be connected, or the user cancelled.</summary>
	public class ConnectionFailureException : Exception
	{
		public ConnectionFailureException() : base() {}
		public ConnectionFailureException(string msg) : base(msg) {}
	}

	/// <summary>The credentials were refused as many times as allowed.</summary>
	public class MaxAttemptException : Exception
	{
		public MaxAttemptException(string msg) : base(msg) {}
	}

	/// <summary>No application id was given.</summary>
	public class NullReferenceApplicationIDException : Exception
	{
		public NullReferenceApplicationIDException(string msg) : base(msg) {}
	}

	/// <summary>No share name was given.</summary>
	public class NullReferenceShareNameException : Exception
	{
		public NullReferenceShareNameException(string msg) : base(msg) {}
	}

	/// <summary>
	/// Connection to one share.
	/// </summary>
	public class UNCAuthenticator
	{
		private string applicationId;
		private string shareName;
		private string connected = null;

		public Form Owner;
		public IWindowsServiceCommandExecutor CommandExecutor;
		public bool ShowDialog = false;
		public int MaxFail = 3;
		public Icon DialogIcon;
		public string DialogTitle = "";
		public string DialogHeading = "";
		public string DialogUser = "";
		public string DialogPassword = "";
		public string DialogSavePassword = "";
		public string DialogOk = "OK";
		public string DialogCancel = "Cancel";
		public ILogger Logger;
		public string InstallDirectory;

		public UNCAuthenticator(string applicationId, string shareName)
		{
			this.applicationId = applicationId;
			this.shareName = shareName;
		}

		/// <summary>
		/// Connects to the share of the path given at construction.
		/// </summary>
		public void Connect()
		{
			if(applicationId == null)
				throw new NullReferenceApplicationIDException("No application id");
			if(shareName == null)
				throw new NullReferenceShareNameException("No share name");
			string share = ShareOf(shareName);
			if(share == null || Directory.Exists(shareName))
				return;
			string user = null;
			string password = null;
			for(int attempt = 0; attempt < MaxFail; attempt++)
			{
				string args = "use " + share + (user == null ? "" : " " + password + " /user:" + user);
				int rc = (CommandExecutor == null) ? -1 : CommandExecutor.ExecuteCommand("net", args);
				Log("net use " + share + " returned " + rc);
				if(rc == 0)
				{
					connected = share;
					return;
				}
				if(!ShowDialog)
					throw new ConnectionFailureException("The share " + share + " could not be connected");
				if(!AskCredentials(share, ref user, ref password))
					throw new ConnectionFailureException("The connection to " + share + " was cancelled");
			}
			throw new MaxAttemptException("The share " + share + " refused " + MaxFail + " attempts");
		}

		/// <summary>
		/// Disconnects the share connected by Connect, if any.
		/// </summary>
		public void Disconnect()
		{
			if(connected == null)
				return;
			int rc = CommandExecutor.ExecuteCommand("net", "use " + connected + " /delete");
			connected = null;
			if(rc != 0)
				throw new ConnectionFailureException("The share could not be disconnected");
		}

		/// <summary>
		/// The \\server\share part of a path, or null when the path is not on a share.
		/// </summary>
		private static string ShareOf(string path)
		{
			if(!path.StartsWith(@"\\"))
				return null;
			string[] parts = path.Substring(2).Split('\\');
			return (parts.Length < 2) ? null : @"\\" + parts[0] + @"\" + parts[1];
		}

		private bool AskCredentials(string share, ref string user, ref string password)
		{
			Form form = new Form();
			form.Text = DialogTitle;
			form.Icon = DialogIcon;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ClientSize = new Size(320, 150);
			TextBox userBox = new TextBox();
			TextBox passwordBox = new TextBox();
			passwordBox.UseSystemPasswordChar = true;
			Button ok = new Button();
			Button cancel = new Button();
			ok.Text = DialogOk;
			ok.DialogResult = DialogResult.OK;
			cancel.Text = DialogCancel;
			cancel.DialogResult = DialogResult.Cancel;
			AddRow(form, new Label(), DialogHeading + " " + share, 10, 300);
			AddRow(form, new Label(), DialogUser, 45, 100);
			AddRow(form, userBox, user, 42, 190);
			AddRow(form, new Label(), DialogPassword, 75, 100);
			AddRow(form, passwordBox, "", 72, 190);
			AddRow(form, ok, DialogOk, 110, 80);
			AddRow(form, cancel, DialogCancel, 110, 80);
			userBox.Left = passwordBox.Left = 120;
			cancel.Left = 220;
			form.AcceptButton = ok;
			form.CancelButton = cancel;
			bool accepted = form.ShowDialog(Owner) == DialogResult.OK;
			user = userBox.Text;
			password = passwordBox.Text;
			form.Dispose();
			return accepted;
		}

		private static void AddRow(Form form, Control control, string text, int top, int width)
		{
			control.Text = text;
			control.SetBounds(10, top, width, 23);
			form.Controls.Add(control);
		}

		private void Log(string message)
		{
			if(Logger != null)
				Logger.Log(Level.INFO, message);
		}
	}
}
