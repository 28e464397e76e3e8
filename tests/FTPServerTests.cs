using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Tests
{
	/// <summary>
	/// xUnit runs the tests of one collection one after another. These tests share one FTP home and
	/// create and remove the ServerTest folder in it.
	/// </summary>
	[Collection("FTP")]
	public class FTPServerTests
	{
		/// <summary>
		/// The caller owns the returned session and must dispose it.
		/// </summary>
		private static FtpSession LoggedIn()
		{
			FtpSession ftp = new FtpSession();
			Assert.StartsWith("331", ftp.Send("USER demo_user"));
			Assert.StartsWith("230", ftp.Send("PASS <PASSWORD>"));
			return ftp;
		}

		/// <summary>
		/// Reads until the server closes the data connection, then closes the client so it cannot
		/// be reused for another transfer.
		/// </summary>
		private static byte[] ReadAll(TcpClient data)
		{
			MemoryStream bytes = new MemoryStream();
			data.GetStream().CopyTo(bytes);
			data.Close();
			return bytes.ToArray();
		}

		[Fact]
		public void LogsInWithTheRightPasswordOnly()
		{
			using (FtpSession ftp = new FtpSession())
			{
				Assert.StartsWith("220", ftp.Greeting);
				Assert.StartsWith("331", ftp.Send("USER demo_user"));
				Assert.StartsWith("530", ftp.Send("PASS wrong"));
				// A command split over two segments, then two commands in one.
				ftp.Write("US");
				// The pause makes "US" arrive on its own, so the server has to keep a partial line
				// until the rest comes.
				System.Threading.Thread.Sleep(200);
				Assert.StartsWith("331", ftp.Send("ER demo_user"));
				// One write carries two commands. The 230 answers PASS, and the PWD reply is read
				// next without sending anything.
				Assert.StartsWith("230", ftp.Send("PASS <PASSWORD>\r\nPWD"));
				Assert.StartsWith("257", ftp.Read());
				Assert.Equal("221 Goodbye.", ftp.Send("QUIT"));
			}
		}

		[Fact]
		public void DirectoryCommandsStayInsideTheHome()
		{
			using (FtpSession ftp = LoggedIn())
			{
				Assert.Equal("257 \"/\" is current directory.", ftp.Send("PWD"));
				// At the home root, CDUP is refused rather than leaving the home.
				Assert.StartsWith("550", ftp.Send("CDUP"));
				Assert.StartsWith("550", ftp.Send("CWD ../.."));
				Assert.StartsWith("250", ftp.Send("CWD /FTP/Test"));
				Assert.Equal("257 \"/FTP/Test\" is current directory.", ftp.Send("XPWD"));
				Assert.StartsWith("250", ftp.Send("CWD .."));
				Assert.Equal("257 \"/FTP\" is current directory.", ftp.Send("PWD"));
				Assert.StartsWith("250", ftp.Send("CWD Test"));
				Assert.StartsWith("250", ftp.Send("CDUP"));
				Assert.Equal("257 \"/FTP\" is current directory.", ftp.Send("PWD"));
				Assert.StartsWith("550", ftp.Send("CWD missing"));
				TcpClient data = ftp.Passive();
				// The 150 comes first and the refusal arrives as a second reply, so both must be
				// read.
				Assert.StartsWith("150", ftp.Send("RETR ../../users.xml"));
				Assert.StartsWith("550", ftp.Read());
				data.Close();

				// Paths with a slash, from the FTP root and from the current folder.
				byte[] sample = File.ReadAllBytes(Path.Combine(FTP.Server.Utility.ApplicationPath, "ftproot/FTP/Test/sample.txt"));
				foreach (string path in new[] { "/FTP/Test/sample.txt", "Test/sample.txt" })
				{
					data = ftp.Passive();
					Assert.StartsWith("150", ftp.Send("RETR " + path));
					Assert.Equal(sample, ReadAll(data));
					Assert.StartsWith("226", ftp.Read());
				}
			}
		}

		[Fact]
		public void ListsInActiveModeAfterAPassiveTransfer()
		{
			using (FtpSession ftp = LoggedIn())
			{
				// A new PASV stops the listener of the one before.
				TcpClient stale = ftp.Passive();
				TcpClient data = ftp.Passive();
				// Connecting to the first port fails because its listener was stopped.
				Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", ((IPEndPoint)stale.Client.RemoteEndPoint).Port));
				Assert.StartsWith("150", ftp.Send("LIST"));
				Assert.Contains(" FTP\r\n", Encoding.ASCII.GetString(ReadAll(data)));
				Assert.StartsWith("226", ftp.Read());

				TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				int port = ((IPEndPoint)listener.LocalEndpoint).Port;
				// PORT gives the port as a high byte and a low byte, e.g. 50000 is sent as 195,80
				// (195*256+80).
				Assert.StartsWith("200", ftp.Send("PORT 127,0,0,1," + port / 256 + "," + port % 256));
				Assert.StartsWith("150", ftp.Send("LIST"));
				Assert.Contains(" FTP\r\n", Encoding.ASCII.GetString(ReadAll(listener.AcceptTcpClient())));
				Assert.StartsWith("226", ftp.Read());
				listener.Stop();
			}
		}

		[Fact]
		public void StoresListsRetrievesHashesAndDeletes()
		{
			// 70000 bytes is more than 65536. i*7 wraps modulo 256, so the bytes vary across the
			// whole file.
			byte[] content = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
			using (FtpSession ftp = LoggedIn())
			{
				Assert.StartsWith("257", ftp.Send("MKD ServerTest"));
				// A second MKD with the same name answers 521.
				Assert.StartsWith("521", ftp.Send("MKD ServerTest"));
				TcpClient data = ftp.Passive();
				Assert.StartsWith("150", ftp.Send("LIST"));
				Assert.Contains(" ServerTest\r\n", Encoding.ASCII.GetString(ReadAll(data)));
				Assert.StartsWith("226", ftp.Read());

				Assert.StartsWith("250", ftp.Send("CWD ServerTest"));
				// Binary mode, so the stored bytes must come back unchanged.
				Assert.StartsWith("200", ftp.Send("TYPE I"));
				data = ftp.Passive();
				Assert.StartsWith("150", ftp.Send("STOR data.bin"));
				data.GetStream().Write(content, 0, content.Length);
				// Closing the data connection marks the end of STOR. The 226 is only read after
				// it.
				data.Close();
				Assert.StartsWith("226", ftp.Read());
				// The expected reply is "200 " followed by the MD5 of the content just stored, two
				// uppercase hex digits per byte.
				Assert.Equal("200 " + string.Concat(MD5.Create().ComputeHash(content).Select(b => b.ToString("X2"))), ftp.Send("SITE HASH MD5"));

				data = ftp.Passive();
				Assert.StartsWith("150", ftp.Send("RETR data.bin"));
				Assert.Equal(content, ReadAll(data));
				Assert.StartsWith("226", ftp.Read());

				Assert.StartsWith("250", ftp.Send("DELE data.bin"));
				Assert.StartsWith("250", ftp.Send("CDUP"));
				Assert.StartsWith("250", ftp.Send("RMD ServerTest"));
				Assert.StartsWith("550", ftp.Send("CWD ServerTest"));
				Assert.Equal("502 FOO not implemented.", ftp.Send("FOO"));
				Assert.Equal("221 Goodbye.", ftp.Send("QUIT"));
			}
		}
	}
}
