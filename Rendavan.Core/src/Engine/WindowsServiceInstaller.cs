using System;
using Rendavan.Service.Common.InterProcessComm;
using Rendavan.Util.Log;

namespace Rendavan.Engine
{
	/// <summary>
	/// Runs commands and driver installs through SUService, which has the rights to do them.
	/// Never throws: when the service cannot be reached the result is an error code.
	/// </summary>
	public class WindowsServiceInstaller
	{
		/// <summary>
		/// Result of ExecuteCommand when the service cannot be reached.
		/// </summary>
		public const int SERVICE_ERROR = -1;

		private WindowsServiceInstaller()
		{
		}

		/// <summary>
		/// Runs a command through the service and waits for its end.
		/// </summary>
		/// <param name="directory">Working directory of the command</param>
		/// <param name="command">Program to run, looked for in the working directory first</param>
		/// <param name="arguments">Arguments by the Windows rules; may be null</param>
		/// <returns>The command's exit code, or SERVICE_ERROR</returns>
		public static int ExecuteCommand(string directory, string command, string arguments)
		{
			return Send(new ServiceRequest(RequestType.COMMAND, directory, command, arguments), SERVICE_ERROR);
		}

		/// <summary>
		/// Installs the driver of an INF for the devices with the given hardware ID.
		/// </summary>
		/// <returns>Non-zero when the driver was installed, 0 otherwise</returns>
		public static int ExecuteInf(string directory, string inf, string hardwareId)
		{
			return Send(new ServiceRequest(RequestType.INF_HARDWARE_ID, directory, inf, hardwareId), 0);
		}

		/// <summary>
		/// Installs the driver of an INF for the devices with the given compatible ID.
		/// </summary>
		/// <returns>Non-zero when the driver was installed, 0 otherwise</returns>
		public static int ExecuteInfByCompatibleID(string directory, string inf, string id)
		{
			return Send(new ServiceRequest(RequestType.INF_COMPATIBLE_ID, directory, inf, id), 0);
		}

		private static int Send(ServiceRequest request, int error)
		{
			try
			{
				return request.Send();
			}
			catch (Exception e)
			{
				RendavanLogger.Instance.Severe("SUService could not run " + request.Command, e);
				return error;
			}
		}
	}
}
