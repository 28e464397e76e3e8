/*
 * Holds three flags that say at which moments, after, before or around, a join point applies. Join
 * points read them when walking time keys and when answering ToBeInjected. As a
 * MarshalByRefObject, it is used by reference across application domains.
 */
using System;
using System.Collections;

namespace PointCut
{
    //Used to indicate when to inject.
    public class Time:MarshalByRefObject
    {
        private bool after;

        public bool GetAfter() 
        {
            return after;
        }

        private bool before;

        public bool GetBefore() 
        {
            return before;
        }

        private bool around;

        public bool GetAround() 
        {
            return around;
        }

        public Time(bool after, bool before, bool around)
        {
            this.after = after;
            this.before = before;
            this.around = around;
        }

        /// <summary>
        /// Sets the flag for each string in the list that matches exactly; other strings are
        /// ignored, and an empty list enables no flag. Every element must be a string, or the
        /// foreach cast throws.
        /// </summary>
        public Time(ArrayList lista)
        {
            foreach (string s in lista)
            {
                if (s.CompareTo("after") == 0)
                {
                    this.after = true;

                }
                else if (s.CompareTo("before") == 0)
                {
                    this.before = true;
                }
                else if (s.CompareTo("around") == 0)
                {
                    this.around = true;
                }
            }
        }



    }
}
