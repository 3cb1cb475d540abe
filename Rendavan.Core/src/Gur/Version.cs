using System;

namespace Rendavan.Gur
{
	/// <summary>
	/// A version string such as "2.01.15" or "1.2b", compared component by component: the leading
	/// digits of two components compare as numbers, the rest as text, and a missing component
	/// counts as "0".
	/// </summary>
	public class Version
	{
		private string version;

		public Version(string version)
		{
			this.version = version.Trim();
		}

		/// <summary>
		/// True when this version matches the pattern: "v" is v itself, "v^" is v or later, "^v" is
		/// v or earlier, and "a^b" is from a to b.
		/// </summary>
		public bool CompareTo(string pattern)
		{
			int caret = pattern.IndexOf('^');
			if (caret < 0)
				return Compare(version, pattern.Trim()) == 0;
			string low = pattern.Substring(0, caret).Trim();
			string high = pattern.Substring(caret + 1).Trim();
			return (low.Length == 0 || Compare(version, low) >= 0) && (high.Length == 0 || Compare(version, high) <= 0);
		}

		private static int Compare(string a, string b)
		{
			string[] x = a.Split('.');
			string[] y = b.Split('.');
			for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
			{
				int c = CompareComponent(i < x.Length ? x[i].Trim() : "0", i < y.Length ? y[i].Trim() : "0");
				if (c != 0)
					return c;
			}
			return 0;
		}

		private static int CompareComponent(string a, string b)
		{
			string na = Digits(a);
			string nb = Digits(b);
			if (na.Length == 0 || nb.Length == 0)
				return String.CompareOrdinal(a, b);
			// Numbers compare by length once their leading zeros are gone, then digit by digit.
			string ta = na.TrimStart('0');
			string tb = nb.TrimStart('0');
			int c = ta.Length != tb.Length ? ta.Length - tb.Length : String.CompareOrdinal(ta, tb);
			return c != 0 ? c : String.CompareOrdinal(a.Substring(na.Length), b.Substring(nb.Length));
		}

		private static string Digits(string s)
		{
			int n = 0;
			while (n < s.Length && Char.IsDigit(s[n]))
				n++;
			return s.Substring(0, n);
		}
	}
}
