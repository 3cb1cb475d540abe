/*
 * Loads a package XML file into a tree of Node objects and evaluates that tree as a boolean rule
 * expression built from the results of detection checks. Start must run first: it parses the file,
 * sets doc and root, and CreatTree walks the XML recursively, giving each element a node whose
 * leaf text becomes NodeValue. EvaluateNode then walks a node's subtree depth-first, combining
 * children with And/Or/Not-style logic. It sends leaf values to EgatherDetectionMethods,
 * RegistryDetectionMethods or NoEgatherDetectionMethods checks and writes each result into Status
 * and its text form Eval. The built tree can be printed, logged, or written as a .gur text file
 * beside the source, and Main builds and writes one for each command-line argument.
 */
using System;
using System.IO;
using System.Xml.XPath;
using Rendavan.Egather;
using Rendavan.Environment;
using System.Management;
using Microsoft.Win32;
using Rendavan.Util.Log;
using Versioning = Telrevex.Util.Wildcard;

namespace Rendavan.Gur
{
	public class GurDebugger
	{
		/// <summary>
		/// Tree root built by Start; null when the last Start call found no file, which Main checks
		/// before writing.
		/// </summary>
		public Node root;
		/// <summary>
		/// Parsed package document; CreatTree and the XPath helpers query it, so Start must have
		/// loaded it before they run.
		/// </summary>
		private XPathDocument doc;
		/// <summary>
		/// Static, so the parser given to any constructor or set through Parser is shared by every
		/// GurDebugger instance; EvaluateNode hands it to each new EgatherDetectionMethods.
		/// </summary>
		private static EgatherParser parser;
		private EgatherDetectionMethods edm;
		/// <summary>
		/// Path of the loaded package; WriteFile derives the output name from it and
		/// _ExternalDetection resolves its script relative to its directory.
		/// </summary>
		private string file = null;

        /// <summary>
        /// Created once per instance and reused by the registry cases of EvaluateNode, unlike edm,
        /// which is rebuilt on every call.
        /// </summary>
        private RegistryDetectionMethods rdm = new RegistryDetectionMethods();

		public GurDebugger(EgatherParser Parser)
		{
			parser = Parser;
		}

		public EgatherParser Parser
		{
			get{return parser;}
			set{parser = value;}
		}

		private static RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Resets root to null before checking the file, so a missing file leaves root null rather
		/// than the previous package's tree; doc, however, keeps the last loaded document.
		/// </summary>
		public void Start(string filePath)
		{
			file = filePath;
			root = null;

			FileInfo newFile = new FileInfo(file);
			if (newFile.Exists)
			{
				doc = new XPathDocument(file);
			
				// Create Package Node
				string subTree = "/Package";
				XPathNavigator nav = doc.CreateNavigator();
				XPathExpression expr = nav.Compile(subTree);
				XPathNodeIterator xpi = nav.Select(expr);
				string id = "";
				// If several nodes matched, the loop keeps the id of the last; with no Package
				// element id stays "".
				while (xpi.MoveNext())
				{
					id = xpi.Current.GetAttribute("id", xpi.Current.GetNamespace("id"));
				}
				root = new Node(id, "Package");

				// Construct rules counter array
				int[] rulesCounter = new int[22];
				Console.WriteLine("\nNode Id: " + root.Id  +"\n");
				Node[] sons = CreatTree("/*", 0, ref rulesCounter);

				for (int i = 0; i < sons.Length; i++)
					root.AddSon(sons[i]);
			}
			else logger.Info("File " + file + " doesn't exist");
		}

