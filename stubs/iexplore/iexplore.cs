// Stand-in for the web browser (iexplore.exe) that URLUtility.RunURL starts to open a link (the
// billboard's, an update's web page). No browser runs here: it shows the address it was asked to
// open and appends it to Browser.log in the temp folder ($TMPDIR, else /tmp).
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Browser
{
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string url = String.Join(" ", args);
			File.AppendAllText(Path.Combine(Path.GetTempPath(), "Browser.log"), url + System.Environment.NewLine);
			Form form = new Form();
			form.Text = "Web browser";
			form.ClientSize = new Size(480, 60);
			Label label = new Label();
			label.Text = "Open: " + url;
			label.Dock = DockStyle.Fill;
			form.Controls.Add(label);
			Application.Run(form);
		}
	}
}
