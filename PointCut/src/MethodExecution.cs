/*
 * Method-execution join point whose two constructors forward unchanged to MethodJoinPoint, one
 * taking plain strings and one taking prebuilt patterns with a parameter list.
 */
using System;
using System.Collections;
using Interfaces;

namespace PointCut{
	public class MethodExecution : MethodJoinPoint{
		
		public MethodExecution(ArrayList timeArray, String returnType, String nameSpace, String Class, String
					methodName, String parameters):base(timeArray, returnType, nameSpace,
						Class, methodName, parameters){}
		
		public MethodExecution(System.Collections.ArrayList timeArray, Pattern returnType, Pattern
					nameSpace, Pattern Class, Pattern methodName, ArrayList parameters):
						base(timeArray, returnType, nameSpace, Class, methodName, parameters){}
		
		/// <summary>
		/// This tag is the only thing that sets it apart from MethodCall, whose constructors take
		/// identical arguments.
		/// </summary>
		protected override String getJoinPointType(){
			return("MethodExecution");
		}
	}//MethodExecution
}//PointCut
