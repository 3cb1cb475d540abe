using System;
using System.Diagnostics;

using Rendavan.Util.Log;
using Rendavan.Egather.Exceptions;

namespace Rendavan.Egather {
	/// <summary>
	/// EgatherExecutor is responible for launching an eGatherer Process with the supplied parameters
	/// </summary>
	public class EgatherExecutor {
		private Rendavan.Util.Log.RendavanLogger rendavanLogger = Rendavan.Util.Log.RendavanLogger.Instance;
		
		private static readonly string rendavanDirectory = Rendavan.Environment.EnvironmentManager.InstallDirectory;
		private static readonly string installDirectory = Rendavan.Environment.EnvironmentManager.InstallDirectory;
		private static readonly string egatherPath = installDirectory + "egather" + System.IO.Path.DirectorySeparatorChar;

		/* Constants */
		private const string EGATHERFILE = "ia.exe";
		private const string EGATHERFILECOMPLETE = "sysreco";
		private const string EGATHERFILEMIN = "sysrecomin";

		private const string windowsService = "RendavanCommandLauncher.exe";

		private const string ACTION_PARAM 		= " /execute ";
		private const string DIRECTORY_PARAM	= " /directory ";
		private const string INSTALL_TYPE_PARAM = " /type COMMAND";
		private const string ARGS_PARAM			= " /arguments ";
		private const string TIMEOUT = " /timeout 300000"; //5 Minutes

		/// <summary>
		/// The output filename is quoted inside the argument string. RunAsWindowsService escapes
		/// those quotes again when it builds the launcher command line.
		/// </summary>
		private static readonly string egatherCompleteArgs = "-filename\"" + egatherPath + EGATHERFILECOMPLETE +"\" -silent -local"
                                                                + " -section SYSTEM_SUMMARY REGIONAL_SETTINGS SMBIOS_INFORMATION"
                                                                + " Firmware_Information Installed_Software SMBIOS_INFORMATION"
                                                                + " DEVICE_DRIVERS_AND_SERVICES IDE_DEVICE_INFORMATION DEVICE_MANAGER_SETTINGS"
                                                                + " -p device_manager enable_hardwareid";
		
		private static readonly string egatherMinimalArgs = "-filename\"" + egatherPath + EGATHERFILEMIN + "\" -probes REGIONAL_SETTINGS GATHERER_INFORMATION SYSTEM_SUMMARY -local";	

		/// <summary>
		/// This method launches a command through the command launcher service.
		/// </summary>
		/// <param name="directory"> Directory where the command is executed. </param>
		/// <param name="command"> Command to execute. </param>
		/// <param name="arguments"> Arguments to pass to the command. </param>
		/// <returns> Exit code of the launcher, or -1 if it could not be executed. </returns>
		private int RunAsWindowsService(string directory, string command, string arguments) {
			// Stays at 9 only if no exit code is read, and the catch returns -1 before then. The
			// value 9 is never actually returned.
			int resultCode = 9;

			try {
				// Each embedded quote becomes three quotes so that it survives as a literal quote
				// when the launcher parses its own arguments.
				directory = directory.Replace("\"", "\"\"\"" );
				command = command.Replace("\"", "\"\"\"" );
				arguments = arguments.Replace("\"", "\"\"\"" );
				

				Process proc = new Process();
				string cmdLine = rendavanDirectory+windowsService;

				// The command is not started directly. It runs through the launcher executable
				// with a 300000 ms limit.
				ProcessStartInfo procInfo = new ProcessStartInfo(cmdLine,ACTION_PARAM + command +ARGS_PARAM + arguments + DIRECTORY_PARAM + directory + INSTALL_TYPE_PARAM + TIMEOUT);
				procInfo.WindowStyle = ProcessWindowStyle.Hidden;
				procInfo.UseShellExecute = false;

				proc.StartInfo = procInfo;
                
				rendavanLogger.Info(proc.StartInfo.Arguments);


				rendavanLogger.Info("FileName Path: " + proc.StartInfo.FileName.ToString());
                
				proc.Start();

				// WaitForExit with no timeout blocks until the process ends. The loop only repeats
				// if HasExited still reads false.
				while(!proc.HasExited) {
					proc.WaitForExit();
				}

				resultCode = proc.ExitCode;
				proc.Close();

			} catch (Exception e) {
				rendavanLogger.Severe("Error executing command.", e);
				// The -1 return is mapped by ExecuteEgather to EgatherRuntimeException.
				return -1;
			}

			return resultCode;
		}
		
