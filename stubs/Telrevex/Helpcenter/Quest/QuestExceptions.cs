// Stand-in for the maker's support-center client library (Telrevex.Helpcenter.Quest): the
// answers of the selection server that are not a list of descriptors, written from their callers.
using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// The selection server answered with a non-zero return code.
	/// </summary>
	public class ReturnCodeException : Exception
	{
		private int code;

		public ReturnCodeException(int code) : base("The selection server returned code " + code)
		{
			this.code = code;
		}

		/// <summary>
		/// The return code sent by the server.
		/// </summary>
		public int Code
		{
			get { return code; }
		}
	}

	/// <summary>
	/// The selection server is temporarily unavailable (HTTP 503).
	/// </summary>
	public class ServiceUnavailableException : Exception
	{
		private int time;

		public ServiceUnavailableException() : base("The selection server is temporarily unavailable.") {}

		/// <summary>
		/// Seconds to wait before asking again (the Retry-After header).
		/// </summary>
		public int Time
		{
			get { return time; }
			set { time = value; }
		}
	}

	/// <summary>
	/// The selection server moved to another address for good (HTTP 301).
	/// </summary>
	public class MovedPermanentlyException : Exception
	{
		private string url;

		public MovedPermanentlyException(string url) : base("The selection server moved permanently to " + url)
		{
			this.url = url;
		}

		/// <summary>
		/// The new address.
		/// </summary>
		public string Url
		{
			get { return url; }
		}
	}

	/// <summary>
	/// The selection server answers from another address this time (HTTP 302 or 307).
	/// </summary>
	public class MovedTemporarilyException : Exception
	{
		private string url;

		public MovedTemporarilyException(string url) : base("The selection server moved temporarily to " + url)
		{
			this.url = url;
		}

		/// <summary>
		/// The address to ask this time.
		/// </summary>
		public string Url
		{
			get { return url; }
		}
	}

	/// <summary>
	/// Nothing answers the selection request at the address (HTTP 404).
	/// </summary>
	public class NoResultsFoundException : Exception
	{
		public NoResultsFoundException(string msg) : base(msg) {}
	}

	/// <summary>
	/// The selection server gave an answer that the protocol does not define.
	/// </summary>
	public class UnknownException : Exception
	{
		public UnknownException(string msg) : base(msg) {}
	}
}