		/// <summary>
		/// Builds Node objects for the element children of the element at xPath, recursing into
		/// each child that has content. rulesP is the parent call's counter array, one slot per
		/// rule name in the switch below. Each call makes its own array and passes it to every
		/// recursive call for its children, so same-named siblings get positions 1, 2, 3 and the
		/// count restarts under each parent.
		/// </summary>
		private Node[] CreatTree(string xPath, int it, ref int[] rulesP)
		{
			// Counters shared by the children of this level
			int[] rulesCounter = new int[22];

			#region tokenValues
			switch ( xPath.Substring(xPath.LastIndexOf("/")+1) )
			{
				case "And":
					rulesP[0]++;
					xPath = xPath + "[" + rulesP[0] + "]";
					break;
				case "Or":
					rulesP[1]++;
					xPath = xPath + "[" + rulesP[1] + "]";
					break;
				case "Not":
					rulesP[2]++;
					xPath = xPath + "[" + rulesP[2] + "]";
					break;
				case "_AddRemovePrograms":
					rulesP[3]++;
					xPath = xPath + "[" + rulesP[3] + "]";
					break;
				case "_Bios":
					rulesP[4]++;
					xPath = xPath + "[" + rulesP[4] + "]";
					break;
				case "_BiosDate":
					rulesP[5]++;
					xPath = xPath + "[" + rulesP[5] + "]";
					break;
				case "_Coreq":
					rulesP[6]++;
					xPath = xPath + "[" + rulesP[6] + "]";
					break;
				case "_Driver":
					rulesP[7]++;
					xPath = xPath + "[" + rulesP[7] + "]";
					break;
				case "_EmbeddedControllerVersion":
					rulesP[8]++;
					xPath = xPath + "[" + rulesP[8] + "]";
					break;
				case "_ExternalDetection":
					rulesP[9]++;
					xPath = xPath + "[" + rulesP[9] + "]";
					break;
				case "_FileDate":
					rulesP[10]++;
					xPath = xPath + "[" + rulesP[10] + "]";
					break;
				case "_FileExists":
					rulesP[11]++;
					xPath = xPath + "[" + rulesP[11] + "]";
					break;
				case "_FileVersion":
					rulesP[12]++;
					xPath = xPath + "[" + rulesP[12] + "]";
					break;
				case "_HDD":
					rulesP[13]++;
					xPath = xPath + "[" + rulesP[13] + "]";
					break;
				case "_OS":
					rulesP[14]++;
					xPath = xPath + "[" + rulesP[14] + "]";
					break;
				case "_OSLang":
					rulesP[15]++;
					xPath = xPath + "[" + rulesP[15] + "]";
					break;
				case "_PnPID":
					rulesP[16]++;
					xPath = xPath + "[" + rulesP[16] + "]";
					break;
				case "_RegistryKey":
					rulesP[17]++;
					xPath = xPath + "[" + rulesP[17] + "]";
					break;
				case "_RegistryKeyValue":
					rulesP[18]++;
					xPath = xPath + "[" + rulesP[18] + "]";
					break;
				case "_SupportedSystems":
					rulesP[19]++;
					xPath = xPath + "[" + rulesP[19] + "]";
					break;
				case "_SystemVendor":
					rulesP[20]++;
					xPath = xPath + "[" + rulesP[20] + "]";
					break;
				case "_CPUAddressWidth":
					rulesP[21]++;
					xPath = xPath + "[" + rulesP[21] + "]";
					break;
			}
			#endregion

			XPathNavigator[] sons = GetMultipleValues(xPath + "/*");
			Node[] returnSons = new Node[sons.Length];

			//create 'ExternalDetection' tree
			for(int i = 0; i < sons.Length; i++) 
			{
				// Id and Type both start as the element's local name; EvaluateNode switches on
				// Type.
				returnSons[i] = new Node(sons[i].LocalName, sons[i].LocalName);
				// Only four element kinds carry an attribute: rc for _ExternalDetection, TimeZone
				// for Date, name for _Coreq and type for _RegistryKeyValue. Every other node ends
				// with "0", which EvaluateNode later passes to Convert.ToInt32 for rc and
				// TimeZone.
				string att = "0";
				if (returnSons[i].Id.Equals("_ExternalDetection"))
					att = sons[i].GetAttribute("rc", sons[i].NamespaceURI);
				else if(returnSons[i].Id.Equals("Date") && sons[i].HasAttributes)
					att = sons[i].GetAttribute("TimeZone", sons[i].NamespaceURI);
				else if(returnSons[i].Id.Equals("_Coreq") && sons[i].HasAttributes)
					att = sons[i].GetAttribute("name", sons[i].NamespaceURI);
				else if(returnSons[i].Id.Equals("_RegistryKeyValue") && sons[i].HasAttributes)
					att = sons[i].GetAttribute("type", sons[i].NamespaceURI);
				// GetAttribute gives "" for an attribute that is absent.
				if (att.Equals(""))
					att = "0";

				returnSons[i].Attribute = att;
				it++;

				if (sons[i].HasChildren)
				{
					Node[] result = CreatTree(xPath + "/" + sons[i].LocalName, it, ref  rulesCounter);
					if (result.Length > 0)
					{
						for(int j = 0; j < result.Length; j++) 
							returnSons[i].AddSon(result[j]);
					}
					else
					{
						returnSons[i].NodeValue = sons[i].Value;
						// NodePath uses Name, which includes any prefix, while the recursive path
						// above uses LocalName.
						returnSons[i].NodePath = xPath + "/" + sons[i].Name;
					}
				}
			}

			return returnSons;
		}

