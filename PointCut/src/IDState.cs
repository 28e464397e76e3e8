/*
 * Base for matchers that keep a pattern string and test names against it.
 */
using System;

namespace PointCut
{
    public abstract class IDState
    {
        protected String toMatch;
        public abstract bool check(string toCheck);

        public IDState(string toMatch)
        {
            this.toMatch = toMatch;
        }
    }
}
