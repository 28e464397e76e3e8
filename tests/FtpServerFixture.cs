using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using FTP.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The real FTP server on loopback port 2121, with the shipped users.xml and home.
	/// </summary>
	public class FtpServerFixture : IDisposable
	{
		public const int Port = 2121;
		private FTPServer server = new FTPServer();

		public FtpServerFixture()
		{
			File.WriteAllText(Path.Combine(Utility.ApplicationPath, "server.xml"), "<simpleftp><server><port>" + Port + "</port><bindIp>127.0.0.1</bindIp><maxConnections>10</maxConnections></server></simpleftp>");
			Thread thread = new Thread(server.Start);
			thread.IsBackground = true;
			thread.Start();
			Thread.Sleep(500);
		}

		public void Dispose()
		{
			server.Stop();
		}
	}

	[CollectionDefinition("FTP")]
	public class FtpCollection : ICollectionFixture<FtpServerFixture> { }

	/// <summary>
	/// A raw control connection: each command returns the server's reply line.
	/// </summary>
	public class FtpSession : IDisposable
	{
		private TcpClient control = new TcpClient("127.0.0.1", FtpServerFixture.Port);
		private StreamReader reader;
		private StreamWriter writer;
		public string Greeting;

		public FtpSession()
		{
			// A reply that never comes fails the test instead of hanging it.
			control.ReceiveTimeout = 10000;
			reader = new StreamReader(control.GetStream());
			writer = new StreamWriter(control.GetStream());
			Greeting = reader.ReadLine();
		}

		public string Send(string command)
		{
			Write(command + "\r\n");
			return reader.ReadLine();
		}

		/// <summary>
		/// Sends the text as it is, without a line end, and reads no reply.
		/// </summary>
		public void Write(string text)
		{
			writer.Write(text);
			writer.Flush();
		}

		public string Read()
		{
			return reader.ReadLine();
		}

		/// <summary>
		/// PASV, then a connection to the port the server gives.
		/// </summary>
		public TcpClient Passive()
		{
			string reply = Send("PASV");
			string[] fields = reply.Substring(reply.IndexOf('(') + 1).TrimEnd(')').Split(',');
			return new TcpClient("127.0.0.1", int.Parse(fields[4]) * 256 + int.Parse(fields[5]));
		}

		public void Dispose()
		{
			control.Close();
		}
	}
}
