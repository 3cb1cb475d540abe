// Stand-in for the Windows task scheduler (schtasks.exe), which SchedulerManager calls to register
// the scheduled search. It runs nothing: it keeps each task as a text file
// <temp folder>/SchedulerTasks/<task name>.txt (the temp folder is $TMPDIR, else /tmp) holding its
// command and schedule, where a run can read it.
//   schtasks /Create [/F] /TN name /TR command /SC WEEKLY|MONTHLY /D day /ST HH:MM
//   schtasks /Delete [/F] /TN name
//   schtasks /Query /TN name      (prints the task)
// Exit code 0 on success, 1 for a missing task or bad arguments.
using System;
using System.Collections;
using System.IO;

namespace Schtasks
{
	public class Program
	{
		public static int Main(string[] args)
		{
			Hashtable options = new Hashtable();
			string verb = null;
			for (int i = 0; i < args.Length; i++)
			{
				string name = args[i].ToUpperInvariant();
				if (name == "/CREATE" || name == "/DELETE" || name == "/QUERY")
					verb = name;
				else if (name == "/F")
					options[name] = "";
				else if (name.StartsWith("/") && i + 1 < args.Length)
					options[name] = args[++i];
			}
			string task = (string)options["/TN"];
			if (verb == null || task == null)
			{
				Console.Error.WriteLine("schtasks: /Create, /Delete or /Query with /TN expected");
				return 1;
			}
			string folder = Path.Combine(Path.GetTempPath(), "SchedulerTasks");
			string file = Path.Combine(folder, task + ".txt");
			if (verb == "/CREATE")
			{
				Directory.CreateDirectory(folder);
				File.WriteAllText(file, "TaskName: " + task + "\nCommand: " + options["/TR"] + "\nSchedule: " + options["/SC"]
					+ "\nDay: " + options["/D"] + "\nStartTime: " + options["/ST"] + "\n");
				Console.WriteLine("SUCCESS: The scheduled task \"" + task + "\" has been created.");
				return 0;
			}
			if (!File.Exists(file))
			{
				Console.Error.WriteLine("ERROR: The task \"" + task + "\" does not exist.");
				return 1;
			}
			if (verb == "/DELETE")
			{
				File.Delete(file);
				Console.WriteLine("SUCCESS: The scheduled task \"" + task + "\" was deleted.");
			}
			else
				Console.Write(File.ReadAllText(file));
			return 0;
		}
	}
}
