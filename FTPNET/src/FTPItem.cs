using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace FTP.NET
{
	/// <summary>
	/// Directions of a transfer: Up uploads a local file, Down downloads a remote one.
	/// </summary>
	public class FTPDirection
	{
		public const int Up = 0;
		public const int Down = 1;
	}

	/// <summary>
	/// An entry of a listing and, once logged in, an FTP connection. Data goes over PASV with TYPE
	/// I. A command that gets a path goes to the path's folder, sends the bare name and comes back,
	/// as some servers take a name with "/" as a path on their own disk.
	/// </summary>
	public class FTPItem
	{
		// Status codes reported through delegateUpdateStatus.
		public const int STARTED = 0;
		public const int TRANSFERRING = 1;
		public const int FINISHED = 2;
		public const int FAILED = 3;

		public string name = "";
		public long size;
		public bool dir;
		public string remotePath = "";
		public string localPath = "";
		public string itemDate = "";
		public string time = "";
		public int direction;
		public string user = "";
		public string password = "";
		public UpdateStatus delegateUpdateStatus;

		internal string host;
		internal int port;
		private TcpClient control;
		private StreamReader reader;
		private StreamWriter writer;

		public FTPItem(string host, int port)
		{
			this.host = host;
			this.port = port;
		}

		public void Login(string user, string password)
		{
			this.user = user;
			this.password = password;
			control = new TcpClient(host, port);
			reader = new StreamReader(control.GetStream(), Encoding.ASCII);
			writer = new StreamWriter(control.GetStream(), Encoding.ASCII);
			Check(ReadReply(), 2);
			string reply = SendCommand("USER " + user);
			if (reply.StartsWith("3"))
				reply = SendCommand("PASS " + password);
			Check(reply, 2);
		}

		public string System()
		{
			return Check(SendCommand("SYST"), 2).Substring(4);
		}

		public string Pwd()
		{
			string reply = Check(SendCommand("PWD"), 2);
			int first = reply.IndexOf('"');
			return reply.Substring(first + 1, reply.IndexOf('"', first + 1) - first - 1);
		}

		public void Chdir(string path)
		{
			Check(SendCommand("CWD " + path), 2);
		}

		/// <summary>
		/// The full LIST lines of the folder.
		/// </summary>
		public string[] Dir(string path, bool full)
		{
			string current = Pwd();
			Chdir(path);
			try
			{
				MemoryStream data = new MemoryStream();
				Transfer("LIST", data, null);
				return Encoding.Default.GetString(data.ToArray()).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			}
			finally
			{
				Chdir(current);
			}
		}

		public void Mkdir(string path)
		{
			InFolderOf(path, "MKD ");
		}

		public void Rmdir(string path)
		{
			InFolderOf(path, "RMD ");
		}

		public void Delete(string path)
		{
			InFolderOf(path, "DELE ");
		}

		public void Rename(string from, string to)
		{
			string current = Pwd();
			string folder = Folder(from);
			if (folder != null)
				Chdir(folder);
			try
			{
				Check(SendCommand("RNFR " + Name(from)), 3);
				Check(SendCommand("RNTO " + Name(to)), 2);
			}
			finally
			{
				if (folder != null)
					Chdir(current);
			}
		}

		public void NoOp()
		{
			Check(SendCommand("NOOP"), 2);
		}

		public void Quit()
		{
			try
			{
				SendCommand("QUIT");
			}
			finally
			{
				control.Close();
			}
		}

		/// <summary>
		/// Uploads localPath to remotePath, a whole path or a folder ending in "/", on a
		/// connection of its own.
		/// </summary>
		public void PutRemoteFile()
		{
			Run(true);
		}

		/// <summary>
		/// Downloads remotePath to localPath on a connection of its own.
		/// </summary>
		public void GetRemoteFile()
		{
			Run(false);
		}

		private void Run(bool upload)
		{
			FTPItem connection = new FTPItem(host, port);
			try
			{
				Report(0, STARTED);
				connection.Login(user, password);
				string target = remotePath.EndsWith("/") ? remotePath + name : remotePath;
				if (Folder(target) != null)
					connection.Chdir(Folder(target));
				if (upload)
				{
					using (FileStream file = File.OpenRead(localPath))
						connection.Transfer("STOR " + Name(target), file, this);
				}
				else
				{
					using (FileStream file = File.Create(localPath))
						connection.Transfer("RETR " + Name(target), file, this);
				}
				connection.Quit();
				Report(size, FINISHED);
			}
			catch (Exception e)
			{
				Console.WriteLine("Transfer of " + name + " failed: " + e.Message);
				Report(0, FAILED);
			}
		}

		private void Report(long bytes, int status)
		{
			if (delegateUpdateStatus != null)
				delegateUpdateStatus(this, bytes, status);
		}

		/// <summary>
		/// Runs a command over a passive data connection: sends the file for STOR, otherwise
		/// receives into it, reporting the bytes through the item when one is given.
		/// </summary>
		private void Transfer(string command, Stream file, FTPItem item)
		{
			Check(SendCommand("TYPE I"), 2);
			string reply = Check(SendCommand("PASV"), 2);
			string[] fields = reply.Substring(reply.IndexOf('(') + 1, reply.IndexOf(')') - reply.IndexOf('(') - 1).Split(',');
			int dataPort = int.Parse(fields[4]) * 256 + int.Parse(fields[5]);
			using (TcpClient data = new TcpClient(string.Join(".", fields, 0, 4), dataPort))
			{
				Check(SendCommand(command), 1);
				NetworkStream stream = data.GetStream();
				byte[] buffer = new byte[16 * 1024];
				long total = 0;
				int read;
				bool upload = command.StartsWith("STOR");
				while ((read = upload ? file.Read(buffer, 0, buffer.Length) : stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					if (upload)
						stream.Write(buffer, 0, read);
					else
						file.Write(buffer, 0, read);
					total += read;
					if (item != null)
						item.Report(total, TRANSFERRING);
				}
			}
			Check(ReadReply(), 2);
		}

		private void InFolderOf(string path, string command)
		{
			string folder = Folder(path);
			if (folder == null)
			{
				Check(SendCommand(command + path), 2);
				return;
			}
			string current = Pwd();
			Chdir(folder);
			try
			{
				Check(SendCommand(command + Name(path)), 2);
			}
			finally
			{
				Chdir(current);
			}
		}

		// The folder part of a path, "/" for a name at the root, or null for a bare name.
		private static string Folder(string path)
		{
			int slash = path.LastIndexOf('/');
			if (slash < 0)
				return null;
			return slash == 0 ? "/" : path.Substring(0, slash);
		}

		private static string Name(string path)
		{
			return path.Substring(path.LastIndexOf('/') + 1);
		}

		private string SendCommand(string command)
		{
			writer.Write(command + "\r\n");
			writer.Flush();
			return ReadReply();
		}

		private string ReadReply()
		{
			string line = reader.ReadLine();
			if (line == null)
				throw new IOException("Connection closed by the server");
			// A multi-line reply ends with the code followed by a space.
			if (line.Length > 3 && line[3] == '-')
			{
				string end = line.Substring(0, 3) + " ";
				string next;
				do
				{
					next = reader.ReadLine();
				} while (next != null && !next.StartsWith(end));
			}
			return line;
		}

		// Throws with the server's reply unless it starts with the expected digit.
		private static string Check(string reply, int expected)
		{
			if (!reply.StartsWith(expected.ToString()))
				throw new Exception(reply);
			return reply;
		}
	}
}