		/// <summary>
		/// Returns the string value of the first node matched by xPath in doc, or null when nothing
		/// matches.
		/// </summary>
		private String GetSingleValue(string xPath)
		{
			XPathNavigator nav = doc.CreateNavigator();
			XPathExpression expr = nav.Compile(xPath);
			XPathNodeIterator xpi = nav.Select(expr);

			while (xpi.MoveNext())
			{
				return xpi.Current.Clone().Value.ToString();
			}

			return null;
		}

		/// <summary>
		/// Returns independent copies of every node matched by xPath, in document order, or an
		/// empty array when nothing matches.
		/// </summary>
		private XPathNavigator[] GetMultipleValues(string xPath)
		{
			XPathNavigator nav = doc.CreateNavigator();
			XPathExpression expr = nav.Compile(xPath);
			XPathNodeIterator xpi = nav.Select(expr);
			XPathNavigator[] v = new XPathNavigator[xpi.Count];

			// CurrentPosition is 0 before the first MoveNext and 1-based after it, hence the -1
			// index; with Count 3 the copies land in v[0], v[1] and v[2], and the loop ends when
			// the position reaches 3.
			while (xpi.CurrentPosition < xpi.Count)
			{
				xpi.MoveNext();
				// Clone is needed because Current is the iterator's own navigator, which moves on
				// the next MoveNext.
				v[xpi.CurrentPosition - 1] = xpi.Current.Clone();
			}
			return v;
		}

		/// <summary>
		/// Needs root from a successful Start; after a missing file root is null.
		/// </summary>
		public void ShowTree()
		{
			root.ShowSons(0, 2);
		}

		public void WriteFile()
		{
			// Replaces the last three characters with "gur", so "C:\pkgs\a.xml" becomes
			// "C:\pkgs\a.gur". The field itself now holds the new name, though its directory,
			// which _ExternalDetection uses, is unchanged.
			file = file.Substring(0, file.Length - 3) + "gur";
			string content = root.SonsString(0, 2);
			// false means an existing .gur file is overwritten.
			StreamWriter sw = new StreamWriter(file, false);
			sw.Write(content);
			sw.Close();
		}

		public void LogIt(string subTree)
		{
			// This method will write a txt file with a subTree as content,
			// placed in the logs directory of the install directory.
			string path = "";
			path = EnvironmentManager.InstallDirectory + @"\logs\" + "ApplicabilityRulesTrace.txt";

			//Append to an existing file
			StreamWriter sw = new StreamWriter(path, true);
			sw.Write(subTree);
			sw.WriteLine();
			// The dashed line separates one appended subtree from the next, since every call
			// appends to the same trace file.
			sw.WriteLine("-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-");
			sw.Close();
		}

