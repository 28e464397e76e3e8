/*
 * Reads a process path and its arguments from process.xml, passes them to
 * HiPerfMemory.ProcessInfo, then waits for console input before exiting.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Xml;

using Evaluation.Memory;

namespace Memory
{
    class Program
    {
        static void Main(string[] args)
        {
            HiPerfMemory hiPerfMemory = new HiPerfMemory();
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps loading from fetching external resources such as DTDs or
            // entities.
            doc.XmlResolver = null;

            doc.Load("process.xml");

            // If either element is missing, SelectSingleNode returns null and InnerText throws.
            string process = doc.SelectSingleNode("//config/process").InnerText;
            string arguments = doc.SelectSingleNode("//config/arguments").InnerText;

            hiPerfMemory.ProcessInfo(process, arguments);

            Console.WriteLine("Push any kay to continue");

            Console.In.ReadLine();
        }
    }
}
