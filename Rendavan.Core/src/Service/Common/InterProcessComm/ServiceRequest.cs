using System;
using System.Collections;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.RegularExpressions;

namespace Rendavan.Service.Common.InterProcessComm
{
	/// <summary>
	/// One request to SUService, as it travels over the pipe; the answer is the exit code.
	/// </summary>
	public class ServiceRequest
	{
		/// <summary>
		/// Name of the pipe SUService listens on.
		/// </summary>
		public const string PIPE_NAME = "SUService";

		/// <summary>
		/// Time a client waits for the service to accept its connection, in milliseconds.
		/// </summary>
		private const int CONNECT_TIMEOUT = 3000;

		public RequestType Type = RequestType.COMMAND;
		/// <summary>Program to run, or the INF file.</summary>
		public string Command = "";
		/// <summary>Arguments of the program by the Windows rules, or the hardware or compatible ID.</summary>
		public string Arguments = "";
		/// <summary>Working directory of the program.</summary>
		public string Directory = "";
		/// <summary>Longest time the program may run in milliseconds; 0 waits for its end.</summary>
		public int Timeout = 0;

		public ServiceRequest(RequestType type, string directory, string command, string arguments)
		{
			Type = type;
			Directory = directory == null ? "" : directory;
			Command = command == null ? "" : command;
			Arguments = arguments == null ? "" : arguments;
		}

		/// <summary>
		/// Hands the request to SUService and waits for its answer. Throws when the service
		/// cannot be reached.
		/// </summary>
		/// <returns>The exit code of the command, or the INF install's result</returns>
		public int Send()
		{
			using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.InOut))
			{
				pipe.Connect(CONNECT_TIMEOUT);
				BinaryWriter writer = new BinaryWriter(pipe);
				writer.Write(Type.ToString());
				writer.Write(Directory);
				writer.Write(Command);
				writer.Write(Arguments);
				writer.Write(Timeout);
				writer.Flush();
				return new BinaryReader(pipe).ReadInt32();
			}
		}

		/// <summary>
		/// Reads a request that a client sent with Send.
		/// </summary>
		public static ServiceRequest Read(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			RequestType type = (RequestType) Enum.Parse(typeof(RequestType), reader.ReadString());
			ServiceRequest request = new ServiceRequest(type, reader.ReadString(), reader.ReadString(), reader.ReadString());
			request.Timeout = reader.ReadInt32();
			return request;
		}

		/// <summary>
		/// Quotes one argument by the Windows rules when it is empty or holds a space, a tab or a
		/// quote, so that SplitArguments gives it back whole.
		/// </summary>
		public static string QuoteArgument(string argument)
		{
			if (argument.Length > 0 && argument.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
				return argument;
			// Backslashes before a quote or at the end are doubled; each quote is escaped.
			string escaped = Regex.Replace(argument, "(\\\\*)\"", "$1$1\\\"");
			return "\"" + Regex.Replace(escaped, "(\\\\+)$", "$1$1") + "\"";
		}

		/// <summary>
		/// Splits a command line into arguments by the Windows rules: blanks separate arguments
		/// outside quotes, 2n backslashes before a quote give n and the quote opens or closes,
		/// 2n+1 give n and a literal quote, other backslashes are literal, and "" inside quotes
		/// is a literal quote.
		/// </summary>
		public static ArrayList SplitArguments(string line)
		{
			ArrayList arguments = new ArrayList();
			StringBuilder argument = new StringBuilder();
			bool quoted = false;
			bool started = false;
			int i = 0;
			while (i < line.Length)
			{
				char c = line[i];
				if (c == '\\')
				{
					int backslashes = 0;
					while (i < line.Length && line[i] == '\\')
					{
						backslashes++;
						i++;
					}
					if (i < line.Length && line[i] == '"')
					{
						argument.Append('\\', backslashes / 2);
						if (backslashes % 2 == 1)
						{
							argument.Append('"');
							i++;
						}
					}
					else
						argument.Append('\\', backslashes);
					started = true;
				}
				else if (c == '"')
				{
					if (quoted && i + 1 < line.Length && line[i + 1] == '"')
					{
						argument.Append('"');
						i++;
					}
					else
						quoted = !quoted;
					started = true;
					i++;
				}
				else if ((c == ' ' || c == '\t') && !quoted)
				{
					if (started)
						arguments.Add(argument.ToString());
					argument.Length = 0;
					started = false;
					i++;
				}
				else
				{
					argument.Append(c);
					started = true;
					i++;
				}
			}
			if (started)
				arguments.Add(argument.ToString());
			return arguments;
		}
	}
}
