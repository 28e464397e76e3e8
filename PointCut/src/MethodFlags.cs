using System;
using System.Collections;

/*
 Description:
 Store in a Sorted Array attributes of a method
*/


namespace PointCut{
	public class MethodFlags : MarshalByRefObject{

		//enum with differente methods of access
		internal enum Accesos {public_access = 0, protected_access, private_access };

		public MethodFlags(string cadena){
			
			//Sorted Arrat that stores the flags of a method and the order per flags
			SortedList datos = new SortedList();
			// Any failure while filling the list is printed, not rethrown, so construction always
			// completes.
			try {
				datos.Add(Accesos.private_access,null);
				datos.Add(Accesos.public_access,null);
				datos.Add(Accesos.private_access,null);
				datos.Add(Accesos.public_access,null);
			} catch (Exception e) {
				Console.WriteLine( "Exception: " + e.ToString() );
			}
			Console.WriteLine(datos.Count);
		}

	}//end class
}//end namespace
