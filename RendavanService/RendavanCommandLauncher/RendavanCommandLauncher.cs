using System;
using System.Collections;
using Rendavan.Service.Common.InterProcessComm;

namespace Rendavan.Service.CommandLauncher
{
	/// <summary>
	/// Hands one command to SUService and exits with its exit code:
	/// RendavanCommandLauncher /execute PROGRAM /arguments ... /directory DIR /type COMMAND [/timeout MS]
	/// The words after a switch up to the next switch make its value; any other word, even one
	/// starting with '/', belongs to the value.
	/// </summary>
	public class RendavanCommandLauncher
	{
		/// <summary>
		/// Exit code when the request cannot be handed to the service.
		/// </summary>
		private const int LAUNCH_ERROR = -1;

		private static readonly string[] SWITCHES = { "/execute", "/arguments", "/directory", "/type", "/timeout" };

		public static int Main(string[] args)
		{
			Hashtable values = new Hashtable();
			string option = null;
			foreach (string arg in args)
			{
				if (Array.IndexOf(SWITCHES, arg.ToLower()) >= 0)
				{
					option = arg.ToLower();
					values[option] = "";
				}
				else if (option != null)
				{
					// Each word of the arguments is quoted as needed, so the program gets it whole.
					string word = option == "/arguments" ? ServiceRequest.QuoteArgument(arg) : arg;
					string value = (string) values[option];
					values[option] = value.Length == 0 ? word : value + " " + word;
				}
			}
			if (values["/execute"] == null)
			{
				Console.Error.WriteLine("Usage: RendavanCommandLauncher /execute PROGRAM /arguments ... /directory DIR /type COMMAND [/timeout MS]");
				return LAUNCH_ERROR;
			}
			try
			{
				RequestType type = values["/type"] == null ? RequestType.COMMAND
					: (RequestType) Enum.Parse(typeof(RequestType), (string) values["/type"], true);
				ServiceRequest request = new ServiceRequest(type, (string) values["/directory"], (string) values["/execute"], (string) values["/arguments"]);
				if (values["/timeout"] != null)
					request.Timeout = int.Parse((string) values["/timeout"]);
				return request.Send();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return LAUNCH_ERROR;
			}
		}
	}
}
