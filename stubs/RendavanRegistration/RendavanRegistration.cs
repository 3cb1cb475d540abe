// Stand-in for the vendor's registration tool (RendavanRegistration.exe), which the registration
// billboard starts from <install folder>/RendavanRegistration/ and waits for. No registration
// service exists here: it shows a window saying so, appends its start to RendavanRegistration.log
// in the temp folder ($TMPDIR, else /tmp) and exits when closed.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RendavanRegistration
{
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			File.AppendAllText(Path.Combine(Path.GetTempPath(), "RendavanRegistration.log"), "RendavanRegistration started at " + DateTime.Now + System.Environment.NewLine);
			Form form = new Form();
			form.Text = "Registration";
			form.ClientSize = new Size(360, 110);
			Label label = new Label();
			label.Text = "Registration with the vendor is not available on this machine.";
			label.Bounds = new Rectangle(12, 12, 336, 40);
			Button close = new Button();
			close.Text = "Close";
			close.Bounds = new Rectangle(264, 70, 84, 26);
			close.Click += delegate { form.Close(); };
			form.Controls.Add(label);
			form.Controls.Add(close);
			Application.Run(form);
		}
	}
}