		/// <summary>
		/// This method executes a command with the given arguments.
		/// </summary>
		/// <param name="cmd"> Command to execute. </param>
		/// <param name="sArgs"> Arguments to pass to the command. </param>
		/// <returns> Exit code of the command. </returns>
		private int RunCmd(string cmd, string sArgs)
		{

			int returnCode = 9;

			try 
			{
				Process proc = new Process();

				ProcessStartInfo procInfo;
				if ((sArgs == null) || (sArgs == ""))
				{
					procInfo = new ProcessStartInfo(cmd);
				} else {
					procInfo = new ProcessStartInfo(cmd, sArgs);
				}


				procInfo.WindowStyle = ProcessWindowStyle.Normal;
				
				proc.StartInfo = procInfo;


				// The message contains a literal "{0}" and is not a format call.
				rendavanLogger.Info("\nFileName Path: {0}\n" + proc.StartInfo.FileName.ToString()); 
				proc.Start();
				while(!proc.HasExited)	
				{
					proc.WaitForExit();
				}
				
				returnCode = proc.ExitCode;
				proc.Close();
				
			}
			catch (Exception e) 
			{
				rendavanLogger.Warning("eGatherer recognition proccess was interrupted");
				rendavanLogger.Warning("Exception: {0}", e);
				return returnCode;
			}

			return returnCode;
		}
		
		/// <summary>
		/// This method executes an instance of ia.exe using -filename and -probes as parameters.
		/// </summary>
		/// <param name="fileOutput"> File where eGatherer is going to write. </param>
		/// <param name="args"> Arguments to pass to the Egather. </param>
		/// <returns> Class EgatherParser containing eGatherer data. </returns>
		private EgatherParser ExecuteEgather(string fileOutput, string args) {
			
			int returnCode = 9;
			// The exit code returned is the launcher's, not ia.exe's directly. 0 means success, 1
			// means an output file error, -1 means the launch failed, and anything else is a
			// general error.
			returnCode = RunAsWindowsService(egatherPath,EGATHERFILE,args);
			rendavanLogger.Info("RC eGatherer: " + returnCode + "");
			
			if (returnCode != 0)
			{
				if ( returnCode == 1 )
				{
					rendavanLogger.Severe("Failed to open or write the output file -> " + args);
					throw new EgatherIOException("Failed to open or write the output file");
				}
				else if (returnCode == -1) {
					rendavanLogger.Severe("Failed to execute TVIA program.");
					throw new EgatherRuntimeException("Failed to execute TVIA program");
				}
				else
				{
					rendavanLogger.Severe("Internal error " + returnCode + ", program abort.");
					throw new EgatherGeneralException("internal error " + returnCode + ", program abort()");
				}
			}

			// The parser reads the output file named here. It has to match the -filename in args
			// plus ".XML".
			return new EgatherParser(fileOutput);
		}

		/// <summary>
		/// Executes an instance of ia.exe using -filename and -probes as parameters.
		/// </summary>
		/// <returns> Class EgatherParser containing eGatherer data. </returns>

		public EgatherParser ExecuteEgatherComplete() {
			return ExecuteEgather(egatherPath + EGATHERFILECOMPLETE + ".XML", egatherCompleteArgs);
		}

		public EgatherParser ExecuteEgatherMinimal() {
			return ExecuteEgather(egatherPath + EGATHERFILEMIN + ".XML", egatherMinimalArgs);
		}
	}
}
