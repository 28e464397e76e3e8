/*
 * Constructor join point that passes every argument unchanged to ConstructorJoinPoint and adds
 * only its own type name.
 */
using System;
using System.Collections;
using Interfaces;

namespace PointCut{
	public class ConstructorExecution : ConstructorJoinPoint{
		
		public ConstructorExecution(ArrayList timeArray, Pattern nameSpace, Pattern Class,
					ArrayList parameters):base(timeArray, nameSpace, Class, parameters){}
		
		protected override String getJoinPointType(){
			return("ConstructorExecution");
		}
	}//ConstructorExecution
}//PointCut
