/*
 * Field join point whose type string "FieldReference" selects its branch of the join point table
 * and its jptype match.
 */
using Interfaces;
using System.Collections;

namespace PointCut
{
    public class FieldReference : FieldJoinPoint
    {
        public FieldReference(ArrayList timeArray, Pattern fieldType, Pattern nameSpace, Pattern Class, Pattern fieldName)
            : base(timeArray, fieldType, nameSpace, Class, fieldName)
        {
        }

        protected override string getJoinPointType()
        {
            return "FieldReference";
        }
    }
}
