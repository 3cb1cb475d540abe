using System;
using System.Collections;
using System.IO;
using Rendavan.Gur;
using Rendavan.Util.Log;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Beans
{
	/// <summary>Class UpdateDetector is used for detection requisites and dependencies of <see cref="Rendavan.Beans.Update"/> </summary>
	/// <remarks>Update can relate with other Updates, using corequisites. Some Updates needs other updates to be installed first. </remarks>
	public class UpdateDetector
	{
		Update		update;
        GUR2        gur;
		Update[]	coreqUpdates;
		bool		detectInstalled;
		bool		detectDependence;
		bool		detectingDependence;
        RendavanLogger  rendavanLog;

		public UpdateDetector(Update aUpdate)
		{
			update = aUpdate;
            rendavanLog = RendavanLogger.Instance;

			// These start as installed and not dependent until LoadCoreqDependency evaluates them.
			detectInstalled = true;
			detectDependence = false;
        }

		/// <summary>Loads coreq and dependency info for this update and all child updates.</summary>
		public void LoadCoreqDependency()
		{
			coreqUpdates = null;
			// GUR evaluation resolves relative paths against the update folder, so the working
			// directory is switched here and always restored in finally. This is process-wide, so
			// it is not thread-safe.
			string	current = System.Environment.CurrentDirectory;
			try
			{
				System.Environment.CurrentDirectory = update.LocalPath;
                gur = GUR2.CreateGur(update);
				
				detectInstalled = gur.EvaluateDetectInstall();				
				if (!detectInstalled)
				{
					// The dependency check runs only when the update is not installed, and coreqs
					// plus the severity override apply only when dependencies are satisfied.
					detectDependence = gur.EvaluateDependencies( true );	// evaluate root only!
					if (detectDependence) 
					{
						coreqUpdates = gur.CoreqUpdates;
                        update.Package.Severity.Type = this.CalculateUpdateSeverityOverride();
					}
				}
            }
			finally
			{
				System.Environment.CurrentDirectory = current;
			}
		}

        /// <summary>Loads the coreqs for the specified update. Note: Dependencies are not evaluated.</summary>
		public void LoadCoreqs ()
		{
            coreqUpdates = GUR2.GetUpdateCoreqs(update);
        }
		
		/// <summary>Removes the coreqs that are already installed.</summary>
		public void RemovedInstalledCoreqs()
		{
			if (coreqUpdates != null)
			{
				ArrayList updList = new ArrayList(coreqUpdates);
				// The list is walked backward so RemoveAt does not shift the indices still to
				// visit.
				for (int i = updList.Count - 1; i >= 0; i--)
					if (((Update)updList[i]).Detector != null && ((Update)updList[i]).Detector.DetectInstalled)
						updList.RemoveAt(i);
				coreqUpdates = updList.ToArray(typeof(Update)) as Update[];
			}
		}

		/// <summary>Gets the candidate updates that have this update as a corequisite.</summary>
        /// <example>
        /// VBScript: Select all in this:
        /// ' select all in this
        /// Set mycol = UpdateManager.DetectAllUpdates()
        /// Set myenum = mycol.enumerator
        /// 
        /// WScript.StdOut.WriteLine "----------------------------"
        /// while (myenum.moveNext)
        ///	Set upd = myenum.current
        ///
        ///	WScript.StdOut.WriteLine "Update is: " &amp; upd.FileName
        ///	Dim first
        ///	Set coreq = UpdateManager.IsUpdateParent(upd)
        ///	first = 0
        ///   do while NOT coreq IS nothing
        ///		if (first=0 AND NOT coreq IS nothing) then
        ///			WScript.StdOut.WriteLine "   Coreqs are:"
        ///			first = 1
        ///		end if
        ///		if NOT coreq IS nothing then
        ///			WScript.StdOut.WriteLine "        " &amp; coreq.FileName
        ///		end if
        ///      coreq = null
        ///      set coreq = UpdateManager.IsUpdateParent(upd)
		///   loop
        ///   WScript.StdOut.WriteLine "----------------------------"
        /// end while    
        /// </example>
		public Update[] ChildUpdates
		{
			get
			{
				// The result keeps candidates, other than this update, whose coreqs include one
				// with this package's name and version.
				ArrayList updList = new ArrayList(GUR2.CandidateUpdates);
				for (int i  = updList.Count - 1; i >= 0; i--)
				{
					Update upd = (Update)updList[i];
					if (upd != update && upd.Detector.CoreqUpdates != null) 
					{
						bool coreqFound = false;
						foreach (Update coreq in upd.Detector.CoreqUpdates)
							coreqFound = coreqFound || (coreq.Package.Name == update.Package.Name && coreq.Package.Version == update.Package.Version);
						if(!coreqFound)
							updList.Remove(upd);
                    }
					else
						updList.Remove(upd);
                }
                return updList.ToArray(typeof(Update)) as Update[];
            }
        }		

        /// <summary>Calculates the severity of this update after evaluating the severity override.</summary>
		private SeverityType CalculateUpdateSeverityOverride()
		{
			SeverityType original = update.Package.Severity.Type;
			SeverityType	severity = original;
			bool		overridden = false;
			try
			{
				// Creating the FileInfo can throw on a bad path; that is logged and the original
				// severity is kept.
				FileInfo f = new FileInfo(update.LocalPath);
				if (gur.EvaluateSeverityOverride())
				{
					overridden = true;
					severity = update.Package.SeverityOverride.Type;
				}
			}
			catch (Exception e)
			{
				rendavanLog.Logger.Log(Telrevex.Util.Log.Level.ERROR, "Problem processing update. " + update.Id, e);
			}
			
			if( overridden )
				rendavanLog.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Severity override changed severity. Update: " 
								 + update.Package.Name + " id: " + update.Id + " original severity: " + original
								 + " new severity: " + severity );
				
			return severity;
		}

		/// <summary>Gets the coreq updates of this update.</summary>
		public Update[] CoreqUpdates
		{
			get{ return coreqUpdates;}
		}
		
		/// <summary>Gets whether dependence is detected or not.</summary>
		public bool DetectDependence
		{
			get
			{
				// A coreq cycle that leads back here reads the value as it stands.
				if (CoreqUpdates != null && CoreqUpdates.Length > 0 && !detectingDependence)
				{	  
					detectingDependence = true;
					for(int i = 0; i < CoreqUpdates.Length; i++)
					{
						// The result is true only if every coreq is installed or itself has
						// dependence. This recurses through coreq detectors, and once it is false
						// the cached value stays false.
						detectDependence = detectDependence && ( CoreqUpdates[i].Detector.DetectInstalled || CoreqUpdates[i].Detector.DetectDependence);  
						//if not all detected aren't installed or have dependence, break!
						if( !detectDependence )
						{
							break;
						}
					}
					detectingDependence = false;
				}
				return detectDependence;
			}
		}	

		/// <summary>Gets whether this update installed or not.</summary>
		public bool DetectInstalled
		{
			get{ return detectInstalled;}
		}
    }
}
