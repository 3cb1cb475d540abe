// Stand-in for the exceptions of the maker's language-file library (Telrevex.Nls), written from
// their callers (Gui/GUIManager.cs catches both around NlsResources.Instance).
using System;

namespace Telrevex.Nls
{
	/// <summary>
	/// The language asked for has no language files.
	/// </summary>
	public class LanguageNotFoundException : Exception
	{
		public LanguageNotFoundException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// A language file exists but could not be read.
	/// </summary>
	public class ResourceNotLoadedException : Exception
	{
		public ResourceNotLoadedException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
