using System;
using System.IO;

namespace Rendavan.Service.Common.Util
{
	/// <summary>
	/// The log of SUService: each message goes to RendavanService.log in the temporary folder.
	/// </summary>
	public class ServiceLogger
	{
		private static ServiceLogger instance = null;
		private static readonly object sync = new object();
		private string fileName;

		private ServiceLogger()
		{
			fileName = Path.Combine(Path.GetTempPath(), "RendavanService.log");
		}

		/// <summary>
		/// The one logger of the service.
		/// </summary>
		public static ServiceLogger Instance
		{
			get
			{
				lock (sync)
				{
					if (instance == null)
						instance = new ServiceLogger();
					return instance;
				}
			}
		}

		/// <summary>
		/// Logs an information message.
		/// </summary>
		public void Info(string message)
		{
			Write("INFO", message, null);
		}

		/// <summary>
		/// Logs an error with the exception that caused it.
		/// </summary>
		public void Severe(string message, Exception e)
		{
			Write("SEVERE", message, e);
		}

		private void Write(string level, string message, Exception e)
		{
			Rendavan.Util.Log.RendavanLogger.Append(fileName, level, message, e);
		}
	}
}
