/*
 * Starts the FTP server from the command line once logging is in place. The constructor configures
 * a log4net rolling file appender and only then creates the server. Main starts the server only
 * when the first argument is "-console". Main reads the static logger, so it depends on the
 * constructor having run SetupLog4Net first.
 */
using System;

using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Util;

using System.Diagnostics;

namespace FTP.Server
{
    /// <summary>
    /// FTPServer Application
    /// </summary>
    public class Program
    {
        // Logger.
        public static ILog moLogger;

        protected FTPServer moServer = null;

        private void SetupLog4Net()
        {
            // The following declaration requires a reference to the log4net logging namespace library.

            RollingFileAppender rfa = new RollingFileAppender();

            rfa.Layout = new PatternLayout("%date [%2thread] %-5level - %m%n");
            rfa.File = "simpleftp.log";
            rfa.AppendToFile = true;
            // Rolls by size: once simpleftp.log passes 1024KB it is moved to a single backup, and
            // with StaticLogFileName the live log always keeps the name simpleftp.log.
            rfa.RollingStyle = RollingFileAppender.RollingMode.Size;
            rfa.MaxSizeRollBackups = 1;
            rfa.MaximumFileSize = "1024KB";
            rfa.StaticLogFileName = true;
            rfa.ActivateOptions();
            
            log4net.Config.BasicConfigurator.Configure(rfa);

            moLogger = LogManager.GetLogger(typeof(Program));
            if (moLogger == null)
            {
                throw new Exception("Error initializing Log4Net (null)");
            }


        }

        public Program()
        {
            SetupLog4Net();

            // Create TCP Server.
            moServer = new FTPServer();
        }

        private static void Main(string[] pasArgs)
        {
            // With no arguments, or any first argument other than "-console", Main returns without
            // starting anything.
            if ((pasArgs != null) && (pasArgs.Length > 0))
            {
                if (pasArgs[0] == "-console")
                {
                    Console.Out.WriteLine("Server running ...");
                    Program loProgram = new Program();
                    if (loProgram.moServer != null)
                    {
                        if (moLogger.IsDebugEnabled) moLogger.Debug("Console startup");
                        loProgram.moServer.Start();
                    }
                }
            }
        }
    }
}
