namespace PointCut{
	
	public class SimpleID : IDState{
		public SimpleID(string toMatch) : base(toMatch){}
		//is called by Classes to ask if a string is matched
		public override bool check(string toCheck) {
			// Exact, case-sensitive comparison; no wildcards are handled here.
			return toMatch.CompareTo(toCheck) == 0;
		}
	}//SimpleID
}//PointCut
