// Stand-in for the maker's logging library (Telrevex.Util.Log), written from its callers.
using System;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// Levels of a log message, the union of the names the callers use.
	/// </summary>
	public enum Level
	{
		FINER, FINE, DEBUG, VERBOSE, INFO, WARN, WARNING, ERROR, SEVERE, CRITICAL
	}

	/// <summary>
	/// Levels of the help-center library's log messages.
	/// </summary>
	public enum LoggingLevel
	{
		PROCESS, INFO, ERROR
	}

	/// <summary>
	/// Logger handed to the library classes.
	/// </summary>
	public interface ILogger
	{
		void Log(Level level, string message);
		void Log(Level level, string message, Exception e);
		void Log(LoggingLevel level, string message);
		void Log(LoggingLevel level, string message, Exception e);
	}
}
