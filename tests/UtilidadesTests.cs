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

		/// <summary>
		/// Runs write against a file-only Escritor and returns what it wrote. The temporary file is
		/// deleted afterwards.
		/// </summary>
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
			// Generic arguments go in angle brackets with padding spaces. Types from the own
			// assembly get no [assembly] prefix, and nested types are joined with "/".
			Assert.Equal("class [mscorlib]System.Collections.Generic.List`1< int32  >  ", Written(e => e.PrintTypeInIL(typeof(List<int>), own)));
			Assert.Equal("class Tests.UtilidadesTests/Nested ", Written(e => e.PrintTypeInIL(typeof(Nested), own)));
			Assert.Equal("class [mscorlib]System.Collections.Generic.Dictionary`2< unsigned int32 , valuetype [mscorlib]System.DateTime  >  ", Written(e => e.PrintTypeInIL(typeof(Dictionary<uint, DateTime>), own)));
		}

		[Fact]
		public void WritesByteArraysAsHexPairs()
		{
			Assert.Equal("48 0A " + Environment.NewLine, Written(e => e.WriteLine(new byte[] { 0x48, 0x0A })));
		}

		[Fact]
		public void BoxUnBoxWritesByDirectionAndRefusesUnknownTypes()
		{
			// Direction 1 unboxes: a value type gets unbox then ldobj, while an array gets
			// castclass.
			Assert.Equal("  unbox int32" + Environment.NewLine + "  ldobj int32" + Environment.NewLine, Written(e => e.BoxUnBox(1, typeof(int))));
			Assert.Equal("castclass string[]" + Environment.NewLine, Written(e => e.BoxUnBox(1, typeof(string[]))));
			// Boxing writes no line ending.
			Assert.Equal("  box [mscorlib]System.Int32", Written(e => Assert.True(e.BoxUnBox(0, typeof(int)))));
			// An unsupported type returns false and writes nothing.
			Assert.Equal("", Written(e => Assert.False(e.BoxUnBox(1, typeof(Nested)))));
		}
	}
}
