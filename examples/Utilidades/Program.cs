using System;
using System.Collections.Generic;
using System.Reflection;
using Utilidades;

namespace Examples
{
	public class Own { }

	public class Program
	{
		// Writes a few types in IL form, then a box and an unbox instruction, to the console and to tipos.il.
		public static void Main()
		{
			Escritor escritor = new Escritor(Escritor.donde_escribo.consola_fichero, "tipos.il");
			Assembly este = Assembly.GetExecutingAssembly();
			foreach (Type t in new Type[] { typeof(int), typeof(string[]), typeof(List<string>), typeof(Own) })
			{
				escritor.PrintTypeInIL(t, este);
				escritor.WriteLine();
			}
			escritor.BoxPrimitiveEnum(typeof(int));
			escritor.BoxUnBox(1, typeof(int));
		}
	}
}
