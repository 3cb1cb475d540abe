using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using Rendavan.Service.Common.Util;

namespace Rendavan.Service.Common.InterProcessComm
{
	/// <summary>
	/// The named-pipe server of SUService: each client's request runs on its own thread and is
	/// answered with the exit code, so several clients may call at once.
	/// </summary>
	public class PipeManager : IChannelManager
	{
		/// <summary>
		/// Answer when the program cannot be started or runs past its timeout.
		/// </summary>
		public const int ERROR = -1;

		/// <summary>
		/// Install the driver even when it is not better than the one in use.
		/// </summary>
		private const uint INSTALLFLAG_FORCE = 0x1;

		private volatile bool running = false;
		private NamedPipeServerStream waiting = null;

		[DllImport("newdev.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern bool UpdateDriverForPlugAndPlayDevicesA(IntPtr hwndParent, string hardwareId, string fullInfPath, uint installFlags, out bool rebootRequired);

		public PipeManager()
		{
		}

		/// <summary>
		/// Opens the pipe and starts taking requests; throws when the pipe cannot be opened.
		/// </summary>
		public void Initialize()
		{
			waiting = NewPipe();
			running = true;
			Thread listener = new Thread(new ThreadStart(Listen));
			listener.IsBackground = true;
			listener.Start();
		}

		/// <summary>
		/// Stops taking requests; requests already running still get their answer.
		/// </summary>
		public void Stop()
		{
			running = false;
			if (waiting != null)
				waiting.Dispose();
		}

		private static NamedPipeServerStream NewPipe()
		{
			return new NamedPipeServerStream(ServiceRequest.PIPE_NAME, PipeDirection.InOut,
				NamedPipeServerStream.MaxAllowedServerInstances);
		}

		private void Listen()
		{
			while (running)
			{
				try
				{
					waiting.WaitForConnection();
					Thread answer = new Thread(new ParameterizedThreadStart(Answer));
					answer.IsBackground = true;
					answer.Start(waiting);
					waiting = NewPipe();
					if (!running)
						waiting.Dispose();
				}
				catch (Exception e)
				{
					if (running)
						ServiceLogger.Instance.Severe("Error waiting for a client", e);
					return;
				}
			}
		}

		private void Answer(object state)
		{
			NamedPipeServerStream pipe = (NamedPipeServerStream) state;
			try
			{
				ServiceRequest request = ServiceRequest.Read(pipe);
				int result = Execute(request);
				BinaryWriter writer = new BinaryWriter(pipe);
				writer.Write(result);
				writer.Flush();
			}
			catch (Exception e)
			{
				ServiceLogger.Instance.Severe("Error answering a client", e);
			}
			finally
			{
				pipe.Dispose();
			}
		}

		/// <summary>
		/// Runs one request.
		/// </summary>
		/// <returns>The program's exit code, or non-zero when a driver was installed</returns>
		private static int Execute(ServiceRequest request)
		{
			ServiceLogger.Instance.Info(request.Type + " " + request.Command + " " + request.Arguments + " in " + request.Directory);
			if (request.Type == RequestType.COMMAND)
				return RunCommand(request);
			bool reboot;
			uint flags = request.Type == RequestType.INF_COMPATIBLE_ID ? INSTALLFLAG_FORCE : 0;
			try
			{
				return UpdateDriverForPlugAndPlayDevicesA(IntPtr.Zero, request.Arguments, request.Command, flags, out reboot) ? 1 : 0;
			}
			catch (Exception e)
			{
				ServiceLogger.Instance.Severe("Error installing " + request.Command, e);
				return 0;
			}
		}

		private static int RunCommand(ServiceRequest request)
		{
			try
			{
				string directory = NativePath(request.Directory);
				ProcessStartInfo info = new ProcessStartInfo(NativePath(FindProgram(request.Command.Trim(), directory)), PassArguments(request.Arguments));
				info.UseShellExecute = false;
				info.CreateNoWindow = true;
				info.WindowStyle = ProcessWindowStyle.Hidden;
				if (System.IO.Directory.Exists(directory))
					info.WorkingDirectory = directory;
				using (Process process = Process.Start(info))
				{
					if (request.Timeout > 0 && !process.WaitForExit(request.Timeout))
					{
						process.Kill();
						ServiceLogger.Instance.Info(request.Command + " ran past " + request.Timeout + " ms and was ended");
						return ERROR;
					}
					process.WaitForExit();
					ServiceLogger.Instance.Info(request.Command + " exited with " + process.ExitCode);
					return process.ExitCode;
				}
			}
			catch (Exception e)
			{
				ServiceLogger.Instance.Severe("Error running " + request.Command, e);
				return ERROR;
			}
		}

		/// <summary>
		/// Looks for the program, with or without .exe, where Windows does: the working
		/// directory, the service's own folder, then the folders on PATH.
		/// </summary>
		private static string FindProgram(string command, string directory)
		{
			string path = System.Environment.GetEnvironmentVariable("PATH");
			string folders = directory + Path.PathSeparator + Path.GetDirectoryName(typeof(PipeManager).Assembly.Location)
				+ Path.PathSeparator + (path == null ? "" : path);
			foreach (string folder in folders.Split(Path.PathSeparator))
			{
				if (folder.Length == 0)
					continue;
				foreach (string name in new string[] { command, command + ".exe" })
				{
					string file = Path.Combine(folder, name);
					if (File.Exists(file))
						return file;
				}
			}
			return command;
		}

		/// <summary>
		/// On Unix a '\\' in a path is a separator only for the managed file calls (MONO_IOMAP), not
		/// for starting a process, so it becomes '/'.
		/// </summary>
		private static string NativePath(string path)
		{
			return System.Environment.OSVersion.Platform == PlatformID.Unix ? path.Replace('\\', '/') : path;
		}

		/// <summary>
		/// Mono on Unix splits the argument string by shell rules; each argument found by the
		/// Windows rules is then passed in single quotes so the program receives it unchanged.
		/// </summary>
		private static string PassArguments(string arguments)
		{
			if (System.Environment.OSVersion.Platform != PlatformID.Unix)
				return arguments;
			string passed = "";
			foreach (string argument in ServiceRequest.SplitArguments(arguments))
				passed += " '" + argument.Replace("'", "'\\''") + "'";
			return passed.Trim();
		}
	}
}
