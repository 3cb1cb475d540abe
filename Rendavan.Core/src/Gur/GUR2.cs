using System;
using System.Collections;
using Rendavan.Beans;
using Rendavan.Egather;

namespace Rendavan.Gur
{
	/// <summary>
	/// Applicability rules of one update: builds the rule tree of its descriptor with GurDebugger
	/// and evaluates the DetectInstall, Dependencies and SeverityOverride rules against this
	/// machine, the inventory given in EGatherParser and the candidate updates (for _Coreq).
	/// </summary>
	public class GUR2
	{
		private const string DETECT_INSTALL = "DetectInstall";
		private const string DEPENDENCIES = "Dependencies";
		private const string SEVERITY_OVERRIDE = "SeverityOverride";

		/// <summary>
		/// The updates that _Coreq rules are matched against.
		/// </summary>
		private static Update[] candidateUpdates = null;

		private GurDebugger debugger;
		private EgatherParser parser;
		private Update update;
		private Update[] coreqUpdates = null;

		public GUR2()
		{
		}

		/// <summary>
		/// The rules of the update, evaluated against the complete inventory of this machine.
		/// </summary>
		public static GUR2 CreateGur(Update update)
		{
			GUR2 gur = new GUR2();
			gur.SetXmlDescriptor(update);
			gur.EGatherParser = EgatherManager.Egather;
			return gur;
		}

		public static Update[] CandidateUpdates
		{
			get { return candidateUpdates; }
			set { candidateUpdates = value; }
		}

		/// <summary>
		/// Builds the rule tree from the update's descriptor (LocalPath + FileName). A missing
		/// descriptor throws GurException.
		/// </summary>
		public void SetXmlDescriptor(Update update)
		{
			this.update = update;
			debugger = new GurDebugger(parser);
			debugger.Start(update.LocalPath + update.FileName);
			if (debugger.root == null)
				throw new GurException("Descriptor not found: " + update.LocalPath + update.FileName);
		}

		public EgatherParser EGatherParser
		{
			set
			{
				parser = value;
				if (debugger != null)
					debugger.Parser = value;
			}
		}

		/// <summary>
		/// The candidate updates that the _Coreq rules matched in the last EvaluateDependencies, or
		/// null when there are none.
		/// </summary>
		public Update[] CoreqUpdates
		{
			get { return coreqUpdates; }
		}

		/// <summary>
		/// True when the update is installed: every DetectInstall rule holds. The DetectInstall
		/// node itself evaluates true when one of its rules fails, that is, when the update is
		/// still to be installed. Without DetectInstall rules the update is not installed.
		/// </summary>
		public bool EvaluateDetectInstall()
		{
			Node node = Evaluate(DETECT_INSTALL);
			return node != null && node.GetSons().Length > 0 && !node.Status;
		}

		/// <summary>
		/// True when the update applies to this machine: every Dependencies rule holds, none given
		/// included. Unless rootOnly, the coreqs that the rules matched must apply as well, down
		/// their own coreqs.
		/// </summary>
		public bool EvaluateDependencies(bool rootOnly)
		{
			return EvaluateDependencies(rootOnly, new ArrayList());
		}

		private bool EvaluateDependencies(bool rootOnly, ArrayList evaluated)
		{
			evaluated.Add(update);
			Node node = Evaluate(DEPENDENCIES);
			ArrayList coreqs = new ArrayList();
			if (node != null)
				FindCoreqs(node, coreqs);
			coreqUpdates = coreqs.Count > 0 ? (Update[])coreqs.ToArray(typeof(Update)) : null;

			bool applies = node == null || node.Status;
			if (applies && !rootOnly)
			{
				foreach (Update coreq in coreqs)
				{
					if (evaluated.Contains(coreq))
						continue;
					GUR2 gur = new GUR2();
					gur.SetXmlDescriptor(coreq);
					gur.EGatherParser = parser;
					if (!gur.EvaluateDependencies(false, evaluated))
						return false;
				}
			}
			return applies;
		}

		/// <summary>
		/// True when the descriptor's severity override applies: every SeverityOverride rule
		/// holds. Without SeverityOverride rules it does not apply.
		/// </summary>
		public bool EvaluateSeverityOverride()
		{
			Node node = Evaluate(SEVERITY_OVERRIDE);
			return node != null && node.Status;
		}

		/// <summary>
		/// The candidate updates named by the descriptor's _Coreq rules, or null when there are
		/// none. The rules themselves are not evaluated.
		/// </summary>
		public static Update[] GetUpdateCoreqs(Update update)
		{
			string[] names = new CoreqLoader(update.LocalPath + update.FileName).CoreqNames;
			ArrayList coreqs = new ArrayList();
			if (names != null && candidateUpdates != null)
			{
				foreach (string name in names)
					foreach (Update candidate in candidateUpdates)
						if (candidate != update && name != null && name.ToLower() == candidate.Package.Name.ToLower()
							&& !coreqs.Contains(candidate))
							coreqs.Add(candidate);
			}
			return coreqs.Count > 0 ? (Update[])coreqs.ToArray(typeof(Update)) : null;
		}

		/// <summary>
		/// Evaluates the rule group of that name under the package, or gives null when the
		/// descriptor has none.
		/// </summary>
		private Node Evaluate(string group)
		{
			foreach (Node node in debugger.root.GetSons())
			{
				if (node.Id == group)
				{
					debugger.Parser = parser;
					debugger.EvaluateNode(node, update.Package.compatiblePackage);
					debugger.LogIt();
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds the candidates that the _Coreq rules holding in this subtree matched.
		/// </summary>
		private void FindCoreqs(Node node, ArrayList coreqs)
		{
			if (node.Type == "_Coreq")
			{
				if (!node.Status || candidateUpdates == null || node.GetSons().Length == 0)
					return;
				Node pattern = node.GetSons()[0];
				foreach (Update candidate in candidateUpdates)
				{
					if (candidate.Package.Name.ToLower() != node.Attribute.ToLower() || coreqs.Contains(candidate))
						continue;
					if (pattern.Id == "Level" ? LevelVersionParser.parseLevel(pattern.NodeValue, candidate.Package.Version)
						: LevelVersionParser.parseVersion(pattern.NodeValue, candidate.Package.Version))
						coreqs.Add(candidate);
				}
				return;
			}
			foreach (Node son in node.GetSons())
				FindCoreqs(son, coreqs);
		}
	}
}
