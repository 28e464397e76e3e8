/*
 * A name matches when either pattern matches; the right pattern is checked only if the left one
 * fails.
 */
namespace PointCut
{
    public class Or : Pattern
    {
        private Pattern leftPattern;
        private Pattern rightPattern;
        
        public Or(Pattern leftPattern,Pattern rightPattern) 
        {
            this.leftPattern = leftPattern;
            this.rightPattern = rightPattern;
        }

        public override bool check(string toCheck)
        {
            return leftPattern.check(toCheck) || rightPattern.check(toCheck);
        }
    }
}
