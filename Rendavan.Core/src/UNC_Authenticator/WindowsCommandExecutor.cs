/*
 * Runs a service command through WindowsServiceInstaller, passing the install directory, and
 * returns its result code, or -1111 if that call throws.
 */
using System;
using Rendavan.Engine;
using Rendavan.Environment;
using Telrevex.UNC_Authenticator;

namespace Rendavan.UNC_Authenticator
{

	public class WindowsCommandExecutor : Telrevex.UNC_Authenticator.IWindowsServiceCommandExecutor
	{
		public WindowsCommandExecutor()
		{
		}

		#region IWindowsServiceCommandExecutor Members

		public int ExecuteCommand(string cmd, string args)
		{
			int res = -1111;

			try	{
				res = WindowsServiceInstaller.ExecuteCommand(EnvironmentManager.InstallDirectory, cmd, args);
			}
			catch (Exception) {}

			return res;
		}

		#endregion
	}
}
