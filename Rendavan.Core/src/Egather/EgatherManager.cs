/*
 * Runs the gatherer at most once per kind, complete or minimal, and caches each parsed result in a
 * static field for later callers. All access goes through one lock, so concurrent first requests
 * start a single run and the others receive the cached parser. InvalidateEgather clears both
 * caches, so the next read starts a new run.
 */
using System;


using Rendavan.Util.Log;
using Rendavan.Egather.Exceptions;

namespace Rendavan.Egather {
	/// <summary>
	/// EgatherManager is designed to exectute eGatherer only once, to execute eGatherer use it's static methods.
	/// </summary>
    public class EgatherManager {
		const string EGATHER_COMPLETE = "COMPLETE";
		const string EGATHER_MINIMAL = "MINIMAL";

		private static EgatherExecutor eExecutor = null;

		//Contains complete eGatherer execution probes
		private static EgatherParser eParser = null;
        //Contains minimal eGatherer execution probes
		private static EgatherParser eParserMinimal = null;

		private static RendavanLogger logger = RendavanLogger.Instance;

		private static object completeLock = new object();

        /// <summary>
        /// Gets the complete eGatherer executed data.
        /// </summary>
        public static EgatherParser Egather {
            get { return GetEgatherParser(EGATHER_COMPLETE); }
        }
		
        /// <summary>
        /// Gets the minimal eGatherer executed data.
        /// </summary>
		public static EgatherParser EgatherMinimal {
			get { return GetEgatherParser(EGATHER_MINIMAL); }
		}

		/// <summary>
		/// If the executor throws, the exception is logged and rethrown and the cache stays null,
		/// so the next call tries again. A type other than the two constants returns null.
		/// </summary>
		private static EgatherParser GetEgatherParser(string type) {
			EgatherParser parser = null;
			
			lock(completeLock) {
				if (eExecutor == null) {
					eExecutor = new EgatherExecutor();
				}

				try {
					switch(type) {
						case EGATHER_MINIMAL:
							if (eParserMinimal != null) {
								return eParserMinimal;
							} else {
								logger.Logger.Log(Telrevex.Util.Log.Level.FINE, "Running egather minimal.....");
								parser = eParserMinimal = eExecutor.ExecuteEgatherMinimal();
							} break;
						case EGATHER_COMPLETE:
							if (eParser != null) {
								return eParser;
							} else {
								logger.Logger.Log(Telrevex.Util.Log.Level.FINE, "Running egather complete.....");
								parser = eParser = eExecutor.ExecuteEgatherComplete();
							} break;
					}
				} catch (Exception e) {
					logger.Logger.Log(Telrevex.Util.Log.Level.WARNING, "Unable to execute egather");
					throw e;
				}
			}
			
			return parser;
		}

		public static void InvalidateEgather() {
			// Taking the same lock means a run already in progress finishes and caches its result
			// before it is discarded.
			lock(completeLock) {
				if (eParser != null) {
					eParser = null;
				}
				if (eParserMinimal != null) {
					eParserMinimal = null;
				}
			}
		}
		
		
		static EgatherManager() {
			eExecutor = new EgatherExecutor();

			eParser = null;
			eParserMinimal = null;
		}
		
        /// <summary>
        /// Console driver: the second EgatherMinimal read and the last two Egather reads come from
        /// the cache without starting a new process.
        /// </summary>
        public static void Main() {
			EgatherParser prueba = EgatherMinimal;
			Console.WriteLine(prueba.MTM);
			Console.WriteLine(prueba.OS);
			Console.WriteLine(prueba.OSLanguage);
			Console.WriteLine(prueba.OSServiceLevel);
			Console.WriteLine(prueba.SystemVendor);

			prueba = EgatherMinimal;

			prueba = Egather;
			string[] productCodes = prueba.AddRemoveProgramsProductCodes;
			for(long k = 0;k < productCodes.LongLength; k++) {
				Console.WriteLine("\tProduct Code: " + productCodes[k]);
			}




			prueba = Egather;
			prueba = Egather;
		}
	


    }
}
