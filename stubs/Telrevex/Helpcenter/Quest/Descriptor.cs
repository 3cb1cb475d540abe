// Stand-in for the maker's support-center client library (Telrevex.Helpcenter.Quest), written
// from its callers: one package descriptor found by a search.
namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// A package descriptor file: where it is, its name and its size in bytes. The selection
	/// server gives an absolute https Url; a local repository index gives a path relative to the
	/// repository root, starting with a backslash.
	/// </summary>
	public class Descriptor
	{
		private string url;
		private string fileName;
		private long size;

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public long Size
		{
			get { return size; }
			set { size = value; }
		}
	}
}
