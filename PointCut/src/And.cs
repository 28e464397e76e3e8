namespace PointCut{
	
	/// <summary>
	/// Matches only when both sub-patterns accept the same string; the right side is skipped once
	/// the left fails.
	/// </summary>
	public class And : Pattern{
		
		Pattern leftPattern;
		Pattern rightPattern;

		public And(Pattern leftPattern, Pattern rightPattern){
			this.leftPattern=leftPattern;
			this.rightPattern=rightPattern;
		}
			//is called by Classes to ask if a string is matched
		public override bool check(string toCheck) {
			return leftPattern.check(toCheck) && rightPattern.check(toCheck);
		}
	}//And
}//PointCut
