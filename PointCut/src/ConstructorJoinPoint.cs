/*
 * Base for constructor join points. It matches the namespace and class patterns and the time flags
 * against a nested table of recorded join points, and also against single join point descriptions.
 * The subclass's getJoinPointType string selects the top-level branch of the table and must equal
 * the jptype passed to ToBeInjected. Inject does local advice bookkeeping, while InjectRemote also
 * passes the execution dictionary. Both then update the matched leaf list through SetUnSet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Interfaces;
using Caller;

namespace PointCut
{
    public abstract class ConstructorJoinPoint : JoinPoint
    {
        protected bool paramWildCard;

        protected Pattern nameSpace;

        protected Pattern Class;

        protected ArrayList parameters;
        

        public ConstructorJoinPoint(ArrayList timeArray, Pattern nameSpace, Pattern Class, ArrayList parameters): base(timeArray) 
        {
            this.paramWildCard = true;
            this.nameSpace = nameSpace;
            this.Class = Class;
            this.parameters = parameters;
        }

        /// <summary>
        /// Walks joinPoints, laid out as join point type → namespace → class → member → time key
        /// ("after", "before" or "around") → ArrayList. joinPoints must hold a Hashtable under
        /// getJoinPointType(), because its Count is read without a null check. Only the member key
        /// ".ctor" is visited, so static constructors (".cctor") are never matched here.
        /// </summary>
        public override void Inject(ref Hashtable joinPoints, bool unset, ref Dictionary<string, AdviceInyected> advicesInjected)
        {
            if (((Hashtable)joinPoints[getJoinPointType()]).Count != 0)
            {
                IDictionaryEnumerator NAMESPACES = ((Hashtable)joinPoints[getJoinPointType()]).GetEnumerator();
                while (NAMESPACES.MoveNext()) 
                {
                    string ns = NAMESPACES.Key.ToString();
                    if (this.nameSpace.check(ns))
                    {

                        IDictionaryEnumerator CLASS = ((Hashtable)NAMESPACES.Value).GetEnumerator();
                        while (CLASS.MoveNext())
                        {
                            string Classes = CLASS.Key.ToString();

                            if (this.Class.check(Classes))
                            {
                                IDictionaryEnumerator METHODS = ((Hashtable)CLASS.Value).GetEnumerator();
                                while (METHODS.MoveNext())
                                {
                                    string method = METHODS.Key.ToString();
                                    if (".ctor".CompareTo(method) == 0)
                                    {
                                        IDictionaryEnumerator TIME = ((Hashtable)METHODS.Value).GetEnumerator();
                                        while (TIME.MoveNext())
                                        {
                                            string t = TIME.Key.ToString();
                                            // A time key matches only if its flag is set in
                                            // this.time. For example, with time built from
                                            // {"before"}, only the "before" leaf is processed.
                                            // Keys are compared exactly and case-sensitively.
                                            if ((t.CompareTo("after") == 0 && time.GetAfter()) || (t.CompareTo("before") == 0 && time.GetBefore()) || (t.CompareTo("around") == 0 && time.GetAround()))
                                            {
                                                // Runs once per matching time leaf, so a constructor
                                                // with both "before" and "after" leaves passes the
                                                // full advice list twice. The leaf list is fetched
                                                // again from the root and is the same object as
                                                // TIME.Value. That leaf receives only the
                                                // dynamic-capable advices, while
                                                // AddDeleteDomainsObjects gets the whole list, and
                                                // unset is forwarded to both.
                                                this.AddDeleteDomainsObjects(this.GetAdviceList(), unset, ref advicesInjected);
                                                this.SetUnSet((ArrayList)((Hashtable)((Hashtable)((Hashtable)((Hashtable)joinPoints[getJoinPointType()])[ns])[Classes])[method])[t], unset, this.GetAdviceListDynamic());
                                            }
                                        }

                                    }
                                }

                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Same traversal and filters as Inject. The only difference is that matching leaves go
        /// through AddDeleteDomainsObjectsRemote, which also receives the advicesExecute
        /// dictionary.
        /// </summary>
        public override void InjectRemote(ref Hashtable joinPoints, bool unset, ref Dictionary<string, IExecute> advicesExecute, ref Dictionary<string, AdviceInyected> advicesInjectedRemote)
        {
            if (((Hashtable)joinPoints[getJoinPointType()]).Count != 0)
            {
                IDictionaryEnumerator NAMESPACES = ((Hashtable)joinPoints[getJoinPointType()]).GetEnumerator();
                while (NAMESPACES.MoveNext()) //for all namespaces
                {
                    string ns = NAMESPACES.Key.ToString();
                    if (this.nameSpace.check(ns))
                    {

                        IDictionaryEnumerator CLASS = ((Hashtable)NAMESPACES.Value).GetEnumerator();
                        while (CLASS.MoveNext())//for all classes
                        {
                            string Classes = CLASS.Key.ToString();

                            if (this.Class.check(Classes))
                            {
                                IDictionaryEnumerator METHODS = ((Hashtable)CLASS.Value).GetEnumerator();
                                while (METHODS.MoveNext()) //for all members
                                {
                                    string method = METHODS.Key.ToString();
                                    if (".ctor".CompareTo(method) == 0)
                                    {
                                        IDictionaryEnumerator TIME = ((Hashtable)METHODS.Value).GetEnumerator();
                                        while (TIME.MoveNext())
                                        {
                                            string t = TIME.Key.ToString();
                                            if ((t.CompareTo("after") == 0 && time.GetAfter()) || (t.CompareTo("before") == 0 && time.GetBefore()) || (t.CompareTo("around") == 0 && time.GetAround()))
                                            {
                                                this.AddDeleteDomainsObjectsRemote(this.GetAdviceList(), unset, ref advicesExecute, ref advicesInjectedRemote);
                                                this.SetUnSet((ArrayList)((Hashtable)((Hashtable)((Hashtable)((Hashtable)joinPoints[getJoinPointType()])[ns])[Classes])[method])[t], unset, this.GetAdviceListDynamic());
                                            }
                                        }

                                    }
                                }

                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Checks one join point description: jptype must equal getJoinPointType() exactly, the
        /// namespace and class must match their patterns, and the requested moment's flag must be
        /// set. member is not consulted, so any member name passes once the other tests do.
        /// </summary>
        public override bool ToBeInjected(string ns, string cl, string member, string jptype, Interfaces.Time time)
        {
            if (jptype.CompareTo(this.getJoinPointType()) == 0)
            {
                if (this.nameSpace.check(ns))
                {
                    if (this.Class.check(cl))
                    {
                        // Maps the Interfaces.Time moment to the corresponding flag of this.time;
                        // any other enum value gives false.
                        if ((time == Interfaces.Time.BEFORE && this.time.GetBefore()) || (time == Interfaces.Time.AFTER && this.time.GetAfter()) || (time == Interfaces.Time.AROUND && this.time.GetAround()))
                        {
                            return true;
                        }                        
                    }
                }
            }

            return false;
        }
    }
}
