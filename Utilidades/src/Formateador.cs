/*
 * String helpers for writing IL names: quote reserved or unusual identifiers, drop a trailing ".s"
 * suffix, and cut a type name at its first '[' or '&'.
 */
using System;
namespace Utilidades
{
	public class Formateador
	{
		public Formateador(){}
		public static string NoKeyWord(string cadena){
			string resultado=cadena;
			// Quotes four exact keywords, any hyphenated name, or one with accented vowels or ñ in
			// either case, e.g. "Año" becomes "'Año'".
			if(cadena.CompareTo("error")==0 | cadena.CompareTo("value")==0 |
			cadena.CompareTo("object")==0  | cadena.CompareTo("method")==0 
					| cadena.IndexOf("-")!=-1){
				resultado="'"+cadena+"'";
			}
			else if(cadena.ToLower().IndexOf("á")!=-1 |
			        cadena.ToLower().IndexOf("é")!=-1 |
			        cadena.ToLower().IndexOf("í")!=-1 |
			        cadena.ToLower().IndexOf("ó")!=-1 |
			        cadena.ToLower().IndexOf("ú")!=-1 |
			        cadena.ToLower().IndexOf("ñ")!=-1 )
			{
				resultado="'"+cadena+"'";
			}			
				return resultado;
		}
		public static string SaltoLargo(string cadena){
			string resultado=cadena;
			if(cadena.EndsWith(".s")){
				// E.g. "br.s" gives "br".
				resultado=cadena.Substring(0,cadena.Length-2);
			}
			return resultado;
		}
		public static string SinCorchetes(string cadena){
			// "Int32[]" and "Int32&" both give "Int32", which BoxUnBox matches against its table.
			int posicion =cadena.IndexOfAny("[&".ToCharArray());
			string resultado=cadena;
			if(posicion!=-1){
				resultado= cadena.Substring(0,posicion);
			}
			return resultado;
		}
	}
}