		public void LogIt()
		{
			// Logs the whole tree as text through the shared logger, wrapped in line breaks; needs
			// root to be set.
			logger.Info("\n\r" + root.SonsString(0, 2 )+ "\n\r");
		}
		
		/// <summary>
		/// Evaluates n and its subtree depth-first, setting Status and Eval on n and, in most
		/// cases, on its children too. compatible only changes the _OS case; a Type not listed
		/// leaves n untouched.
		/// </summary>
		public void EvaluateNode(Node n, bool compatible)
		{
			// A new instance is built on each call, recursive ones included, from the shared
			// static parser.
			edm = new EgatherDetectionMethods(parser);

			#region tokenValues
			switch ( n.Type )
			{
				case "DetectInstall":
					// DetectInstall is true when at least one child evaluated false, and false
					// when all are true or there are none; children true and false give detectflag
					// false and Status true.
					Boolean detectflag = true;
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);

						if( n.GetSons()[i].Status.Equals(false) )
						{
							if(detectflag == true) detectflag = false;
						}
					}
					n.Status = !detectflag;
					n.Eval = n.Status.ToString();
					break;
				case "Dependencies":
					// Dependencies, SeverityOverride and And below all mean that every child is
					// true, and no children gives true; every child is evaluated, with no early
					// exit.
					Boolean depflag = true;
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);

