using System;
using Rendavan.Beans;
using Rendavan.Nls;
using Rendavan.Util.Log;
using System.Windows.Forms;
using Rendavan.Environment;
using Rendavan.Coreq;
using Telrevex.FileDownloader;

namespace Rendavan.Coreq
{
	/// <summary>
	/// Template for update processors: the public entry point validates the input, then delegates
	/// to the subclass.
	/// </summary>
	public abstract class AbstractUpdateProcessor
	{
		/// <summary>
		/// Processing performed by each concrete extension of this abstract processor.
		/// </summary>
		/// <param name="updates">An array of updates to validate.</param>
		/// <returns>An array of validated updates.</returns>
		protected abstract Update[] ProcessUpdatesImplementation(Update[] updates);

		/// <summary>
		/// Validate that all necessary parameters have been passed to the processor.
		/// </summary>
		/// <param name="updates">An array of updates to validate.</param>
		private void ValidateArguments(Update[] updates)
		{
			// A null array is rejected here, so implementations never receive null. An empty array
			// is passed through.
			if(updates == null)
			{
				throw new NullReferenceException("Updates cannot be null");
			}
		}

		/// <summary>
		/// Validates that all necessary parameters have been passed to the processor and
		/// passes said parameters to a concrete instance of this abstract class for processing.
		/// </summary>
		/// <param name="updates">The updates to validate.</param>
		/// <returns>An array of validated updates.</returns>
		public Update[] ProcessUpdates(Update[] updates)
		{
			ValidateArguments(updates);
			return ProcessUpdatesImplementation(updates);
		}
	}
}
