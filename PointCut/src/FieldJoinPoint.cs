/*
 * Base for field-access join points. It selects recorded field join points by namespace, class and
 * field-name patterns plus the time flags, and answers whether a single field-access description
 * is covered. Subclasses supply only getJoinPointType, whose string picks the branch of the join
 * point table and must equal jptype in ToBeInjected. Inject and InjectRemote share one traversal
 * and differ only in the advice bookkeeping call made before SetUnSet updates the matched leaf.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Interfaces;
using System.Collections;
using Caller;

namespace PointCut
{
    public abstract class FieldJoinPoint : JoinPoint
    {
        protected Pattern fieldType;
        protected Pattern nameSpace;
        protected Pattern Class;
        protected Pattern fieldName;

        public FieldJoinPoint(ArrayList timeArray, Pattern fieldType, Pattern nameSpace, Pattern Class, Pattern fieldName)
            : base(timeArray)
        {
            this.fieldType = fieldType;
            this.nameSpace = nameSpace;
            this.Class = Class;
            this.fieldName = fieldName;
        }

        /// <summary>
        /// joinPoints is nested as type → namespace → class → field name → time key → ArrayList,
        /// and it must contain a Hashtable under getJoinPointType(), since its Count is read
        /// directly. Unlike constructor join points, the member level is filtered by the fieldName
        /// pattern, so one pointcut can cover several fields of a class.
        /// </summary>
        public override void Inject(ref Hashtable joinPoints, bool unset, ref Dictionary<string, AdviceInyected> advicesInjected)
        {
            if (((Hashtable)joinPoints[getJoinPointType()]).Count != 0)
            {
                IDictionaryEnumerator NAMESPACES = ((Hashtable)joinPoints[getJoinPointType()]).GetEnumerator();
                while (NAMESPACES.MoveNext())//for all namespaces    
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
                                IDictionaryEnumerator FIELDS = ((Hashtable)CLASS.Value).GetEnumerator();
                                while (FIELDS.MoveNext())//for all members
                                {
                                    string field = FIELDS.Key.ToString();
                                    if (this.fieldName.check(field))
                                    {
                                        IDictionaryEnumerator TIME = ((Hashtable)FIELDS.Value).GetEnumerator();
                                        while (TIME.MoveNext())
                                        {
                                            string t = TIME.Key.ToString();
                                            // Example: time built from {"after","around"}
                                            // processes the "after" and "around" leaves and skips
                                            // "before". The comparison is exact and
                                            // case-sensitive.
                                            if ((t.CompareTo("after") == 0 && time.GetAfter()) || (t.CompareTo("before") == 0 && time.GetBefore()) || (t.CompareTo("around") == 0 && time.GetAround()))
                                            {
                                                // Runs once per matching leaf. The full advice list
                                                // goes to the bookkeeping call first. Then the leaf
                                                // list, reached again from the root and equal to
                                                // TIME.Value, is updated with only DYNAMIC and
                                                // STATIC_DYNAMIC advices. The unset flag decides the
                                                // direction for both calls.
                                                this.AddDeleteDomainsObjects(this.GetAdviceList(), unset, ref advicesInjected);
                                                this.SetUnSet((ArrayList)((Hashtable)((Hashtable)((Hashtable)((Hashtable)joinPoints[getJoinPointType()])[ns])[Classes])[field])[t], unset, this.GetAdviceListDynamic());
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
        /// Mirrors Inject step by step, but records through AddDeleteDomainsObjectsRemote, which
        /// takes both the execute dictionary and the injected-remote dictionary by reference.
        /// </summary>
        public override void InjectRemote(ref Hashtable joinPoints, bool unset, ref Dictionary<string, IExecute> advicesExecute, ref Dictionary<string, AdviceInyected> advicesInjectedRemote)
        {
            if (((Hashtable)joinPoints[getJoinPointType()]).Count != 0)
            {
                IDictionaryEnumerator NAMESPACES = ((Hashtable)joinPoints[getJoinPointType()]).GetEnumerator();
                while (NAMESPACES.MoveNext())//for all namespaces    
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
                                IDictionaryEnumerator FIELDS = ((Hashtable)CLASS.Value).GetEnumerator();
                                while (FIELDS.MoveNext())//for all members
                                {
                                    string field = FIELDS.Key.ToString();
                                    if (this.fieldName.check(field))
                                    {
                                        IDictionaryEnumerator TIME = ((Hashtable)FIELDS.Value).GetEnumerator();
                                        while (TIME.MoveNext())
                                        {
                                            string t = TIME.Key.ToString();
                                            if ((t.CompareTo("after") == 0 && time.GetAfter()) || (t.CompareTo("before") == 0 && time.GetBefore()) || (t.CompareTo("around") == 0 && time.GetAround()))
                                            {
                                                this.AddDeleteDomainsObjectsRemote(this.GetAdviceList(), unset, ref advicesExecute, ref advicesInjectedRemote);
                                                this.SetUnSet((ArrayList)((Hashtable)((Hashtable)((Hashtable)((Hashtable)joinPoints[getJoinPointType()])[ns])[Classes])[field])[t], unset, this.GetAdviceListDynamic());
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
        /// All four tests must pass: the exact jptype, then the namespace, class and member-name
        /// patterns, then the moment flag. Example: a FieldSet with only before set answers false
        /// for jptype "FieldReference" and for Time.AFTER.
        /// </summary>
        public override bool ToBeInjected(string ns, string cl, string member, string jptype, Interfaces.Time time)
        {
            if (jptype.CompareTo(this.getJoinPointType()) == 0)
            {
                if (this.nameSpace.check(ns))
                {
                    if (this.Class.check(cl))
                    {
                        if (this.fieldName.check(member))
                        {
                            if ((time == Interfaces.Time.BEFORE && this.time.GetBefore()) || (time == Interfaces.Time.AFTER && this.time.GetAfter()) || (time == Interfaces.Time.AROUND && this.time.GetAround()))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
