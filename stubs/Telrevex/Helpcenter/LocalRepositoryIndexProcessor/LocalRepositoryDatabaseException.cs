// Stand-in for the maker's local repository library (Telrevex.Helpcenter.LocalRepositoryIndexProcessor):
// the error of a missing repository or an unreadable index, written from its callers.
using System;

namespace Telrevex.Helpcenter.LocalRepositoryIndexProcessor
{
	/// <summary>
	/// The local repository is missing or its index cannot be read.
	/// </summary>
	public class LocalRepositoryDatabaseException : Exception
	{
		public LocalRepositoryDatabaseException(string msg) : base(msg) {}
		public LocalRepositoryDatabaseException(string msg, Exception inner) : base(msg, inner) {}
	}
}
