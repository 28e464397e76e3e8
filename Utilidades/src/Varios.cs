using System;
namespace Utilidades
{
	public class Varios
	{
		public Varios(){}
		/// <summary>
		/// Every value type counts as boxable, enums and primitives included. All reference types
		/// give false.
		/// </summary>
		public static bool escBoxeable(System.Type tipo){
			if(tipo.IsValueType){
			// enums primitivos clases sellect clase
				return true;
			}
			else // solo referencias no boxeables
			{
				return false;
			}
		}
	}//fin clase varios
}//fin namespace
