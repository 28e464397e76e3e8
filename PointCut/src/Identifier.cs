namespace PointCut{
	
	public class Identifier : Pattern{
		IDState state;
		
		/// <summary>
		/// Any "*" in the text switches to pattern matching; otherwise only an exact match is
		/// accepted.
		/// </summary>
		public Identifier(string toMatch){
			if( toMatch.IndexOf("*") != -1 )
				state = new RegExpID(toMatch);
			else
				state = new SimpleID(toMatch);
		}
		public Identifier(IDState state){
			this.state=state;
		}
		//is called by Classes to ask if a string is matched
		public override bool check(string toCheck) {
			return state.check(toCheck);
		}
			
	}//Identifier
}//PointCut
