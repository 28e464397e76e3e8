using System;
using System.Collections;
using System.Collections.Generic;
using Interfaces;
using Caller;

namespace PointCut
{
    /// <summary>
    /// Base of every join point: what it injects into a join point table and whether a member is
    /// to be injected, plus the helpers that keep the table and the injected advice dictionaries
    /// in step.
    /// </summary>
    public abstract class PointCut : MarshalByRefObject
    {
        public abstract void Inject(ref Hashtable joinPoints, bool unset, ref Dictionary<string, AdviceInyected> advicesInjected);

        public abstract void InjectRemote(ref Hashtable joinPoints, bool unset, ref Dictionary<string, IExecute> advicesExecute, ref Dictionary<string, AdviceInyected> advicesInjectedRemote);

        public abstract bool ToBeInjected(string ns, string cl, string member, string jptype, Interfaces.Time time);

        /// <summary>
        /// Puts each dynamic advice into the join point's list once, or takes it out when unset.
        /// </summary>
        protected void SetUnSet(ArrayList joinPointAdvices, bool unset, ArrayList dynamicAdvices)
        {
            foreach (Advice advice in dynamicAdvices)
            {
                if (unset)
                    joinPointAdvices.Remove(advice);
                else if (!joinPointAdvices.Contains(advice))
                    joinPointAdvices.Add(advice);
            }
        }

        /// <summary>
        /// Keeps one AdviceInyected per injected advice, keyed by the advice's id.
        /// </summary>
        protected void AddDeleteDomainsObjects(ArrayList advices, bool unset, ref Dictionary<string, AdviceInyected> advicesInjected)
        {
            foreach (Advice advice in advices)
            {
                if (unset)
                    advicesInjected.Remove(advice.GetId());
                else if (!advicesInjected.ContainsKey(advice.GetId()))
                    advicesInjected.Add(advice.GetId(), new AdviceInyected(advice));
            }
        }

        /// <summary>
        /// Same as AddDeleteDomainsObjects; on unset the advice's executor is dropped too.
        /// </summary>
        protected void AddDeleteDomainsObjectsRemote(ArrayList advices, bool unset, ref Dictionary<string, IExecute> advicesExecute, ref Dictionary<string, AdviceInyected> advicesInjectedRemote)
        {
            this.AddDeleteDomainsObjects(advices, unset, ref advicesInjectedRemote);
            if (unset)
                foreach (Advice advice in advices)
                    advicesExecute.Remove(advice.GetId());
        }
    }
}
