using Rendavan.Gur;
using Xunit;

namespace Rendavan.Tests
{
	public class GurNodeTests
	{
		[Fact]
		public void SonsStringIndentsEachLevelAndShowsEval()
		{
			Node root = new Node("_And", "op");
			root.Eval = "True";
			Node child = new Node("_OS", "rule");
			child.Eval = "False";
			child.NodeValue = "XP";
			root.AddSon(child);

			string text = root.SonsString(0, 2).Replace(System.Environment.NewLine, "|");

			Assert.Equal("-_And(True), |   -_OS(False), XP|", text);
		}
	}
}
