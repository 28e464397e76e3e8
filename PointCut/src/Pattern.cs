/*
 * Abstract name matcher, shared by reference across application domains through
 * MarshalByRefObject.
 */
using System;

namespace PointCut
{
    public abstract class Pattern:MarshalByRefObject
    {
        public abstract bool check(string toCheck);

        protected Pattern() 
        { 
        }
    }
}
