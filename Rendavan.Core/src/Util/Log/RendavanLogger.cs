using System;
using System.IO;
using Telrevex.Util.Log;

namespace Rendavan.Util.Log
{
	/// <summary>
	/// The product's logger: writes each message at or above its level to the log file.
	/// </summary>
	public class RendavanLogger : ILogger
	{
		private static RendavanLogger instance = null;
		private static readonly object sync = new object();
		private string fileName;
		private Level level;

		private RendavanLogger()
		{
			fileName = Path.Combine(Path.GetTempPath(), "Rendavan.log");
			level = Level.INFO;
		}

		/// <summary>
		/// The one logger.
		/// </summary>
		public static RendavanLogger Instance
		{
			get
			{
				lock (sync)
				{
					if (instance == null)
						instance = new RendavanLogger();
					return instance;
				}
			}
		}

		/// <summary>
		/// The logger handed to the library classes.
		/// </summary>
		public ILogger Logger
		{
			get { return this; }
		}

		/// <summary>
		/// Log file in use.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Takes the log file and level from the settings: a file name that is not rooted lies in
		/// the install folder; a level that is not a Level name leaves the level as it is.
		/// </summary>
		public void Configure(string file, string levelName)
		{
			lock (sync)
			{
				if (file != null && file.Trim() != "")
					fileName = Path.IsPathRooted(file) ? file : Rendavan.Environment.EnvironmentManager.InstallDirectory + file;
				try
				{
					level = (Level)Enum.Parse(typeof(Level), levelName, true);
				}
				catch (Exception)
				{
				}
			}
		}

		public void Finest(string message) { Write(Level.FINER, message, null); }
		public void Fine(string message) { Write(Level.FINE, message, null); }
		public void Fine(string message, Exception e) { Write(Level.FINE, message, e); }
		public void Info(string message) { Write(Level.INFO, message, null); }
		public void Info(string message, Exception e) { Write(Level.INFO, message, e); }
		public void Warning(string message) { Write(Level.WARNING, message, null); }
		public void Warning(string message, Exception e) { Write(Level.WARNING, message, e); }
		public void Severe(string message) { Write(Level.SEVERE, message, null); }
		public void Severe(string message, Exception e) { Write(Level.SEVERE, message, e); }

		public void Log(Level l, string message) { Write(l, message, null); }
		public void Log(Level l, string message, Exception e) { Write(l, message, e); }
		public void Log(LoggingLevel l, string message) { Write(ToLevel(l), message, null); }
		public void Log(LoggingLevel l, string message, Exception e) { Write(ToLevel(l), message, e); }

		private static Level ToLevel(LoggingLevel l)
		{
			return l == LoggingLevel.ERROR ? Level.ERROR : (l == LoggingLevel.INFO ? Level.INFO : Level.FINE);
		}

		private void Write(Level l, string message, Exception e)
		{
			if (l >= level)
				Append(fileName, l.ToString(), message, e);
		}

		/// <summary>
		/// Appends one dated line (and the exception, if any) to a log file; a file that cannot be
		/// written is skipped.
		/// </summary>
		internal static void Append(string fileName, string level, string message, Exception e)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message
				+ (e == null ? "" : System.Environment.NewLine + e);
			lock (sync)
			{
				try
				{
					File.AppendAllText(fileName, line + System.Environment.NewLine);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}
	}
}
