namespace Rendavan.Service.Common.InterProcessComm
{
	/// <summary>
	/// What SUService is asked to do.
	/// </summary>
	public enum RequestType
	{
		/// <summary>Run a program and answer with its exit code.</summary>
		COMMAND,
		/// <summary>Install a driver from an INF for a hardware ID; non-zero answers success.</summary>
		INF_HARDWARE_ID,
		/// <summary>Install a driver from an INF for a compatible ID; non-zero answers success.</summary>
		INF_COMPATIBLE_ID
	}
}
