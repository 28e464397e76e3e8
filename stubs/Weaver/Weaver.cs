// Stand-in for the weaver's runtime, which is not part of this project. It does the weaver's part
// and no more: it loads an advice by assembly, type and behaviour and calls it at a join point,
// with the join point's arguments, the intercepted object and a reflection proxy.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AccessControl;
using Interfaces;
using Node;

namespace Weaver
{
	/// <summary>
	/// The reflection proxy handed to an advice, over System.Reflection.
	/// </summary>
	public class Reflection : IReflection
	{
		public Assembly MyGetAssembly()
		{
			return Assembly.GetExecutingAssembly();
		}

		public Type MyGetType(string name)
		{
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
		}

		public MethodBase getMethod(Type type, Type[] types, string name)
		{
			return type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, null, types, null);
		}

		public object MyInvoke(MethodBase method, object obj, object[] args)
		{
			return method.Invoke(obj, args);
		}
	}

	/// <summary>
	/// A woven object: a channel whose calls the cipher advice wraps.
	/// </summary>
	public class Channel
	{
		private string last;

		public void Send(string text)
		{
			Console.WriteLine("Send received: " + text);
			last = text;
		}

		public string Receive()
		{
			return last;
		}
	}

	/// <summary>
	/// A woven object with its own swSender, whose streams the communication advices replace.
	/// </summary>
	public class Communicator
	{
		public StreamWriter swSender = new StreamWriter(Console.OpenStandardOutput());
	}

	public class Program
	{
		/// <summary>
		/// Calls the advice's behaviour as the weaver does at a join point of obj.
		/// </summary>
		public static object Call(string assembly, string type, string behaviour, object obj, string member, JPoint jp, Interfaces.Time time, Type resultType, params object[] args)
		{
			MethodInfo advice = Assembly.Load(assembly).GetType(type).GetMethod(behaviour);
			Param[] parameters = args.Length == 0 ? null : args.Select(a => new Param { type = a.GetType(), val = a }).ToArray();
			return advice.Invoke(null, new object[] { obj.GetType().Namespace, obj.GetType().Name, member, TypeOfMembers.METHOD, jp, time, resultType, null, parameters, obj, new Reflection() });
		}

		public static void Main(string[] args)
		{
			switch (args.Length == 0 ? "" : args[0])
			{
				case "cipher":
					Channel channel = new Channel();
					Call("FTPAspect", "FTP.Aspect.Cipher", "Encrypt", channel, "Send", JPoint.METHODCALL, Interfaces.Time.BEFORE, typeof(void), args[1]);
					Console.WriteLine("Decrypt gives: " + Call("FTPAspect", "FTP.Aspect.Cipher", "Decrypt", channel, "Receive", JPoint.METHODCALL, Interfaces.Time.BEFORE, typeof(string)));
					break;
				case "dataflow":
					MainApplication sender = new MainApplication { SecurityLevel = int.Parse(args[1]) };
					MainApplication receiver = new MainApplication { SecurityLevel = int.Parse(args[2]) };
					MemoryStream stream = new MemoryStream();
					Call("AccessControlAspectDataFlow", "AccessControl.Aspect.DataFlow.DataFlowAspect", "SensitivityLevel", sender, "SerializeData", JPoint.METHODEXECUTION, Interfaces.Time.AFTER, typeof(void), stream, new Data(args[3]));
					stream.Position = 0;
					Data data = (Data)Call("AccessControlAspectDataFlow", "AccessControl.Aspect.DataFlow.DataFlowAspect", "SensitivityLevel", receiver, "DeserializeData", JPoint.METHODEXECUTION, Interfaces.Time.AFTER, typeof(Data), stream);
					Console.WriteLine("Receiver gets: \"" + data.Information + "\"");
					break;
				case "server-comm":
					Communicator server = new Communicator();
					StreamWriter writer = (StreamWriter)Call("EncryptionAspectChangeServerComm", "Encryption.Aspect.ChangeServerCommunication.ChangeServerCommunicationAspect", "ChangeCommunication", server, "GetSwSender", JPoint.METHODCALL, Interfaces.Time.AFTER, typeof(StreamWriter));
					StreamReader reader = (StreamReader)Call("EncryptionAspectChangeServerComm", "Encryption.Aspect.ChangeServerCommunication.ChangeServerCommunicationAspect", "ChangeCommunication", server, "GetSrReceiver", JPoint.METHODCALL, Interfaces.Time.AFTER, typeof(StreamReader));
					string line = reader.ReadLine();
					Console.WriteLine("Server read: " + line);
					writer.WriteLine("Received: " + line);
					writer.Flush();
					break;
				case "client-comm":
					Communicator client = new Communicator();
					StreamWriter clientWriter = (StreamWriter)Call("EncryptionAspectChangeClientComm", "Encryption.Aspect.ChangeClientCommunication.ChangeClientCommunicationAspect", "ChangeCommunication", client, "GetSwSender", JPoint.METHODCALL, Interfaces.Time.BEFORE, typeof(StreamWriter));
					StreamReader clientReader = (StreamReader)Call("EncryptionAspectChangeClientComm", "Encryption.Aspect.ChangeClientCommunication.ChangeClientCommunicationAspect", "ChangeCommunication", client, "GetSrReceiver", JPoint.METHODCALL, Interfaces.Time.BEFORE, typeof(StreamReader));
					clientWriter.WriteLine(args[1]);
					clientWriter.Flush();
					Console.WriteLine("Client got: " + clientReader.ReadLine());
					break;
				case "dns":
					Call("DNSAspect", "DNS.Aspect.DNS", "Connect", new Channel(), "Main", JPoint.METHODEXECUTION, Interfaces.Time.BEFORE, typeof(void));
					Console.WriteLine("Connected to the controller; it switches this process until it says exit");
					break;
				default:
					Console.WriteLine("Usage: Weaver.exe cipher <text> | dataflow <sender level> <receiver level> <text> | server-comm | client-comm <text> | dns");
					break;
			}
		}
	}
}
