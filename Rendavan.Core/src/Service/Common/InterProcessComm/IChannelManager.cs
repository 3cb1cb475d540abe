namespace Rendavan.Service.Common.InterProcessComm
{
	/// <summary>
	/// A channel through which SUService takes requests from its clients.
	/// </summary>
	public interface IChannelManager
	{
		/// <summary>
		/// Opens the channel and starts answering requests.
		/// </summary>
		void Initialize();

		/// <summary>
		/// Closes the channel.
		/// </summary>
		void Stop();
	}
}
