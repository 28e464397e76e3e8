/*
 * Field join point whose type string "FieldSet" selects its branch of the join point table and the
 * jptype it accepts.
 */
using System.Reflection.Emit;
using Interfaces;
using System.Collections;

namespace PointCut
{
    public class FieldSet : FieldJoinPoint
    {
        public FieldSet(ArrayList timeArray, Pattern fieldType, Pattern nameSpace, Pattern Class, Pattern fieldName)
            : base(timeArray, fieldType, nameSpace, Class, fieldName)
        {
        }

        protected override string getJoinPointType()
        {
            return "FieldSet";
        }
    }
}
