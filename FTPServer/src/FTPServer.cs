/*
 * Runs an FTP listener. Start reads server.xml for port, bind address and a limit, opens a
 * TcpListener, then loops, blocking on AcceptTcpClient and handing each client to an
 * FTPConnectionHandler on its own thread. Start blocks the calling thread until Stop, called from
 * another thread, sets the stop flag and stops the listener; the resulting SocketException ends
 * the loop quietly. A SocketException outside a stop exits the process, while other startup
 * failures are retried after five-second pauses by calling Start again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Xml;
using System.IO;
using System.Threading;
using log4net;

namespace FTP.Server
{
    public class FTPServer
    {
        #region Fields

        public int miPort;
        public IPAddress moBindAddress;
        protected int miMaxConnections;

		public static readonly ILog moLogger = LogManager.GetLogger(typeof(FTPServer));
		protected TcpListener moServerListener;
		/// <summary>
		/// Static, so the retry count is shared by every FTPServer in the process and is never
		/// reset after a successful start.
		/// </summary>
		private static int miListenCount = 0;
        ArrayList mcoClients;
        /// <summary>
        /// Set by Stop; checked between accepts and in the socket catch so that a deliberate
        /// shutdown is not treated as a failure.
        /// </summary>
        private bool mbMustStop = false;

        #endregion

        #region Constructors
        public FTPServer()
        {
            mcoClients = new ArrayList();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Read server configuration.
        /// </summary>
        protected void ReadConfiguration()
        {
			if (!File.Exists(Utility.ApplicationPath + "/server.xml"))
				throw new Exception("Configuration file 'server.xml' does not exist");

            XmlDocument doc = new XmlDocument();
            doc.Load(Utility.ApplicationPath + "/server.xml");
            // Each matching node overwrites the fields, so the last one wins; with none, the port
            // stays 0 and the bind address stays null, which makes the TcpListener constructor in
            // Start throw.
            foreach (XmlNode node in doc.SelectNodes("/simpleftp/server"))
            {
                miPort = Convert.ToInt32(node.SelectSingleNode("port").InnerText);
                string lsBindIp = node.SelectSingleNode("bindIp").InnerText;
                // Anything other than '*' must parse as an IP address, or IPAddress.Parse throws a
                // FormatException that Start's general catch retries.
                if (lsBindIp.Equals("*"))
                {
                    this.moBindAddress = IPAddress.Any;
                }
                else
                {
                    moBindAddress = IPAddress.Parse(lsBindIp);
                }
                miMaxConnections = Convert.ToInt32(node.SelectSingleNode("maxConnections").InnerText);
            }
        }


        /// <summary>
        /// Start listening incomming connections. For each client a new thread
        /// will be created.
        /// </summary>
        public void Start()
        {
            try
            {
                ReadConfiguration();
                moServerListener = new TcpListener(moBindAddress, miPort);
                moServerListener.Start();
                
				if(moLogger.IsInfoEnabled) moLogger.Info("SimpleFTP starting on port "+miPort);
				while (!mbMustStop)
                {
					if(moLogger.IsDebugEnabled) moLogger.Debug("Connection accepted.");
                    // AcceptTcpClient blocks until a client connects, or throws SocketException
                    // once Stop has stopped the listener.
                    FTPConnectionHandler loConnectionHandler = new FTPConnectionHandler(moServerListener.AcceptTcpClient(), this);
                    Thread loThread = new Thread(new ThreadStart(loConnectionHandler.StartProcessing));
                    loThread.Start();
                    // Threads that have ended leave the list as each new one is added.
                    foreach (Thread loEnded in mcoClients.ToArray()) if (!loEnded.IsAlive) mcoClients.Remove(loEnded);
                    mcoClients.Add(loThread);
                }
            }
            catch (SocketException sock)
            {
                // A SocketException during a stop comes from the blocked accept and is expected;
                // otherwise it is logged as the socket being in use and the process exits with
                // code 1.
                if (!this.mbMustStop)
                {
					if (moLogger.IsFatalEnabled) moLogger.Fatal("Unable to attach to socket, it is currently in use", sock);
					Environment.Exit(1);
                }
            }
            catch (Exception exc)
            {
				// Example: with maxConnections 3, the fourth consecutive failure gives up; if
				// server.xml was never read, the limit is still 0 and the first failure gives up.
				if (moLogger.IsDebugEnabled) moLogger.Debug(exc);
				// Retries up to miMaxConnections times, then gives up.
				if (++miListenCount <= miMaxConnections)
				{
					if (moLogger.IsWarnEnabled) moLogger.Warn("Unable to listen to incomming connections, trying again...");
					// Start is re-entered recursively, so each retry re-reads server.xml, and the
					// outer call returns only once the inner one finishes.
					Thread.Sleep(5000);
                    Start();
                }
                else
                {
					if (moLogger.IsWarnEnabled) moLogger.Warn("Unable to listen. Stopping.");
				}
            }
        }


        /// <summary>
        /// Stops server and aborts all threads which are still open.
        /// </summary>
        public void Stop()
        {
            try
            {
				if(moLogger.IsDebugEnabled) moLogger.Debug("Stop requested.");
                // The flag must be set before the listener stops, so the SocketException this
                // causes in Start is recognised as a shutdown; the null check covers Stop running
                // before Start created the listener.
                mbMustStop = true;
                if (moServerListener != null)
                {
                    moServerListener.Stop();
                }
                if(moLogger.IsInfoEnabled) moLogger.Info("Server stopped.");
            }
            catch (Exception ex)
            {
                if (moLogger.IsErrorEnabled) moLogger.Error("Error stopping server.", ex);
            }
        }

        #endregion

    }
}
