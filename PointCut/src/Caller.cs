using System;
using PointCut;

namespace Caller
{
    /// <summary>
    /// An advice that has been injected at a join point.
    /// </summary>
    public class AdviceInyected : MarshalByRefObject
    {
        private Advice advice;

        public AdviceInyected(Advice advice)
        {
            this.advice = advice;
        }
    }

    /// <summary>
    /// Runs an injected advice; the caller hands one in for each advice.
    /// </summary>
    public interface IExecute
    {
    }
}
