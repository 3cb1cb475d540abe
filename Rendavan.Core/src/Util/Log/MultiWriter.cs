using System;
using System.IO;

namespace Rendavan.Util.Log
{
	/// <summary>
	/// Writes each line to several files at once.
	/// </summary>
	public class MultiWriter
	{
		private StreamWriter[] writers;

		/// <summary>
		/// Opens every file, appending to it when append is true.
		/// </summary>
		public MultiWriter(string[] files, bool append)
		{
			writers = new StreamWriter[files.Length];
			for (int i = 0; i < files.Length; i++)
				writers[i] = new StreamWriter(files[i], append);
		}

		/// <summary>
		/// Writes the line to every file.
		/// </summary>
		public void WriteLine(string line)
		{
			foreach (StreamWriter writer in writers)
				writer.WriteLine(line);
		}

		/// <summary>
		/// Closes every file.
		/// </summary>
		public void Close()
		{
			foreach (StreamWriter writer in writers)
				writer.Close();
		}
	}
}