						if( n.GetSons()[i].Status.Equals(false) )
						{
							if(depflag == true) depflag = false;
						}
					}
					n.Status = depflag;
					n.Eval = n.Status.ToString();
					break;
				case "SeverityOverride":
					Boolean severityflag = true;
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);

						if( n.GetSons()[i].Status.Equals(false) )
						{
							if(severityflag == true) severityflag = false;
						}
					}
					n.Status = severityflag;
					n.Eval = n.Status.ToString();
					break;
				case "And":
					Boolean andflag = true;
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);

						if( n.GetSons()[i].Status.Equals(false) )
						{
							if(andflag == true) andflag = false;
						}
					}
					n.Status = andflag;
					n.Eval = n.Status.ToString();
					break;
				case "Or":
					// True if any child is true, false with no children; every child is still
					// evaluated.
					n.Status = false;
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						EvaluateNode(n.GetSons()[i], compatible);

						if (n.GetSons()[i].Status) n.Status = true;
					}
					n.Eval = n.Status.ToString();
					break;
				case "Not":
					// Only the first child is used; a Not with no children makes the index throw
					// IndexOutOfRangeException.
					EvaluateNode(n.GetSons()[0], compatible);
					n.Status = !n.GetSons()[0].Status;
					n.Eval = n.Status.ToString();
					break;
				case "_AddRemovePrograms":
					// Pattern shared by several cases below: each child's value is checked alone
					// as a one-element array to give that child's Status, then all values together
					// decide the parent's Status. The copy from valResult[0] takes whatever the
					// array holds after the call.
					string[] valAddRemove = new string[n.GetSons().Length];
					for (int i = 0; i < n.GetSons().Length; i++)
					{
						String[] valResult = new String[1];
						valResult[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status = edm.EvalAddRemovePrograms(valResult);
						n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
						valAddRemove[i] = valResult[0];
					}
					n.Status = edm.EvalAddRemovePrograms(valAddRemove);
					n.Eval = n.Status.ToString();
					break;
				case "_Bios":
					string[] valBIOS = new string[n.GetSons().Length];
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						String[] valResult = new String[1];
						valResult[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status = edm.EvalBiosByLevel(valResult);
						n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
						valBIOS[i] = valResult[0];
					}
					n.Status = edm.EvalBiosByLevel(valBIOS);
					n.Eval = n.Status.ToString();
					break;
				case "_BiosDate":
					string[] valBiosDate = new string[n.GetSons().Length];
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						String[] valResult = new String[1];
						valResult[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status = edm.EvalBiosDate(valResult);
						n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
						valBiosDate[i] = valResult[0];
					}
					n.Status = edm.EvalBiosDate(valBiosDate);
					n.Eval = n.Status.ToString();
					break;
				case "_Coreq":
					string[] valACoreq = new String[1];
					// Only the first child is read, and n.Attribute is the element's name
					// attribute or "0". A first child that is neither Level nor Version keeps its
					// earlier Status, which still becomes n's Status.
					valACoreq[0] = n.GetSons()[0].NodeValue;
					if(n.GetSons()[0].Id.Equals("Level")) n.GetSons()[0].Status = NoEgatherDetectionMethods.evalCoreqByLevel(n.Attribute, valACoreq[0]);
					else if(n.GetSons()[0].Id.Equals("Version")) n.GetSons()[0].Status = NoEgatherDetectionMethods.evalCoreqByVersion(n.Attribute, valACoreq[0]);

					n.Status = n.GetSons()[0].Status;
					n.GetSons()[0].Eval = n.Status.ToString();
					n.Eval = n.Status.ToString();
					break;
				case "_Driver":
					// Children are read by position. With three or more, child 2 is the Level or
					// Version and child 1 is the third argument; with two, child 1 is the Level or
					// Version and the third argument is null. File, X, Level calls
					// EvalDriverByFileByLevel(file, level, X). Any other first child leaves Status
					// as it was.
					Node[] sonsDriver = n.GetSons();
					if (sonsDriver[0].Id.Equals("File"))
					{
						if(sonsDriver.Length > 2)
						{
							if(sonsDriver[2].Id.Equals("Level")) n.Status = edm.EvalDriverByFileByLevel(sonsDriver[0].NodeValue, sonsDriver[2].NodeValue, sonsDriver[1].NodeValue);
							else if(sonsDriver[2].Id.Equals("Version")) n.Status = edm.EvalDriverByFileByVersion(sonsDriver[0].NodeValue, sonsDriver[2].NodeValue, sonsDriver[1].NodeValue);
						}
						else
						{
							if(sonsDriver[1].Id.Equals("Level")) n.Status = edm.EvalDriverByFileByLevel(sonsDriver[0].NodeValue, sonsDriver[1].NodeValue, null);
							else if(sonsDriver[1].Id.Equals("Version")) n.Status = edm.EvalDriverByFileByVersion(sonsDriver[0].NodeValue, sonsDriver[1].NodeValue, null);
						}
					}
					else if (sonsDriver[0].Id.Equals("ServiceName"))
					{
						if(sonsDriver.Length > 2)
						{
							if(sonsDriver[2].Id.Equals("Level")) n.Status = edm.EvalDriverByServiceNameByLevel(sonsDriver[0].NodeValue, sonsDriver[2].NodeValue, sonsDriver[1].NodeValue);
							else if(sonsDriver[2].Id.Equals("Version")) n.Status = edm.EvalDriverByServiceNameByVersion(sonsDriver[0].NodeValue, sonsDriver[2].NodeValue, sonsDriver[1].NodeValue);
						}				
						else
						{
							if(sonsDriver[1].Id.Equals("Level")) n.Status = edm.EvalDriverByServiceNameByLevel(sonsDriver[0].NodeValue, sonsDriver[1].NodeValue, null);
							else if(sonsDriver[1].Id.Equals("Version")) n.Status = edm.EvalDriverByServiceNameByVersion(sonsDriver[0].NodeValue, sonsDriver[1].NodeValue, null);
						}
					}
					n.Eval = n.Status.ToString();
					break;
				case "_EmbeddedControllerVersion":
					string[] valEmbeddedController = new string[n.GetSons().Length];
					// The first child's name picks the check for every child, so all are evaluated
					// by level or all by version.
					if(n.GetSons()[0].Id.Equals("Level"))
					{
						for(int i = 0; i < n.GetSons().Length; i++)
						{
							String[] valResult = new String[1];
							valResult[0] = n.GetSons()[i].NodeValue;
							n.GetSons()[i].Status = edm.EvalEmbeddedControllerVersionByLevel(valResult);
							n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
							valEmbeddedController[i] = valResult[0];
						}
						n.Status = edm.EvalEmbeddedControllerVersionByLevel(valEmbeddedController);
					}
					else if(n.GetSons()[0].Id.Equals("Version"))
					{
						for(int i = 0; i < n.GetSons().Length; i++)
						{
							String[] valResult = new String[1];
							valResult[0] = n.GetSons()[i].NodeValue;
							n.GetSons()[i].Status = edm.EvalEmbeddedControllerVersionByVersion(valResult);
							n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
							valEmbeddedController[i] = valResult[0];
						}
						n.Status = edm.EvalEmbeddedControllerVersionByVersion(valEmbeddedController);
					}
					n.Eval = n.Status.ToString();
					break;
				case "_ExternalDetection":
					// Resolves the node's text against the package file's directory, up to and
					// including the last backslash: "C:\pkgs\a.xml" with "det.cmd" gives
					// "C:\pkgs\det.cmd". With no backslash, LastIndexOf gives -1 and the text is
					// used alone.
					string filePath = file.Substring(0, file.LastIndexOf("\\") + 1) + 
						              n.NodeValue;
					
					// The rc attribute, "0" when absent, is parsed as an int; a non-numeric value
					// makes Convert.ToInt32 throw FormatException.
					n.Status = NoEgatherDetectionMethods.evalExternalDetection(filePath, Convert.ToInt32(n.Attribute));
					
					n.Eval = n.Status.ToString();
					break;
				case "_FileDate":
					Node[] sonsFileDate = n.GetSons();
					// Child 0 is the file path and child 1 the date, whose TimeZone attribute
					// defaults to "0".
					string fullPath = sonsFileDate[0].NodeValue;
					string date = sonsFileDate[1].NodeValue;
					int tz = Convert.ToInt32(sonsFileDate[1].Attribute);
					
					n.Status = NoEgatherDetectionMethods.evalFileDate(fullPath, date, tz);
					n.Eval = n.Status.ToString();					
					break;
				case "_FileExists":
					string[] valFileExists = new String[1];
					// Uses the node's own text; CreatTree sets NodeValue only on elements with no
					// element children.
					valFileExists[0] = n.NodeValue;
					n.Status = NoEgatherDetectionMethods.evalFileExists(valFileExists);
					n.Eval = n.Status.ToString();
					break;
				case "_FileVersion":
					Node[] sonsFileVersion = n.GetSons();

					string fullname = sonsFileVersion[0].NodeValue;
					string level = sonsFileVersion[1].NodeValue;
					
					// The second child's name decides whether its text is compared as a version or
					// a level; any other name leaves Status as it was.
					if (sonsFileVersion[1].Id.Equals("Version"))
						n.Status = NoEgatherDetectionMethods.evalFileVersionByVersion
							(fullname, level);
					else if (sonsFileVersion[1].Id.Equals("Level"))
						n.Status = NoEgatherDetectionMethods.evalFileVersionByLevel
							(fullname, level);
					
					n.Eval = n.Status.ToString();
					break;
				case "_HDD":
					Node[] sonsHDD = n.GetSons();
					string valHDD1 = sonsHDD[0].NodeValue;
					string valHDD2 = sonsHDD[1].NodeValue;
					if (sonsHDD[1].Id.Equals("Version"))
						n.Status = edm.EvalHDDByVersion(valHDD1, valHDD2);
					else if (sonsHDD[1].Id.Equals("Level"))
						n.Status = edm.EvalHDDByLevel(valHDD1, valHDD2);

					n.Eval = n.Status.ToString();
					break;
				case "_OS":
					string[] valOS = new string[n.GetSons().Length];
					// Acts as an Or over the children: any child whose check passes sets the
					// parent true.
					n.Status = false;
					for (int i = 0; i < n.GetSons().Length; i++)
					{
						String[] valResult = new String[1];
						valResult[0] = n.GetSons()[i].NodeValue;

						if (compatible)
						{
							// In compatible mode each value is expanded into a list of OS values
							// that are checked together; a value that expands to nothing is
							// skipped, leaving that child's Status and Eval unchanged.
							string[] valResults = Versioning.
								TransToCompatibleOSs(valResult[0]);
							if (valResults == null || valResults.Length == 0)
								continue;
							n.GetSons()[i].Status = edm.EvalOs(valResults);
						}
						else n.GetSons()[i].Status = edm.EvalOs(valResult);

						n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();

						if (n.GetSons()[i].Status) n.Status = true;

						valOS[i] = valResult[0];
					}
					n.Eval = n.Status.ToString();
					break;
				case "_OSLang":
					string[] valOSLang = new string[n.GetSons().Length];
					for (int i = 0; i < n.GetSons().Length; i++)
					{
						String[] valResult = new String[1];
						valResult[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status = edm.EvalOsLangs(valResult);
						n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
						valOSLang[i] = valResult[0];
					}
					n.Status = edm.EvalOsLangs(valOSLang);
					n.Eval = n.Status.ToString();
					break;
				case "_PnPID":
					string[] valPnPID = new string[1];
					valPnPID[0] = n.NodeValue;
					n.Status = edm.EvalPnPID(valPnPID);
					n.Eval = n.Status.ToString();
					break;
				case "_RegistryKey":
					string[] valRegKey = new string[n.GetSons().Length];
					for(int i = 0; i < n.GetSons().Length; i++)
					{
						String[] valResult = new String[1];
						valResult[0] = n.GetSons()[i].NodeValue;
						// A NullReferenceException from one child's check marks only that child
						// false and feeds "" into the combined check; the combined call below is
						// outside the try.
						try
						{
                            n.GetSons()[i].Status = rdm.EvalRegistryKey(valResult);
							n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
							valRegKey[i] = n.GetSons()[i].NodeValue;
						}
						catch (NullReferenceException nullex)
						{
							n.GetSons()[i].Status = false;
							n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
							valRegKey[i] = "";

							Console.WriteLine(nullex.Message);
						}
					}
					n.Status = rdm.EvalRegistryKey(valRegKey);
					n.Eval = n.Status.ToString();
					break;
				case "_RegistryKeyValue":
					// Children by position: root, key name, then the value to compare. A value
					// child named Version or Level picks a version or level comparison; otherwise
					// the type attribute decides how the text is parsed.
					Node sonRoot = n.GetSons()[0];
					Node sonKeyName = n.GetSons()[1];
					Node sonValue = n.GetSons()[2];
					string valRegKeyValueN = sonRoot.NodeValue;
					string valRegKeyValueV = sonKeyName.NodeValue;
					string valRegKeyValueVA = sonValue.NodeValue;
					if (sonValue.Id.Equals("Version"))
						n.Status = rdm.EvalRegistryValueByVersion(valRegKeyValueN, valRegKeyValueV, valRegKeyValueVA);
					else if (sonValue.Id.Equals("Level"))
						n.Status = rdm.EvalRegistryValueByLevel(valRegKeyValueN, valRegKeyValueV, valRegKeyValueVA);
					else if (n.Attribute.Equals("REG_BINARY"))
					{
						// REG_BINARY text is space-separated hex bytes, so "0A FF" gives {0x0A,
						// 0xFF}; a token that is not hex, including the empty one a double space
						// produces, throws FormatException.
						string[] str = valRegKeyValueVA.Split(' ');
						byte[] by = new byte[str.Length];
						for (int i = 0; i < str.Length; i ++)
							by[i] = Convert.ToByte(str[i], 16);
						n.Status = rdm.EvalRegistryKeyValueByValue(valRegKeyValueN,
							valRegKeyValueV, by);
					}
					else if (n.Attribute.Equals("REG_DWORD"))
					{
						// REG_DWORD text is parsed as a decimal int, so "16" gives 16, while a
						// value written in hex throws FormatException.
						int valueValue = Convert.ToInt32(valRegKeyValueVA );
						n.Status = rdm.EvalRegistryKeyValueByValue(valRegKeyValueN, 
							valRegKeyValueV, valueValue );
					}
					else if (n.Attribute.Equals("REG_SZ"))
						n.Status = rdm.EvalRegistryKeyValueByValue(valRegKeyValueN,
							valRegKeyValueV, valRegKeyValueVA );
					else if (n.Attribute.Equals("REG_EXPAND_SZ"))
						n.Status = rdm.EvalRegistryKeyValueByValue(valRegKeyValueN,
							valRegKeyValueV, valRegKeyValueVA);
					// Any other type attribute, including the default "0", leaves Status as it was
					// before this call.
					n.Eval = n.Status.ToString();
					break;
				case "_SupportedSystems":
					string[] valSuppSys = new string[n.GetSons().Length];
					for (int i = 0; i < n.GetSons().Length; i++)
					{
						String[] valResult = new String[1];
						valResult[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status = edm.EvalSupportedSystems(valResult);
						n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
						valSuppSys[i] = valResult[0];
					}
					n.Status = edm.EvalSupportedSystems(valSuppSys);
					n.Eval = n.Status.ToString();
					break;
				case "_SystemVendor":
					string[] valSVendor = new string[n.GetSons().Length];
					for (int i = 0; i < n.GetSons().Length; i++)
					{
						String[] valResult = new String[1];
						valResult[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status = edm.EvalSupportedSystems(valResult);
						n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
						valSVendor[i] = valResult[0];
					}

					n.Status = edm.EvalSupportedSystems(valSVendor);
					n.Eval = n.Status.ToString();
					break;

				case "_CPUAddressWidth":
					string[] valCPUAddressWidth = new string[n.GetSons().Length];
					for (int i = 0; i < n.GetSons().Length; i++)
					{
						String[] valResult = new String[1];
						valResult[0] = n.GetSons()[i].NodeValue;
						n.GetSons()[i].Status = edm.EvalCPU(valResult);
						n.GetSons()[i].Eval = n.GetSons()[i].Status.ToString();
						valCPUAddressWidth[i] = valResult[0];
					}
					n.Status = edm.EvalCPU(valCPUAddressWidth);
					n.Eval = n.Status.ToString();
					break;
			}
			#endregion
		}

		public static void Main(string[] args)
		{
			// One debugger serves all arguments; each Start replaces the tree built for the
			// previous one.
			EgatherParser parser = EgatherManager.Egather;
			GurDebugger test = new GurDebugger(parser);

			// Each argument is a package file. Its tree is built and then written as a ".gur"
			// report next to it; a file that does not exist gets no report.
			for (int i = 0; i < args.Length; i++)
			{
				test.Start(args[i]);
				if (test.root != null)
					test.WriteFile();
			}

			// Waits for a line of input before the program exits.
			Console.ReadLine();
		}
	}

	/// <summary>
	/// Exception type with the three usual constructors, passing message and cause to Exception.
	/// </summary>
	public class GurException : Exception
	{
		public GurException()
		{
		}

		public GurException(string message)
			: base(message)
		{
		}

		public GurException(string message, Exception cause)
			: base(message, cause)
		{
		}
	}
}
