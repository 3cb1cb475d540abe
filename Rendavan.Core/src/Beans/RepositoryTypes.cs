namespace Rendavan.Beans
{
	/// <summary>
	/// Repository Types
	/// </summary>
	public enum RepositoryTypes
	{
		UNKNOWN,		// invalid repository objects

		SUPPORTCENTER,	// download from http/ftp

		LOCAL,			// from local repository

		/// <summary>
		/// Update packages that came preloaded on the machine.
		/// </summary>
		PRELOAD
	}
}
