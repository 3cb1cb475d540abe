using System.Collections;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// State shared by the processes of one engine run: each process reads its input from
	/// UpdateRequest and leaves its output in UpdateResponse.
	/// </summary>
	public class Session
	{
		/// <summary>
		/// Which files of an update the downloaders fetch.
		/// </summary>
		public enum State
		{
			CANDIDATE,
			APPLICABILITY,
			INSTALLATION,
			VIEW_LICENSE,
			VIEW_README
		}

		private IList updateRequest = null;
		private IList updateResponse = null;
		private IList deferredUpdates = null;
		private State sessionState = State.CANDIDATE;

		/// <summary>Updates handed to the next process.</summary>
		public IList UpdateRequest
		{
			get { return updateRequest; }
			set { updateRequest = value; }
		}

		/// <summary>Updates the last process produced.</summary>
		public IList UpdateResponse
		{
			get { return updateResponse; }
			set { updateResponse = value; }
		}

		/// <summary>Updates to download and defer in an install session.</summary>
		public IList DeferredUpdates
		{
			get { return deferredUpdates; }
			set { deferredUpdates = value; }
		}

		/// <summary>Stage of the session.</summary>
		public State SessionState
		{
			get { return sessionState; }
			set { sessionState = value; }
		}
	}
}
