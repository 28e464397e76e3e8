/*
 * Constructor join point whose type string "ConstructorCall" selects its branch of the join point
 * table and its jptype match.
 */
using System.Collections;
using Interfaces;

namespace PointCut
{
    public class ConstructorCall : ConstructorJoinPoint
    {
        public ConstructorCall(ArrayList timeArray, Pattern nameSpace, Pattern Class, ArrayList parameters)
            : base(timeArray, nameSpace, Class, parameters)
        {
        }

        protected override string getJoinPointType()
        {
            return "ConstructorCall";
        }
    }
}
