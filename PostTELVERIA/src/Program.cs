/*
 * Rewrites a text file in place by running a fixed table of literal substitutions over its whole
 * contents. The table targets IL assembly text: it qualifies bare type names after ldtoken, turns
 * mscorlib primitive references into IL keywords, swaps two ldarga operands for ldarg forms and
 * adds an STAThreadAttribute line after .entrypoint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PostTELVERIA
{
    public class Program
    {
        #region Variables privadas
        /// <summary>
        /// Keys are case-sensitive literal text. Some entries match output of others, e.g.
        /// "valuetype uint8" exists only after "[mscorlib]System.Byte" became "uint8".
        /// </summary>
        private static IDictionary<string, string> sustituciones = new Dictionary<string, string>
        {
            { "ldtoken FTPNET", "ldtoken FTP.NET.FTPNET" },
            { "ldtoken FTPServer", "ldtoken FTP.Server.FTPServer" },
            { "ldtoken FTPConnectionHandler", "ldtoken FTP.Server.FTPConnectionHandler" },
            { "ldtoken Program", "ldtoken FTP.Server.Program" },
            { "[mscorlib]System.Byte", "uint8" },
            { "[mscorlib]System.Int32", "int32" },
            { "[mscorlib]System.Char", "char" },
            { "[mscorlib]System.String", "System.String" },
            { "valuetype uint8", "uint8" },
            { "valuetype char", "char" },
            { "valuetype int32", "int32" },
            { "ldtoken FTPItem[]", "ldtoken class FTP.NET.FTPItem[]" },
            { "castclass FTP.NET.FTPItem[]", "castclass class FTP.NET.FTPItem[]" },
            { "ldarga V_4", "ldarg.3" },
            { "ldarga V_2", "ldarg.1" },
            { " Int32", " int32" },
            { ".entrypoint", ".entrypoint \n .custom instance void [mscorlib]System.STAThreadAttribute::.ctor() = ( 01 00 00 00 ) " },
        };
        #endregion

        #region Entrypoint
        private static void Main(string[] args)
        {
            // Any other argument count does nothing and prints nothing.
            if (args != null && args.Length == 1)
            {
                new Program().Run(args[0]);
            }
        }
        #endregion

        #region Métodos públicos
        public void Run(string path)
        {
            string fileContent = File.ReadAllText(path);
            // Each pair replaces every occurrence in the text left by the previous pair.
            fileContent = sustituciones.Aggregate(fileContent, (current, sustitucion) => current.Replace(sustitucion.Key, sustitucion.Value));
            // Overwrites the input file; there is no separate output path.
            File.WriteAllText(path, fileContent);
            Console.WriteLine("File generated");
        }
        #endregion
    }
}
