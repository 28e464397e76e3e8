using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml;
using System.IO;
using System.Threading;

namespace DNS.Server
{
    public class Program
    {
        private static readonly String PORT = "7777";

        private List<Client> clients;
        private Thread thrMessaging;
        private TcpListener listener;

        public Program()
        {
            clients = new List<Client>();
        }

        /// <summary>
        /// Gestiona los comandos que se le pasan al servidor desde la interfaz
        /// </summary>
        public void Run()
        {
            Console.Out.WriteLine("Server running ...");
            thrMessaging = new Thread(new ThreadStart(Connect));
            thrMessaging.Start();

            String command = Console.In.ReadLine();
            while(command != null && !command.Equals("exit"))
            {
                switch (command)
                { 
                    case "enable":
                        Enable();
                        break;
                    case "disable":
                        Disable();
                        break;
                }
                command = Console.In.ReadLine();
            }

            Disconnect();
            Console.Out.WriteLine("Server stopped");
        }

        /// <summary>
        /// Permite que los clientes se conecten al servidor
        /// </summary>
        private void Connect()
        {
            // The port is kept as a string and parsed here, so a non-numeric value fails only when
            // the listener thread starts.
            listener = new TcpListener(int.Parse(PORT));
            listener.Start();

            while (true)
            {
                TcpClient tcpClient = listener.AcceptTcpClient();
                StreamReader sr = new StreamReader(tcpClient.GetStream());

                // The first line a process sends is taken as its name; a connection that closes
                // before sending one gives a null name.
                String name = sr.ReadLine();
                Console.Out.WriteLine("Process " + name + " connected");
                // Clients are added from the listener thread while the command loop walks the same
                // list, so both hold its lock.
                lock (clients) clients.Add(new Client(tcpClient, name));
            }
        }

        /// <summary>
        /// Finaliza la conexion de los clientes
        /// </summary>
        private void Disconnect()
        {
            lock (clients) foreach (Client client in clients)
                client.Close();

            // Close every client first so each one receives "exit" before the listener thread is
            // stopped.
            thrMessaging.Abort();
            listener.Stop();
        }

        /// <summary>
        /// Desactiva el cifrado de todos los procesos
        /// </summary>
        private void Disable()
        {
            lock (clients) foreach (Client client in clients)
            {
                client.Write("disable");
                // Each reply is awaited before the next process is contacted, so one silent
                // process stalls the command for all the rest.
                System.Console.Out.WriteLine("Recibido: " + client.Read());
            }
        }

        /// <summary>
        /// Activa el cifrado de todos los procesos
        /// </summary>
        private void Enable()
        {
            XmlDocument doc = new XmlDocument();
            // The file is read again on every "enable", so edits to it apply to the next command
            // without restarting.
            doc.Load("Aspect.Cipher.xml");
            lock (clients) foreach (Client client in clients)
            {
                // The whole XML document travels as a single line after "enable -", so the process
                // reads it with one ReadLine.
                client.Write("enable -" + doc.InnerXml);
                System.Console.Out.WriteLine("Recibido: " + client.Read());
            }
        }

        /// <summary>
        /// Función principal
        /// </summary>
        static void Main(string[] args)
        {
            Program program = new Program();
            program.Run();
        }
    }
}
