/*
 * A wildcard matcher that turns a pattern with '*' into an anchored, compiled regular expression;
 * equality and hashing use the pattern text.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace aries.util
{
    public class StarPatternMatch : IEquatable<StarPatternMatch>
    {
        private readonly string _starPattern;
        private readonly Regex _regPattern;

        public StarPatternMatch(string starPattern)
        {
            _starPattern = starPattern;
            var builder = new StringBuilder();
            builder.Append("^");

            foreach (char ch in _starPattern)
            {
                builder.Append((ch == '*') ? ".*" : Regex.Escape(ch.ToString()));
            }

            builder.Append("$");
            _regPattern = new Regex(builder.ToString(), RegexOptions.Compiled);
        }

        public bool match(string text)
        {
            return _regPattern.IsMatch(text);
        }

        public override int GetHashCode()
        {
            return _starPattern.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Compares the pattern with obj.ToString(), so a plain string holding the same pattern
            // also counts as equal.
            return _starPattern == obj.ToString();
        }

        public override string ToString()
        {
            return _starPattern;
        }

        public bool Equals(StarPatternMatch other)
        {
            if (other == null)
            {
                return false;
            }

            return _starPattern == other._starPattern;
        }
    }
}
