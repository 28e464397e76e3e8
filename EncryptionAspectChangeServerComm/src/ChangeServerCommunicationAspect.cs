using System;
using Interfaces;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Encryption.Aspect.ChangeServerCommunication{
	/// <summary>
	/// Runs as an aspect after intercepted calls. All state is static, so one accepted client
	/// connection is shared by every intercepted object.
	/// </summary>
	public class ChangeServerCommunicationAspect{
		private static TcpClient tcpServer;
		private static StreamWriter swSender;
		private static StreamReader srReceiver;
		private static bool ACKSended = false;
		private static TcpListener tlsClient;

		/// <summary>
		/// Blocks until a client connects on the configured port. Both streams wrap the same
		/// network stream.
		/// </summary>
		private static void Connect(){
			Console.WriteLine ("Connecting the server aspect");
			XmlDocument doc = new XmlDocument();
			doc.Load ("aspect.config");
			String port = doc.SelectSingleNode ("//config/port").InnerText;
			tlsClient = new TcpListener(Int32.Parse(port));
			Console.WriteLine ("Waiting for clients");
			tlsClient.Start();
			tcpServer = tlsClient.AcceptTcpClient();
			Console.WriteLine ("Connected on port " + port);
			swSender = new StreamWriter(tcpServer.GetStream());
			srReceiver = new StreamReader(tcpServer.GetStream());
		}

		public static object ChangeCommunication
			(String ns, String cl, String member, TypeOfMembers type, JPoint jp, Time time,
				Type ResultType, object ResultVal, Param[] Params,
				object OBJECT_THIS /* reference to this */, IReflection ir /* Proxy for Reflection */){

			if(time == Time.AFTER){
				// The acknowledgement goes out through the intercepted object's own "swSender"
				// field, not the aspect's writer, and only once per process.
				if(!ACKSended){
					Type t = OBJECT_THIS.GetType();
					FieldInfo[] fields = t.GetFields (BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
					for (int i = 0; i < fields.Length; i++) {
						if(fields[i].Name.Equals("swSender")){
							StreamWriter sender = (StreamWriter)(fields [i].GetValue (OBJECT_THIS));
							sender.WriteLine ("\n");
							sender.Flush ();
							ACKSended = true;
						}
					}
				}
				if(member.Equals("GetSwSender")){
					if (swSender == null)
						Connect ();
					return swSender;
				}
				if (member.Equals ("GetSrReceiver")) {
					// Checks the writer, not the reader, because Connect sets both together.
					if (swSender == null)
						Connect ();
					return srReceiver;
				}
			}
			// Any other call or timing gets 1 back instead of a stream.
			return 1;
		}
	}
}
