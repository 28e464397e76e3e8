namespace PointCut{
	
	public class Not : Pattern{
		
		Pattern pattern;

		public Not(Pattern pattern){
			this.pattern=pattern;
		}
			//is called by Classes to ask if a string is matched
		public override bool check(string toCheck) {
			// Inverts the inner pattern, so a null inner pattern fails here.
			return !pattern.check(toCheck);
		}
	}//Not
}//PointCut
