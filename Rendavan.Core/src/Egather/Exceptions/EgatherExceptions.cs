using System;

namespace Rendavan.Egather.Exceptions
{
	/// <summary>
	/// Raised when the system data cannot be gathered; the base of the gathering errors below.
	/// </summary>
	public class EgatherException : Exception
	{
		public EgatherException()
		{
		}

		public EgatherException(string msg) : base(msg)
		{
		}

		public EgatherException(string msg, Exception inner) : base(msg, inner)
		{
		}
	}

	/// <summary>
	/// Raised on input/output errors while gathering system data.
	/// </summary>
	public class EgatherIOException : EgatherException
	{
		/// <summary>
		/// Takes no message and no inner exception.
		/// </summary>
		public EgatherIOException()
		{
		}

		/// <summary>
		/// Keeps the message for logs and callers.
		/// </summary>
		public EgatherIOException(string msg) : base(msg)
		{
		}

		/// <summary>
		/// Keeps the underlying cause as InnerException so its stack trace is not lost.
		/// </summary>
		public EgatherIOException(string msg, Exception inner) : base(msg, inner)
		{
		}
	}

	/// <summary>
	/// Raised on runtime errors while gathering system data.
	/// </summary>
	public class EgatherRuntimeException : EgatherException
	{
		public EgatherRuntimeException()
		{
		}

		public EgatherRuntimeException(string msg) : base(msg)
		{
		}

		public EgatherRuntimeException(string msg, Exception inner) : base(msg, inner)
		{
		}
	}

	/// <summary>
	/// Raised on general errors while gathering system data.
	/// </summary>
	public class EgatherGeneralException : EgatherException
	{
		public EgatherGeneralException()
		{
		}

		public EgatherGeneralException(string msg) : base(msg)
		{
		}

		public EgatherGeneralException(string msg, Exception inner) : base(msg, inner)
		{
		}
	}
}
