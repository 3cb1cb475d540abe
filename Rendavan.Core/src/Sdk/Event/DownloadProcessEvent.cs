using System;

namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of a download.
	/// </summary>
	public class DownloadProcessEvent : CommonProcessEvent
	{
		private long bytesDownloaded = 0;
		private long bytesRemainig = 0;
		private long totalBytesToDownload = 0;

		/// <summary>Bytes downloaded so far.</summary>
		public long BytesDownloaded
		{
			get { return bytesDownloaded; }
			set { bytesDownloaded = value; }
		}

		/// <summary>Bytes left to download.</summary>
		public long BytesRemainig
		{
			get { return bytesRemainig; }
			set { bytesRemainig = value; }
		}

		/// <summary>Bytes of all the files to download.</summary>
		public long TotalBytesToDownload
		{
			get { return totalBytesToDownload; }
			set { totalBytesToDownload = value; }
		}
	}
}
