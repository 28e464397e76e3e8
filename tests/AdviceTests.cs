using System.IO;
using System.Net.Sockets;
using System.Threading;
using AccessControl;
using Interfaces;
using Node;
using Weaver;
using Xunit;

namespace Tests
{
	public class AdviceTests
	{
		private const string DataFlow = "AccessControl.Aspect.DataFlow.DataFlowAspect";

		[Fact]
		public void CipherEncryptsTheArgumentAndDecryptsTheResult()
		{
			Channel channel = new Channel();
			// Encrypt runs before Send with the text, so the channel holds something other than
			// the plain text. Decrypt before Receive on the same channel must give the text back.
			Program.Call("FTPAspect", "FTP.Aspect.Cipher", "Encrypt", channel, "Send", JPoint.METHODCALL, Time.BEFORE, typeof(void), "USER demo_user");
			Assert.NotEqual("USER demo_user", channel.Receive());
			Assert.Equal("USER demo_user", Program.Call("FTPAspect", "FTP.Aspect.Cipher", "Decrypt", channel, "Receive", JPoint.METHODCALL, Time.BEFORE, typeof(string)));
		}

		private static string Pass(int senderLevel, int receiverLevel, string text)
		{
			MemoryStream stream = new MemoryStream();
			Program.Call("AccessControlAspectDataFlow", DataFlow, "SensitivityLevel", new MainApplication { SecurityLevel = senderLevel }, "SerializeData", JPoint.METHODEXECUTION, Time.AFTER, typeof(void), stream, new Data(text));
			// Rewound so DeserializeData reads what SerializeData wrote, from the start.
			stream.Position = 0;
			return ((Data)Program.Call("AccessControlAspectDataFlow", DataFlow, "SensitivityLevel", new MainApplication { SecurityLevel = receiverLevel }, "DeserializeData", JPoint.METHODEXECUTION, Time.AFTER, typeof(Data), stream)).Information;
		}

		[Fact]
		public void DataFlowLetsDataReachOnlyReceiversUpToItsLevel()
		{
			// Data reaches a receiver only when the receiver's level is at most the data's: level
			// 2 to 3 is blocked, 5 to 3 passes. The order of cases matters, since the third relies
			// on the second.
			Assert.Equal("", Pass(2, 3, "report"));
			Assert.Equal("plan", Pass(5, 3, "plan"));
			// Forwarded by a level-3 sender, the data keeps the level 5 it arrived with.
			Assert.Equal("plan", Pass(3, 4, "plan"));
			Assert.Equal("", Pass(3, 4, "memo"));
			// After a static member, with no object to read a level from.
			Assert.Equal(1, AccessControl.Aspect.DataFlow.DataFlowAspect.SensitivityLevel("Tests", "AdviceTests", "Pass", TypeOfMembers.METHOD, JPoint.METHODEXECUTION, Time.AFTER, typeof(string), null, null, null, new Weaver.Reflection()));
		}

		public class Communicator
		{
			public StreamWriter swSender = new StreamWriter(new MemoryStream());
		}

		private static object Change(string side, Communicator obj, string member, Time time)
		{
			// The side picks both names. For "Server": assembly EncryptionAspectChangeServerComm,
			// type Encryption.Aspect.ChangeServerCommunication.ChangeServerCommunicationAspect.
			return Program.Call("EncryptionAspectChange" + side + "Comm", "Encryption.Aspect.Change" + side + "Communication.Change" + side + "CommunicationAspect", "ChangeCommunication", obj, member, JPoint.METHODCALL, time, typeof(object));
		}

		[Fact]
		public void CommunicationAdvicesExchangeALineOverTheirOwnConnection()
		{
			Communicator server = new Communicator();
			Communicator client = new Communicator();
			StreamReader serverReader = null;
			StreamWriter serverWriter = null;
			// The server's advices run on their own thread so the client's calls below can proceed
			// at the same time.
			Thread accept = new Thread(() =>
			{
				serverWriter = (StreamWriter)Change("Server", server, "GetSwSender", Time.AFTER);
				serverReader = (StreamReader)Change("Server", server, "GetSrReceiver", Time.AFTER);
			});
			accept.Start();
			StreamWriter clientWriter = null;
			// The client's advice connects again on the next call until the server listens.
			for (int i = 0; clientWriter == null; i++)
			{
				try
				{
					clientWriter = (StreamWriter)Change("Client", client, "GetSwSender", Time.BEFORE);
				}
				catch (System.Reflection.TargetInvocationException) when (i < 50)
				{
					// After 50 retries (about 5 s) the filter stops matching and the exception
					// fails the test.
					Thread.Sleep(100);
				}
			}
			StreamReader clientReader = (StreamReader)Change("Client", client, "GetSrReceiver", Time.BEFORE);
			// Both server streams must be set before they are used below.
			Assert.True(accept.Join(5000));

			clientWriter.WriteLine("hello");
			clientWriter.Flush();
			Assert.Equal("hello", serverReader.ReadLine());
			serverWriter.WriteLine("welcome");
			serverWriter.Flush();
			Assert.Equal("welcome", clientReader.ReadLine());
			Assert.Equal(1, Change("Client", client, "Other", Time.AFTER));

			// Each side acknowledged once on the object's own writer: "\n" and the line's end.
			foreach (Communicator side in new Communicator[] { server, client })
			{
				side.swSender.Flush();
				Assert.Equal("\n" + System.Environment.NewLine, System.Text.Encoding.UTF8.GetString(((MemoryStream)side.swSender.BaseStream).ToArray()));
			}
		}

		[Fact]
		public void DNSConnectAnswersTheController()
		{
			// The advice connects to loopback port 7777, so the listener has to be up before the
			// call.
			TcpListener listener = new TcpListener(System.Net.IPAddress.Loopback, 7777);
			listener.Start();
			try
			{
				Assert.Equal(1, Program.Call("DNSAspect", "DNS.Aspect.DNS", "Connect", new Channel(), "Main", JPoint.METHODEXECUTION, Time.BEFORE, typeof(void)));
				using (TcpClient process = listener.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(process.GetStream());
					StreamWriter writer = new StreamWriter(process.GetStream());
					// The first line the advice sends is this process's id.
					Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), reader.ReadLine());
					// The XML after "enable -" is written to aspect.xml in the current directory.
					writer.WriteLine("enable -<aspect_definitions xmlns=\"urn:gramaticapointcuts-schema\"/>");
					writer.Flush();
					Assert.Equal("ok", reader.ReadLine());
					Assert.Contains("aspect_definitions", File.ReadAllText("aspect.xml"));
					writer.WriteLine("disable");
					writer.Flush();
					Assert.Equal("ok", reader.ReadLine());
					Assert.False(File.Exists("aspect.xml"));
					writer.WriteLine("exit");
					writer.Flush();
					// After "exit" the advice closes the connection, so the read returns null.
					Assert.Null(reader.ReadLine());
				}
			}
			finally
			{
				listener.Stop();
			}
		}
	}
}
