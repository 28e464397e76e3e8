using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace FTP.Server
{
	public class FTPConnectionHandler
	{
		#region " Declarations "

		// Variablen - Declaration
		private TcpClient moClient = null;

		public static readonly log4net.ILog moLogger = log4net.LogManager.GetLogger(typeof(FTPConnectionHandler));


		private static int miPassivePort = 3500;

		private string msClientIP;
		private int miClientPort;
		private string msFtpType;
		private string msCurrentDirectory = "";
		private TcpListener moPassiveSocket;

		private string msLastFile;

		// What the client sent after the last command line read
		private string msPendingControl = "";

		// If the Passive Mode is Used than bPassive set to True
		private bool mbPassive = false;

		// Settor - Gettor
		private string CurrentDirectory
		{
			get
			{
				return msCurrentDirectory;
			}
			set
			{
				msCurrentDirectory = value;
			}
		}

		private string CurrentDirectoryForReply
		{
			get
			{
				string directory = CurrentDirectory;

				if (moLoggedInUser != null)
				{
					directory = directory.Replace(moLoggedInUser.HomeDirectory, "");
				}

				if ((directory.Length == 0) || (directory.Substring(0, 1) != "/"))
				{
					directory = "/" + directory;
				}

				return directory;
			}
		}

		// Public Static Variables
		public static readonly string ASCII = "Ascii";


		public static readonly string BINARI = "Binary";

		// The LoggedInUser
		private User moLoggedInUser;

		// The Parent of the Server
		private FTPServer moParent;
		#endregion //" Declarations "

		//
		//FTPConnectionHandler Constructor
		//
		public FTPConnectionHandler(TcpClient poClient, FTPServer poParent)
		{
			moClient = poClient;
			moParent = poParent;
		}

		public bool UserLoginAndAuthentication()
		{
			// Read in client response;
			string clientResponse = ReadControl();

			// Check if the Response given was right or not
			if (clientResponse.ToUpper().IndexOf("USER") < 0)
			{
				// Write that the Password of Login was incorrect
				WriteControl("530 Login or Password incorrect.");
				return false;
			}

			// Save the username of Client account
			string username = clientResponse.Substring(clientResponse.IndexOf(" ") + 1, clientResponse.Length - clientResponse.IndexOf(" ") - 1);

			// Let the User know that all is right continue with the Password
			WriteControl("331 Password required for " + username + ".");

			// Read in next response
			clientResponse = ReadControl();

			// Check if the Response given was right or not
			if (clientResponse.ToUpper().IndexOf("PASS") < 0)
			{
				// Write that the username was incorrect
				WriteControl("530 Login or Password incorrect.");
				return false;
			}

			// Save the password of the Client account
			string pass = clientResponse.Substring(clientResponse.IndexOf(" ") + 1, clientResponse.Length - clientResponse.IndexOf(" ") - 1);

			//Retrieve the User corresponding to the specified username and passowd from the User Collection
			moLoggedInUser = User.Authenticate(username, pass);

			if (moLoggedInUser == null)
			{
				WriteControl("530 Login or Password incorrect.");
				if (moLogger.IsInfoEnabled) moLogger.Info("SECURITY: login incorrect, username=" + username);
				return false;
			}


			if (!ChangeDirectory(moLoggedInUser.HomeDirectory))
			{
				WriteControl("530 Unable to change to specified home directory");
				if (moLogger.IsInfoEnabled) moLogger.Info("SECURITY: Unable to change to home dir, username=" + username);
				return false;
			}

			WriteControl("230 User " + username + " logged in.");
			return true;
		}

		// Process the FTP commands
		public void StartProcessing()
		{
			// Send hand-Shake (Standard)
			try
			{
				WriteControl("220 " + Dns.GetHostName() + " SimpleFTP Server ready.");

				int liMaxRetries = 3;

				while (liMaxRetries > 0 && !UserLoginAndAuthentication())
				{
					liMaxRetries--;
				}

				if (liMaxRetries <= 0)
				{
					QuitAndKillThread(false); // Kill the Thread
					return;
				}


				string command = ReadControl();		// Read in client response
				while (command.ToUpper().IndexOf("QUIT") < 0 && command.Length !=0 )
				{
					// Seperate Commands and Parameters
					string commandValue;
					string commandParam;
					// Are there any Paramenters? If so use the indexOf() method
					if (command.IndexOf(" ") > 0)
					{
						commandValue = command.Substring(0, command.IndexOf(" ")).ToUpper();
						commandParam = command.Substring(command.IndexOf(" ") + 1);
					}
					// Else it is a non-param command
					else
					{
						commandValue = command.ToUpper();
						commandParam = null;
					}

					// Begin branching at General Commands
					// Get System Info
					if (commandValue.ToUpper().Equals("SYST")) WriteControl("215 Windows_NT");
					// Print Working Directory
					else if (commandValue.ToUpper().Equals("PWD")) WriteControl("257 \"" + CurrentDirectoryForReply + "\" is current directory.");
					// XPWD (Works exactly as PWD)
					else if (commandValue.ToUpper().Equals("XPWD")) WriteControl("257 \"" + CurrentDirectoryForReply + "\" is current directory.");
					// NOOP (Client Ping Server)
					else if (commandValue.ToUpper().Equals("NOOP")) WriteControl("200 NOOP command successful.");
					// Port (Allows a specific IP specified in parameters for client data connection)
					else if (commandValue.ToUpper().Equals("PORT"))
					{
						string[] param = Split(command, ',');
						if (param.Length < 6) WriteControl("501 Bad or missing parameters.");
						else
						{
							string address = command.Substring(command.IndexOf(" ") + 1, command.Length - command.IndexOf(" ") - 1);
							address = address.Replace(',', '.');
							msClientIP = PortParseIP(address);
							miClientPort = PortParsePort(address);
							mbPassive = false;
							WriteControl("200 Port command successful.");
						}
					}
					// Set Transfer Type A = ASCII SAID DEFAULT / I = BINARY
					else if (commandValue.ToUpper().Equals("TYPE"))
					{
						if (command.IndexOf("A") > 0) msFtpType = ASCII;
						else if (command.IndexOf("B") > 0) msFtpType = BINARI;
						else if (command.IndexOf("I") > 0) msFtpType = BINARI;
						else msFtpType = BINARI;
						WriteControl("200 Type set to " + GetDataType());
					}
					// List Current Directory (ALL SUB-DIRS)
					else if (commandValue.ToUpper().Equals("LIST"))
					{
						ListDirectory(msClientIP, miClientPort, CurrentDirectory);
						WriteControl("226 Listing completed.");
					}
					// NLST -> Meant to only give file/dir name listing, but many unix ftp servers make this the
					// same as LIST.
					else if (commandValue.ToUpper().Equals("NLST"))
					{
						ListDirectory(msClientIP, miClientPort, CurrentDirectory);
						WriteControl("226 Transfer ok.");
					}
					// PParsive (Issues the connection on a new passive socket not the default one)
					else if (commandValue.ToUpper().Equals("PASV"))
					{
						// Try to change port
						bool changedPort = false;
						while (!changedPort)
						{
							try
							{
								// The port wraps back to 3501 past the highest one
								int liPort = 3501 + (Interlocked.Increment(ref miPassivePort) - 3501) % (IPEndPoint.MaxPort - 3500);
								if (moPassiveSocket != null) moPassiveSocket.Stop();
								moPassiveSocket = new TcpListener(((IPEndPoint)moClient.Client.LocalEndPoint).Address, liPort);
								mbPassive = true;
								moPassiveSocket.Start();
								changedPort = true;
							}
							catch (Exception e)
							{
								if (moLogger.IsWarnEnabled) moLogger.Warn("Could not attach passive socket to port \"" + miPassivePort + "\"", e);
								changedPort = false;
								Interlocked.Increment(ref miPassivePort);
							}
						}
						//Write Connection String Specifics to client
						WriteControl("227 Entering Passive Mode (" + GetPasvConnectionString((IPEndPoint)moPassiveSocket.LocalEndpoint) + ")");
					}
					// CWD (Change directory to *- device/dirname must be specified in parameter)
					else if (commandValue.ToUpper().Equals("CWD"))
					{
						if (commandParam != null)
						{
							if (ChangeDirectoryCwd(commandParam))
							{
								WriteControl("250 CWD command successful. \"" + CurrentDirectoryForReply + "\" is current directory.");
							}
							else
							{
								WriteControl("550 CWD failed. \"" + commandParam + "\" : no such file or directory.");
							}
						}
						else
						{
							WriteControl("550 CWD failed. No such file or directory.");
						}
					}
					// CDUP (Changes the current working directory one directory up)
					else if (commandValue.ToUpper().Equals("CDUP"))
					{
						if (ChangeDirectory(CurrentDirectory.Substring(0, CurrentDirectory.LastIndexOf("/"))))
						{
							WriteControl("250 CWD command successful. \"" + CurrentDirectoryForReply + "\" is current directory.");
						}
						else
						{
							WriteControl("550 CWD failed. \"" + commandParam + "\" : no such file or directory.");
						}
					}
					// File were the file you want to retreive must be specified in params
					else if (commandValue.ToUpper().Equals("RETR"))
					{
						if (RetrieveFile(commandParam, msFtpType))WriteControl("226 Transfer completed.");
						else WriteControl("550 No such file or directory");
					}
					// STOR (Retreives and writes non-existant file File were the file you want to retreive must be specified in params)
					else if (commandValue.ToUpper().Equals("STOR"))
					{
						if (UploadFile(commandParam, msFtpType)) WriteControl("226 Transfer completed.");
						else WriteControl("550 No such directory");
					}
					// Allows files to be deleted on ftp server (file must be specified in params
					else if (commandValue.ToUpper().Equals("DELE"))
					{
						if (DeleteFile(commandParam)) WriteControl("250 Deleted.");
						else WriteControl("550 No such file or directory");
					}
					// Allows Client to delete directories, based upon file name specified in parameter (RMD)
					else if (commandValue.ToUpper().Equals("RMD"))
					{
						if (DeleteDirectory(commandParam)) WriteControl("250 Deleted.");
						else WriteControl("550 No such file or directory");
					}
					// Allows Clients to make new directories of the name entered into the parameter (MKD)
					else if (commandValue.ToUpper().Equals("MKD"))
					{
						if (CreateDirectory(commandParam))WriteControl("257 \"" + commandParam + "\" directory created.");
						else WriteControl("521 A file by that pathname already exists");
					}
					else if (commandValue.ToUpper().Equals("SITE"))
					{
						WriteControl(Site(commandParam));
					}
					else
					{
						// We didn't find the command.. Write SysNotImplemented
						WriteControl("502 " + commandValue + " not implemented.");
						if (moLogger.IsInfoEnabled) moLogger.Info("502 command not implemented: " + commandValue);
					}

					try
					{
						command = ReadControl();		// Read in client response
						if (command == null) command = "";
					}
					catch (Exception e)
					{
						command = "NOOP";
					}
				} // End while command != quit and command.length != 0

				QuitAndKillThread(true);	// Kill the Thread

			}
			catch (Exception e)
			{
				if (moLogger.IsWarnEnabled) moLogger.Warn(e);
				// eg. forced disconnect
				try
				{
					QuitAndKillThread(true);
				}
				catch
				{
				}
			}
		}

		private void QuitAndKillThread(bool writeGoodbye)
		{
			if (moClient != null)
			{
				//HACK to see if the socket is connected. Hack because clr doesn't expose the socket status.
				FieldInfo f = moClient.GetType().GetField("m_ClientSocket", BindingFlags.Instance | BindingFlags.NonPublic);
				Socket s = (Socket)f.GetValue(moClient);
				if (s.Connected)
				{
					if (writeGoodbye) WriteControl("221 Goodbye.");
				}
				moClient.Close();
			}
			try
			{
				if (moPassiveSocket != null) moPassiveSocket.Stop();
				if (moLogger.IsInfoEnabled) moLogger.Info("Connection closed.");
			}
			catch (Exception e)
			{
				if (moLogger.IsWarnEnabled) moLogger.Warn("An exception occured.\nClient details:\nLogin: " +
					moLoggedInUser.Login + "\ncurrentDirectory: " + CurrentDirectory, e);
			}
		}

		private bool CreateDirectory(string psDirectory)
		{
			try
			{
				if (psDirectory.StartsWith("/"))
				{
					psDirectory = moLoggedInUser.HomeDirectory + psDirectory;
					// Check Directory Traversal Vuln
					if (!AllowAccessToDirectory(psDirectory)) return false;
					if (Directory.Exists(psDirectory.Replace("/", "\\"))) return false;
					Directory.CreateDirectory(psDirectory.Replace("/", "\\"));
					return true;
				}
				else
				{
					string directory = CurrentDirectory + "/" + psDirectory;
					// Check Directory Traversal Vuln
					if (!AllowAccessToDirectory(directory)) return false;
					if (Directory.Exists(directory.Replace("/", "\\"))) return false;
					Directory.CreateDirectory(directory.Replace("/", "\\"));
					return true;
				}
			}
			catch (Exception e)
			{
				if (moLogger.IsWarnEnabled) moLogger.Warn("CreateDirectory failed on directory \"" + psDirectory + "\"", e);
				return false;
			}
		}

		private bool DeleteDirectory(string psDirectory)
		{
			try
			{
				if (psDirectory.StartsWith("/"))
				{
					psDirectory = moLoggedInUser.HomeDirectory + psDirectory;
					// Check Directory Traversal Vuln
					if (!AllowAccessToDirectory(psDirectory)) return false;
					Directory.Delete(psDirectory.Replace("/", "\\"), true);
					return true;
				}
				else
				{
					string directory = CurrentDirectory + "/" + psDirectory;
					// Check Directory Traversal Vuln
					if (!AllowAccessToDirectory(directory)) return false;
					Directory.Delete(directory.Replace("/", "\\"));
					return true;
				}
			}
			catch (Exception e)
			{
				if (moLogger.IsWarnEnabled) moLogger.Warn("DeleteDirectory failed on directory \"" + psDirectory + "\"", e);
				return false;
			}
		}

		private bool DeleteFile(string psFile)
		{
			msLastFile = null;

			try
			{
				if (psFile.StartsWith("/"))
				{
					psFile = moLoggedInUser.HomeDirectory + psFile;
					// Check Directory Traversal Vuln
					if (!AllowAccessToDirectory(psFile)) return false;
					File.Delete(psFile.Replace("/", "\\"));
					msLastFile = psFile.Replace("/", "\\");
					return true;
				}
				else
				{
					string file = CurrentDirectory + "/" + psFile;
					file = file.Replace("/", "\\");
					// Check Directory Traversal Vuln
					if (!AllowAccessToDirectory(file)) return false;
					File.Delete(file);
					msLastFile = file;
					return true;
				}
			}
			catch (Exception e)
			{
				if (moLogger.IsWarnEnabled) moLogger.Warn("DeleteFile failed on file \"" + psFile + "\"", e);
				return false;
			}
		}

		private bool UploadFile(string psFile, string psFtpType)
		{
			msLastFile = null;
			Socket loDataSocket = GetClientConnection();
			BinaryWriter loDataStream = null;
			try
			{
				psFile = (psFile.StartsWith("/") ? moLoggedInUser.HomeDirectory : CurrentDirectory + "/") + psFile;

				// Check Directory Traversal Vuln
				if (!AllowAccessToDirectory(psFile)) return false;

				psFile = psFile.Replace("/", "\\");

				loDataStream = new BinaryWriter(new StreamWriter(psFile, false).BaseStream);

				byte[] buffer = new byte[32 * 1024];

				//Read from the source file and write to the destination file.  Loop
				//while there is something in file.  READ 'TIL THERE'S NOTHING!
				int i;
				while ((i = loDataSocket.Receive(buffer)) > 0)
				{
					if (psFtpType == BINARI)
					{
						loDataStream.Write(buffer, 0 ,i);
					}
					else
					{
						loDataStream.Write(System.Text.Encoding.ASCII.GetChars(buffer, 0, i));
					}
				}

				//Close all the streams (use destination file flushing streams valid)
				loDataStream.Close();
				loDataSocket.Shutdown(SocketShutdown.Both);
				loDataSocket.Close();
				msLastFile = psFile;
				return true;
			}
			catch (Exception e)
			{
				if (moLogger.IsWarnEnabled) moLogger.Warn("UploadFile failed on file \"" + psFile + "\"", e);
				return false;
			}
			finally
			{
				try
				{
					if (loDataStream != null) loDataStream.Close();
					loDataSocket.Close();
				}
				catch
				{
				}
			}
		}

		private bool RetrieveFile(string psFile, string psFtpType)
		{
			msLastFile = null;
			Socket loDataSocket = GetClientConnection();
			BinaryReader loDataStream = null;
			try
			{
				string lsPath;
				if (psFile.StartsWith("/"))
				{
					lsPath = (moLoggedInUser.HomeDirectory + psFile).Replace('/', '\\');
				}
				else
				{
					if (CurrentDirectory[CurrentDirectory.Length - 1] == '/')
						lsPath = CurrentDirectory.Replace('/', '\\') + psFile;
					else
						lsPath = CurrentDirectory.Replace('/', '\\') + '\\' + psFile;
				}
				// Check Directory Traversal Vuln
				if (!AllowAccessToDirectory(lsPath))
				{
					return false;
				}
				if (File.Exists(lsPath))
				{
					//Create a BinaryReader to read from the source file.
					loDataStream = new BinaryReader(new StreamReader(lsPath).BaseStream);

					byte[] buffer = new byte[32 * 1024];

					int i;
					while ((i = loDataStream.Read(buffer, 0, 16 * 1024)) > 0)
					{
						loDataSocket.Send(buffer, i, SocketFlags.None);
					}

					//Close all the streams (use read file for local drive - i.e no network path)
					loDataStream.Close();
					loDataSocket.Shutdown(SocketShutdown.Both);
					loDataSocket.Close();
					msLastFile = lsPath;
					return true;
				}
				loDataSocket.Close();
				return false;
			}
			catch (Exception e)
			{
				if (moLogger.IsWarnEnabled) moLogger.Warn("RetrieveDile failed on file \"" + psFile + "\"", e);
				return false;
			}
			finally
			{
				try
				{
					if (loDataStream != null) loDataStream.Close();
					loDataSocket.Close();
				}
				catch
				{
				}
			}
		}

		private bool AllowAccessToDirectory(string psDirectory)
		{
			// Only grant the user access to his/her home directory
			try
			{
				string homeDirectory = (moLoggedInUser.HomeDirectory.Length == 0) ? "/" : moLoggedInUser.HomeDirectory;
				string home = Path.GetFullPath(homeDirectory.Replace("/", "\\")).TrimEnd('\\');
				string target = Path.GetFullPath(psDirectory.Replace("/", "\\")).TrimEnd('\\');
				if (string.Equals(target, home, StringComparison.OrdinalIgnoreCase)) return true;
				return target.StartsWith(home + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception e)
			{
				if (moLogger.IsDebugEnabled) moLogger.Debug(e);
				return false;
			}
		}

		private bool ChangeDirectory(string absoluteDirectory)
		{
			if (absoluteDirectory.Length == 0) absoluteDirectory = "/";

			if (absoluteDirectory.Length < moLoggedInUser.HomeDirectory.Length) return false;
			string sub = absoluteDirectory.Substring(0, moLoggedInUser.HomeDirectory.Length);
			if (sub != moLoggedInUser.HomeDirectory) return false;

			try
			{
				DirectoryInfo lDirInfo = new DirectoryInfo(absoluteDirectory.Replace("/", "\\"));
				if (lDirInfo.Exists)
				{
					CurrentDirectory = absoluteDirectory;
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				if (moLogger.IsWarnEnabled) moLogger.Warn("ChangeDirectory failed for \"" + absoluteDirectory + "\"", e);
				return false;
			}
		}

		private bool ChangeDirectoryCwd(string psDirectory)
		{
			// Only grant the user access to his/her home directory


			if (psDirectory.LastIndexOf("..") >= 1) return false;
			string absoluteDirectory;

			if ((psDirectory.Length == 1) && (psDirectory[0] == '/'))
			{
				absoluteDirectory = moLoggedInUser.HomeDirectory;
			}
			else
			{
				if ((psDirectory.Length > 1) && (psDirectory[psDirectory.Length - 1] == '/'))
				{
					psDirectory = psDirectory.Substring(0, psDirectory.Length - 1);
					absoluteDirectory = (psDirectory.StartsWith("/") ? moLoggedInUser.HomeDirectory : CurrentDirectory) + "/" + psDirectory;
				}
				else
				{
					if (psDirectory.StartsWith("/"))
					{
						absoluteDirectory = moLoggedInUser.HomeDirectory + "/" + psDirectory;
					}
					else
					{
						if ((psDirectory.Length >= 2) && (psDirectory[0] == '.') && (psDirectory[1] == '.') && (this.CurrentDirectory.Length > 1))
						{
							absoluteDirectory = CurrentDirectory.Substring(0, CurrentDirectory.LastIndexOf("/"));
						}
						else
						{
							absoluteDirectory = CurrentDirectory + "/" + psDirectory;
						}
					}
				}
			}

			if (absoluteDirectory.Length == 0) absoluteDirectory = "/";

			if (absoluteDirectory.Replace(moLoggedInUser.HomeDirectory, "").IndexOf(".") >= 0) return false;
			if (absoluteDirectory.Length < moLoggedInUser.HomeDirectory.Length) return false;
			string sub = absoluteDirectory.Substring(0, moLoggedInUser.HomeDirectory.Length);
			if (sub != moLoggedInUser.HomeDirectory) return false;

			try
			{
				if (absoluteDirectory.IndexOf("//") >= 0)
					absoluteDirectory = absoluteDirectory.Replace("//", "/");
				DirectoryInfo lDirInfo = new DirectoryInfo(absoluteDirectory.Replace("/", "\\"));
				if (lDirInfo.Exists)
				{
					CurrentDirectory = absoluteDirectory;
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				if (moLogger.IsWarnEnabled) moLogger.Warn("ChangeDirectoryCWD failed for \"" + psDirectory + "\"", e);
				return false;
			}
		}

		private void ListDirectory(string hostname, int port, string directory)
		{
			DirectoryInfo di = new DirectoryInfo(directory.Replace('/', '\\'));
			Socket send = GetClientConnection();

			// List the SubDirs
			DirectoryInfo[] subDirs = di.GetDirectories();
			for (int i = 0; i < subDirs.Length; i++)
			{
				DirectoryInfo sdir = subDirs[i];
				DateTime lastModified = sdir.CreationTime;
				string date = lastModified.ToString("MMM dd HH:mm");
				string filename = sdir.Name;
				send.Send(Encoding.Default.GetBytes("drwxrwxrwx 1 user group 0 " + date + " " + filename + "\r\n"));
			}

			FileInfo[] files = di.GetFiles();
			for (int i = 0; i < files.Length; i++)
			{
				FileInfo sf = files[i];

				DateTime lastModified = sf.CreationTime;
				string date = lastModified.ToString("MMM dd HH:mm");
				string size = sf.Length.ToString();
				string name = sf.Name;
				send.Send(Encoding.Default.GetBytes("-rwxrwxrwx 1 user group " + size + " " + date + " " + name + "\r\n"));
			}
			send.Shutdown(SocketShutdown.Both);
			send.Close();
		}

		private string Site(string parameters)
		{
			if (parameters == null) return "502 No parameters set for SITE.";
			string[] param = Split(parameters, ' ');
			if (param.Length == 0) return "502 No parameters set for SITE.";

			if (param[0].ToUpper() == "HASH")
			{
				if (param.Length < 2) return "502 No parameters set for SITE HASH (expecting MD5 or SHA1).";
				if (msLastFile == null) return "502 LastFile not set.";
				if (param[1].ToUpper() == "MD5")
				{
					return "200 " + Utility.CalculateHash(msLastFile, "md5");
				}
				else if (param[1].ToUpper() == "SHA1")
				{
					return "200 " + Utility.CalculateHash(msLastFile, "sha1");
				}
				else
				{
					return "502 Unknown hashtype \"" + param[1] + "\".";
				}
			}
			return "502 Unknown SITE Command. \"" + param[0] + "\"";
		}

		private Socket GetClientConnection()
		{
			Socket lDataSocket;
			//If Active Mode Connect else Connect Passive
			if (!mbPassive)
			{
				WriteControl("150 Opening data connection.");

				// Connect to client
				lDataSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				lDataSocket.Connect(new IPEndPoint(IPAddress.Parse(msClientIP), miClientPort));
			}
			else
			{
				//Retrieve the socket (NetworkStream) from the Pasive channel
				lDataSocket = moPassiveSocket.AcceptSocket();
				WriteControl("150 Data connection accepted.");
			}

			return lDataSocket;
		}

		private string GetPasvConnectionString(IPEndPoint poEndPoint)
		{
			//Get the ip and port
			string lConnectionString = "";
			string ip = poEndPoint.Address.ToString();
			int port = poEndPoint.Port;

			//replace '.' with ','
			lConnectionString = ip.Replace('.', ',');
			lConnectionString += ",";

			//Convert port
			string lPassiveBin = Convert.ToString(port, 2);

			int lPortLen = lPassiveBin.Length;
			for (int i = 0; i < 16 - lPortLen; i++) lPassiveBin = "0" + lPassiveBin;

			//First cluster of 8 bits
			string lNewEntry1 = lPassiveBin.Substring(lPassiveBin.Length - 8);
			string lNewEntry2 = lPassiveBin.Substring(0, lPassiveBin.Length - 8);
			lConnectionString = lConnectionString + Convert.ToInt32(lNewEntry2, 2).ToString() + ",";
			lConnectionString += Convert.ToInt32(lNewEntry1, 2).ToString();

			//return the connection string
			return lConnectionString;
		}

		private string GetDataType()
		{
			if (msFtpType == ASCII) return "ASCII";
			else if (msFtpType == BINARI) return "BINARY";
			else return "BINARY";
		}

		private string ReadControl()
		{
			string lResponse = msPendingControl;
			byte[] lBuffer = new byte[64];
			int liRead = 0;

			try
			{
				if ((moClient.GetStream().CanRead) && (lResponse.IndexOf('\n') >= 0 || (liRead = moClient.GetStream().Read(lBuffer, 0, lBuffer.Length)) > 0))
				{
					//convert buffer into ASCII code
					lResponse = lResponse + Encoding.ASCII.GetString(lBuffer, 0, liRead);

					// if the End-of-Line is not found then we are not at the end of the socket:
					// keep reading untill we find it or the client closes
					while (lResponse.IndexOf('\n') < 0 && liRead > 0)
					{
						// Alocate the Buffer again:
						lBuffer = new byte[64];

						//Read the next chunck
						liRead = moClient.GetStream().Read(lBuffer, 0, lBuffer.Length);

						//Convert to ASCII and add it to the already read data
						lResponse = lResponse + Encoding.ASCII.GetString(lBuffer, 0, liRead);
					}

					if (lResponse.IndexOf('\n') < 0) return "";

					//Remove the protocol /r/n from the response, keeping what follows for the next read
					msPendingControl = lResponse.Substring(lResponse.IndexOf("\n") + 1);
					lResponse = lResponse.Substring(0, lResponse.IndexOf("\n")).Trim();

					if (moLoggedInUser != null)
					{
						if (moLogger.IsDebugEnabled) moLogger.Debug(moLoggedInUser.Login + " :: " + lResponse);
					}

					//return response
					return lResponse;
				}
				else return "";
			}
			catch (ObjectDisposedException e)
			{
				if (moLogger.IsDebugEnabled) moLogger.Debug(e);
				QuitAndKillThread(false);
				return "";
			}
			catch (IOException e)
			{
				if (moLogger.IsDebugEnabled) moLogger.Debug(e);
				QuitAndKillThread(false);
				return "";
			}
			catch (Exception e)
			{
				if (moLogger.IsDebugEnabled) moLogger.Debug(e);
				return ""; // We couldn't get a Line from the Client
			}
		}

		protected string PortParseIP(string psIn)
		{
			string lsRet = "";
			int liDots = 0;
			for (int i = 0; i < psIn.Length; i++)
			{
				if (psIn[i] == '.') liDots++;
				if (liDots == 4) return lsRet;
				lsRet += psIn[i];
			}
			return lsRet;
		}

		protected int PortParsePort(string psIn)
		{
			string lsBinNumber = "";
			int liDots = 0;
			for (int i = 0; i < psIn.Length; i++)
			{
				if (psIn[i] == '.') liDots++;
				if (liDots >= 4) lsBinNumber += psIn[i];
			}
			lsBinNumber = lsBinNumber.Substring(1, lsBinNumber.Length - 1);
			string firstPart = Convert.ToString(Int32.Parse(lsBinNumber.Substring(0, lsBinNumber.IndexOf("."))), 2);
			int l = firstPart.Length;
			for (int i = 0; i < 8 - l; i++)
			{
				firstPart = "0" + firstPart;
			}
			string secondPart = Convert.ToString(Int32.Parse(lsBinNumber.Substring(lsBinNumber.IndexOf(".") + 1, lsBinNumber.Length - lsBinNumber.IndexOf(".") - 1)), 2);
			l = secondPart.Length;
			for (int i = 0; i < 8 - l; i++)
			{
				secondPart = "0" + secondPart;
			}
			string binNumber = firstPart + secondPart;
			return Convert.ToInt32(binNumber, 2);
		}

		private string[] Split(string src, char separator)
		{
			IList<string> res = new List<string>();
			string tmp = "";
			foreach (char car in src)
			{
				if (car != separator) tmp += car;
				else
				{
					res.Add(tmp);
					tmp = "";
				}
			}
			res.Add(tmp);
			return res.ToArray();
		}

		private void WriteControl(string s)
		{
			try
			{
				if (moLoggedInUser != null)
				{
					if (moLogger.IsDebugEnabled) moLogger.Debug(moLoggedInUser.Login + " : " + s);
				}
				s = s + "\r\n";
				if (moClient.GetStream().CanWrite)
				{
					moClient.GetStream().Write(
					Encoding.ASCII.GetBytes(s), 0, s.Length);
				}
				else
				{
					if (moLogger.IsWarnEnabled) moLogger.Warn("WriteControl unable to write to socket");
				}
			}
			catch (ObjectDisposedException e)
			{
				if (moLogger.IsDebugEnabled) moLogger.Debug(e);
				QuitAndKillThread(false);
			}
			catch (IOException e)
			{
				if (moLogger.IsDebugEnabled) moLogger.Debug(e);
				QuitAndKillThread(false);
			}
			catch (SocketException e)
			{
				if (moLogger.IsDebugEnabled) moLogger.Debug(e);
				QuitAndKillThread(false);
			}
			catch (Exception e)
			{
				if (moLogger.IsDebugEnabled) moLogger.Debug(e);
			}
		}


	} // end class
}
