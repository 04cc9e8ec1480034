using System.Text.RegularExpressions;

namespace aries.extension
{
	/// <summary>
	/// One URL replacement rule of replace_url_regex: every match of the pattern is replaced, and
	/// the replacement may refer to groups ($1).
	/// </summary>
	public class ReplaceRegexp
	{
		private readonly Regex _regex;
		private readonly string _replacement;

		/// <summary>Throws ArgumentException for a pattern that does not parse.</summary>
		public ReplaceRegexp(string pattern, string replacement)
		{
			_regex = new Regex(pattern, RegexOptions.Compiled);
			_replacement = replacement;
		}

		public string Replace(string text)
		{
			return text == null ? null : _regex.Replace(text, _replacement);
		}
	}
}
