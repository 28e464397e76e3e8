using System.IO;
using PostTELVERIA;
using Xunit;

namespace Tests
{
	public class PostTELVERIATests
	{
		[Fact]
		public void RewritesTheFileByTheTableInOrder()
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "ldtoken FTPNET\nbox valuetype [mscorlib]System.Int32\nldarga V_2\n.entrypoint\n");

			// Run overwrites the file in place. .entrypoint gains an STAThreadAttribute line, and
			// ldarga V_2 becomes ldarg.1.
			new Program().Run(path);

			// "[mscorlib]System.Int32" becomes "int32" first, then "valuetype int32" becomes "int32".
			Assert.Equal("ldtoken FTP.NET.FTPNET\nbox int32\nldarg.1\n.entrypoint \n .custom instance void [mscorlib]System.STAThreadAttribute::.ctor() = ( 01 00 00 00 ) \n", File.ReadAllText(path));
			File.Delete(path);
		}
	}
}
