using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Utilidades;
using Xunit;

namespace Tests
{
	public class UtilidadesTests
	{
		public class Nested { }

		private static string Written(Action<Escritor> write)
		{
			string path = Path.GetTempFileName();
			write(new Escritor(Escritor.donde_escribo.solo_fichero, path));
			string text = File.ReadAllText(path);
			File.Delete(path);
			return text;
		}

		[Fact]
		public void PrintsGenericAndNestedTypesInIL()
		{
			Assembly own = typeof(UtilidadesTests).Assembly;
			Assert.Equal("class [mscorlib]System.Collections.Generic.List`1< int32  >  ", Written(e => e.PrintTypeInIL(typeof(List<int>), own)));
			Assert.Equal("class Tests.UtilidadesTests/Nested ", Written(e => e.PrintTypeInIL(typeof(Nested), own)));
		}

		[Fact]
		public void BoxUnBoxWritesByDirectionAndRefusesUnknownTypes()
		{
			Assert.Equal("  unbox int32" + Environment.NewLine + "  ldobj int32" + Environment.NewLine, Written(e => e.BoxUnBox(1, typeof(int))));
			Assert.Equal("castclass string[]" + Environment.NewLine, Written(e => e.BoxUnBox(1, typeof(string[]))));
			// In box direction the IL spelling is looked up; a runtime type name matches nothing.
			Assert.Equal("", Written(e => Assert.False(e.BoxUnBox(0, typeof(int)))));
			Assert.Equal("", Written(e => Assert.False(e.BoxUnBox(1, typeof(Nested)))));
		}
	}
}
