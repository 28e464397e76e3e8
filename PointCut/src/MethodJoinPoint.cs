/*
 * Selects method join points by namespace, class and method name and applies this join point's
 * advice to them. Inject and InjectRemote walk the joinPoints table, which is nested as join point
 * type, then namespace, class, method and time string, down to an ArrayList at each time key. Each
 * level is filtered by the matching Pattern, and the walk ends at the time buckets enabled in the
 * inherited Time flags. At each matching bucket the advice is first registered or removed through
 * AddDeleteDomainsObjects or its remote variant, and then SetUnSet is run on that bucket.
 * ToBeInjected applies the same namespace, class, method and time rules to a single member without
 * touching any table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Interfaces;
using Caller;

namespace PointCut
{
    /// <summary>
    /// Method join point: selects by namespace, class and method name. The returnType pattern and
    /// the parameters are stored but not used for matching.
    /// </summary>
    public abstract class MethodJoinPoint : JoinPoint
    {
        protected bool paramWildCard;

        protected Pattern returnType;

        protected Pattern nameSpace;

        protected Pattern Class;

        protected Pattern methodName;

        protected ArrayList parameters;

        /// <summary>
        /// The base constructor runs first, so the Time flags, the empty advice list and DYNAMIC
        /// injection are already set when these patterns are stored.
        /// </summary>
        public MethodJoinPoint(ArrayList timeArray, Pattern returnType, Pattern nameSpace, Pattern Class, Pattern methodName, ArrayList parameters)
            : base(timeArray)
        {
            this.paramWildCard = true;
            this.returnType = returnType;
            this.nameSpace = nameSpace;
            this.Class = Class;
            this.methodName = methodName;
            this.parameters = parameters;                     
        }

        /// <summary>
        /// Each text becomes an Identifier, so a "*" in it makes a wildcard pattern.
        /// </summary>
        public MethodJoinPoint(ArrayList timeArray, string returnType, string nameSpace, string Class, string methodName, string parameters)
            : this(timeArray, new Identifier(returnType), new Identifier(nameSpace), new Identifier(Class), new Identifier(methodName), new ArrayList(new object[] { new Identifier(parameters) }))
        {
        }

        /// <summary>
        /// Same nested table walk as in FieldJoinPoint, with method names checked against
        /// methodName at the member level.
        /// </summary>
        public override void Inject(ref Hashtable joinPoints, bool unset, ref Dictionary<string, AdviceInyected> advicesInjected)
        {
            // joinPoints must already hold a Hashtable under this subclass's type string. A
            // missing key yields null, and the Count access then throws NullReferenceException. An
            // empty table skips the whole walk.
            if (((Hashtable)joinPoints[getJoinPointType()]).Count != 0)
            {
                IDictionaryEnumerator NAMESPACES = ((Hashtable)joinPoints[getJoinPointType()]).GetEnumerator();
                while (NAMESPACES.MoveNext())
                {
                    string ns = NAMESPACES.Key.ToString();
                    // When a namespace fails its pattern, none of its classes or methods are
                    // visited.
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
                                    if (this.methodName.check(method))
                                    {
                                        // Under a matched method, each key is a time string and
                                        // each value is the ArrayList that SetUnSet receives.
                                        IDictionaryEnumerator TIME = ((Hashtable)METHODS.Value).GetEnumerator();
                                        while (TIME.MoveNext())
                                        {
                                            string t = TIME.Key.ToString();
                                            // For example, a join point built with timeArray
                                            // ["before"] acts only on a "before" bucket. An
                                            // "after" bucket under the same matched method is
                                            // passed over.
                                            if ((t.CompareTo("after") == 0 && time.GetAfter()) || (t.CompareTo("before") == 0 && time.GetBefore()) || (t.CompareTo("around") == 0 && time.GetAround()))
                                            {
                                                // This runs once for each matching time bucket. A
                                                // method with both "before" and "after" buckets,
                                                // both enabled, therefore gets this call twice with
                                                // the same full advice list.
                                                this.AddDeleteDomainsObjects(this.GetAdviceList(), unset, ref advicesInjected);
                                                // The bucket is looked up again through the full key
                                                // path ns, Classes, method and t, so it is the same
                                                // list the TIME enumerator is on. Only DYNAMIC and
                                                // STATIC_DYNAMIC advice is passed here, so STATIC
                                                // advice given through SetAdviceList reaches
                                                // AddDeleteDomainsObjects but not this bucket.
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
        /// Remote variant of Inject, with the same matching rules.
        /// </summary>
        public override void InjectRemote(ref Hashtable joinPoints, bool unset, ref Dictionary<string, IExecute> advicesExecute, ref Dictionary<string, AdviceInyected> advicesInjectedRemote)
        {
            // The same precondition holds as in Inject: a missing type key makes this cast null
            // and the Count access throws.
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
                                    if (this.methodName.check(method))
                                    {
                                        IDictionaryEnumerator TIME = ((Hashtable)METHODS.Value).GetEnumerator();
                                        while (TIME.MoveNext())
                                        {
                                            string t = TIME.Key.ToString();
                                            if ((t.CompareTo("after") == 0 && time.GetAfter()) || (t.CompareTo("before") == 0 && time.GetBefore()) || (t.CompareTo("around") == 0 && time.GetAround()))
                                            {
                                                // Both dictionaries are passed by ref, so the remote
                                                // registration step can replace them as well as
                                                // change their entries.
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
        /// All four conditions must hold, and jptype is compared ordinally with this subclass's
        /// type string.
        /// </summary>
        public override bool ToBeInjected(string ns, string cl, string member, string jptype, Interfaces.Time time)
        {
            // The type string is checked first, so a join point of another kind returns false
            // without any pattern being consulted.
            if (jptype.CompareTo(this.getJoinPointType()) == 0)
            {
                if (this.nameSpace.check(ns))
                {
                    if (this.Class.check(cl))
                    {
                        if (this.methodName.check(member))
                        {
                            // For example, a join point built from ["before", "after"] returns
                            // true for BEFORE and AFTER but false for AROUND. Any other Time value
                            // also falls through to false.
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
