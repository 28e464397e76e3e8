/*
 * Connects over TCP to a fixed local address, sends its own process ID, then obeys line commands
 * from the server until the stream closes or exit arrives: enable stores the XML that follows it
 * as aspect.xml and disable deletes that file, each answered with ok.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;

namespace VELVETO.Client
{
    class Program
    {
        private StreamWriter swSender;
        private StreamReader srReceiver;
        private TcpClient tcpServer;
        private static readonly String PORT = "7777";
        private static readonly String IP = "127.0.0.1";

        private void Connect()
        {
            Console.WriteLine("Client running ...");
            tcpServer = new TcpClient();
            tcpServer.Connect(IPAddress.Parse(IP), Int32.Parse(PORT));
            swSender = new StreamWriter(tcpServer.GetStream());
            srReceiver = new StreamReader(tcpServer.GetStream());

            // Send process ID to server
            swSender.WriteLine(Process.GetCurrentProcess().Id);
            swSender.Flush();
            // Runs until the server closes the stream (ReadLine gives null) or sends exit, which
            // ProcessCommand sees first and ignores.
            while (true)
            {
                String command = srReceiver.ReadLine();
                if (command == null)
                    break;
                ProcessCommand(command);
                if (command.Equals("exit"))
                    break;
            }

            tcpServer.Close();
            Console.WriteLine("Client stopped");
        }

        private void ProcessCommand(String command)
        {
            if (command.StartsWith("enable"))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // Skips the word enable plus two further characters; the remainder must parse as
                // one XML document or LoadXml throws.
                doc.LoadXml(command.Substring(8));
                doc.Save("aspect.xml");
                swSender.WriteLine("ok");
                swSender.Flush();
            }
            else if (command.StartsWith("disable"))
            {
                // A missing file is not an error here; the reply is ok either way.
                if (File.Exists("aspect.xml"))
                    File.Delete("aspect.xml");
                swSender.WriteLine("ok");
                swSender.Flush();
            }
        }

        static void Main(string[] args)
        {
            Program client = new Program();
            client.Connect();
        }
    }
}
