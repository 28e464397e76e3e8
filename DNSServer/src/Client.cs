using System;
using System.Net.Sockets;
using System.IO;

namespace DNS.Server
{
    public class Client
    {
        private StreamWriter swSender;
        private StreamReader srReceiver;
        private TcpClient tcpClient;
        private String name;

        public TcpClient TcpClient
        {
            get { return tcpClient; }
            set { tcpClient = value; }
        }
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public Client(TcpClient tcpClient, String name)
        {
            this.TcpClient = tcpClient;
            this.Name = name;
            // Writer and reader share one network stream, so writes and reads go over the same
            // connection.
            swSender = new StreamWriter(tcpClient.GetStream());
            srReceiver = new StreamReader(tcpClient.GetStream());
        }

        /// <summary>
        /// Escribe el mensaje al canal de escritura del TcpClient
        /// </summary>
        /// <param name="message">Mensaje</param>
        public void Write(String message)
        {
            swSender.WriteLine(message);
            // Without the flush the line stays buffered and the process would never see the
            // command.
            swSender.Flush();
        }

        /// <summary>
        /// Lee una linea del canal de lectura del TcpClient
        /// </summary>
        /// <returns>Línea leída</returns>
        public String Read()
        {
            // Blocks until a full line arrives; returns null once the process closes its side.
            return srReceiver.ReadLine();
        }

        /// <summary>
        /// Cierra la conexión del cliente, enviando un mensaje de exit
        /// </summary>
        public void Close()
        {
            // "exit" is sent before the socket closes, so the process is told to stop rather than
            // just losing the connection.
            Write("exit");
            TcpClient.Close();
        }
    }
}
