// Stand-in for the Windows help viewer (hh.exe), which HelpManager starts with "<help file>" or
// "<help file>::/<topic>.htm". It shows which help file and topic it was asked for, with the text
// of that topic when the file is an HTML file holding an element whose id is the topic, and
// appends "<help file>|<topic>" to HelpViewer.log in the temp folder ($TMPDIR, else /tmp).
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace HelpViewer
{
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string argument = String.Join(" ", args);
			int split = argument.IndexOf("::/");
			string file = split < 0 ? argument : argument.Substring(0, split);
			string topic = split < 0 ? "" : argument.Substring(split + 3);
			File.AppendAllText(Path.Combine(Path.GetTempPath(), "HelpViewer.log"), file + "|" + topic + System.Environment.NewLine);

			string text = "";
			try
			{
				string html = File.ReadAllText(file);
				Match m = Regex.Match(html, "id=\"" + Regex.Escape(topic == "" ? "Welcome.htm" : topic) + "\"[^>]*>(.*?)(?=<h2|</body>|$)", RegexOptions.Singleline);
				text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(m.Groups[1].Value, "</(h2|p|li)>", "\n"), "<[^>]*>", "")).Trim();
			}
			catch (Exception e)
			{
				text = e.Message;
			}

			Form form = new Form();
			form.Text = "Help";
			form.ClientSize = new Size(520, 320);
			TextBox box = new TextBox();
			box.Multiline = true;
			box.ReadOnly = true;
			box.Dock = DockStyle.Fill;
			box.Text = ("Help file: " + file + "\nTopic: " + (topic == "" ? "(contents)" : topic) + "\n\n" + text).Replace("\n", "\r\n");
			form.Controls.Add(box);
			Application.Run(form);
		}
	}
}
