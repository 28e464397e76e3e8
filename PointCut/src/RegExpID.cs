/*
 * Turns a wildcard name pattern into a regular expression and tests names against it.
 */
using System;
using System.Text.RegularExpressions;

namespace PointCut
{
    public class RegExpID : IDState
    {

		/// <summary>
		/// Dots are escaped before "*" becomes ".*", so the wildcard's own dot stays unescaped:
		/// "System.*" becomes "System\..*".
		/// </summary>
		public RegExpID(String toMatch) :base(toMatch)
		{
			//replace all "*" wildcards with ".*" regex wildcards.

            this.toMatch = this.toMatch.Replace(".", "\\.");
			this.toMatch = this.toMatch.Replace("*", ".*");
			this.toMatch = this.toMatch.Replace(" ", "\\s");
            this.toMatch = this.toMatch.Replace("[", "\\[");
            this.toMatch = this.toMatch.Replace("]", "\\]");
            this.toMatch = this.toMatch.Replace("+", "\\+");
		}

		/// <summary>
		/// The expression is unanchored, so it matches anywhere in toCheck.
		/// </summary>
		public override bool check(String toCheck)
		{

            return Regex.IsMatch(toCheck, toMatch);
			

		}
    }
}
