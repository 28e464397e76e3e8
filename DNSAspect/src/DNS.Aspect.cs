/*
 * Opens a TCP link to a local server on a background thread, sends the process id, then reads one
 * command per line. An "enable" command saves its XML payload as aspect.xml in the working
 * directory, a "disable" command deletes that file, and both reply "ok". The loop ends when the
 * server closes the stream or sends "exit".
 */
using Interfaces;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace DNS.Aspect
{
    public class DNS
    {
        private static readonly string PORT = "7777";
        private static readonly string IP = "127.0.0.1";

        private static StreamWriter swSender;
        private static StreamReader srReceiver;
        private static TcpClient tcpServer;

        /// <summary>
        /// Kept so Connect can tell whether a link thread is still alive.
        /// </summary>
        private static Thread thrMessaging;

        /// <summary>
        /// Returns 1 at once while the link runs on its own thread. A call made while that thread
        /// still runs starts no other.
        /// </summary>
        public static object Connect(string ns, string cl, string member, TypeOfMembers type, JPoint jp, Time time, Type ResultType, object ResultVal, Param[] Params, object OBJECT_THIS, IReflection ir)
        {
            if (thrMessaging != null && thrMessaging.IsAlive)
                return 1;
            thrMessaging = new Thread(ConnectToServer);
            thrMessaging.Start();

            return 1;
        }

        private static void ConnectToServer()
        {
            tcpServer = new TcpClient();
            tcpServer.Connect(IPAddress.Parse(IP), int.Parse(PORT));
            swSender = new StreamWriter(tcpServer.GetStream());
            srReceiver = new StreamReader(tcpServer.GetStream());
            // The server receives this process's id before any command is read.
            swSender.WriteLine(System.Diagnostics.Process.GetCurrentProcess().Id);
            swSender.Flush();

            while (true)
            {
                string command = srReceiver.ReadLine();
                if (command == null)
                    break;
                ProcessCommand(command);
                // "exit" reaches ProcessCommand first, which sends no reply for it, and then ends
                // the loop.
                if (command.Equals("exit"))
                    break;
            }
            tcpServer.Close();
        }

        private static void ProcessCommand(string command)
        {
            if (command.StartsWith("enable"))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops LoadXml from fetching external DTDs or entities.
                doc.XmlResolver = null;
                // Drops the first eight characters, two past "enable", so a line shorter than
                // eight characters makes Substring throw.
                doc.LoadXml(command.Substring(8));
                doc.Save("aspect.xml");
                swSender.WriteLine("ok");
                swSender.Flush();
            }
            else if(command.StartsWith("disable"))
            {
                // The reply is "ok" whether or not the file existed.
                if(File.Exists("aspect.xml"))
                    File.Delete("aspect.xml");
                swSender.WriteLine("ok");
                swSender.Flush();
            }
        }
    }
}
