/*
 * Method-call join point whose two constructors forward unchanged to MethodJoinPoint; the only
 * behavior it adds is the type name returned below.
 */
using System;
using System.Collections;
using Interfaces;

namespace PointCut{
	public class MethodCall : MethodJoinPoint{
		
		public MethodCall(ArrayList timeArray, String returnType, String nameSpace, String Class, String
					methodName, String parameters):base(timeArray, returnType, nameSpace,
						Class, methodName, parameters){}
		
		/// <summary>
		/// Pattern overload: callers pass prebuilt patterns and a parameter list instead of the
		/// plain strings taken above.
		/// </summary>
		public MethodCall(System.Collections.ArrayList timeArray, Pattern
					returnType, Pattern nameSpace, Pattern Class, Pattern methodName, ArrayList 
						parameters):
						base(timeArray, returnType, nameSpace, Class, methodName, parameters){}
		
		protected override String getJoinPointType(){
			return("MethodCall");
		}
	}//MethodCall
}//PointCut
