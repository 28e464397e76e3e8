/*
 * Static helpers for a Windows FTP server host: elapsed-time measurement and formatting, a Win32
 * scroll message, file hashing, random passwords, salted password hashing and checking, and
 * running InstallUtil. HashPassword emits uppercase hex of a SHA-1 digest followed by a 4-byte
 * salt, and HashedPasswordMatch relies on that layout, using HexToByte to recover the salt and
 * rehashing to compare. ExecuteInstallUtil builds InstallUtil arguments and hands them to
 * ExecuteProcess, which returns captured stdout lines and the exit code. No member keeps state
 * between calls.
 */
using System;
using System.Runtime.InteropServices;

using System.IO;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Diagnostics;

namespace FTP.Server
{
    public class Utility
    {
        /// <summary>
        /// Windows-only P/Invoke; SendMessage blocks until the target window has processed the
        /// message.
        /// </summary>
        [DllImportAttribute("User32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern System.IntPtr SendMessage(System.IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        const int WM_VSCROLL = 0x115;


        public static long CurrentTimeMillis()
        {
            // Ticks count from DateTime's zero point rather than the Unix epoch, so the result is
            // only meaningful as a difference between two calls.
            return (long)new TimeSpan(DateTime.UtcNow.Ticks).TotalMilliseconds;
        }

        public static string ToFriendlyTime(long plStartTime, long plStopTime)
        {
            // Example: start 0, stop 61500 gives TotalMinutes 1.025, so the third branch returns
            // "1min,1sec,500ms". A negative span always passes the first test, so only its
            // millisecond component is shown.
            TimeSpan loSpan = TimeSpan.FromMilliseconds(plStopTime - plStartTime);

            if ( loSpan.TotalMilliseconds < 1000)
                return loSpan.Milliseconds + "ms";

            if (loSpan.TotalSeconds < 60)
                return loSpan.Seconds + "sec," + loSpan.Milliseconds + "ms";

            // Past an hour, TotalHours is truncated and absorbs whole days, so 25 hours prints as
            // "25h,...".
            if (loSpan.TotalMinutes < 60)
                return loSpan.Minutes + "min," + loSpan.Seconds + "sec," + loSpan.Milliseconds + "ms";

            // only show if we go past 1 hour, otherwise it looks weird
            return (int)loSpan.TotalHours + "h," + loSpan.Minutes + "min," + loSpan.Seconds + "sec," + loSpan.Milliseconds + "ms";
        }

        public static void SendScrollToEndMsg(System.IntPtr poHandle)
        {
            // The scroll request code goes in wParam; a zero lParam means no scroll-bar control is
            // named, so the window's own vertical scroll bar is targeted.
            IntPtr scrollToEnd = new System.IntPtr(7);
            System.IntPtr loIntPtr = new System.IntPtr(0);

            SendMessage(poHandle, WM_VSCROLL, scrollToEnd, loIntPtr);
        }

        public static String ApplicationPath
        {
            get
            {
                // Location is the file path of the assembly containing this class, and it is
                // recomputed on every read.
                string executablePath = Assembly.GetExecutingAssembly().Location;
                return Path.GetDirectoryName(executablePath);
            }
        }

        /// <summary>
        /// Calculate and return the hash for a file
        /// </summary>
        /// <param name="psFilename"></param>
        /// <param name="psType">md5 or sha1</param>
        /// <returns>null or hash</returns>
        public static string CalculateHash(string psFilename, string psType)
        {
            // Errors opening or reading the file propagate from the FileInfo overload.
            return Utility.CalculateHash(new FileInfo(psFilename), psType);
        }
  
        public static string CalculateHash(FileInfo poFile, string psType)
        {
            // Opened before the try block, so a failed open leaves nothing to close;
            // FileShare.Read lets other readers open the file concurrently.
            FileStream loFile = new FileStream(poFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 64);

            try
            {
                byte [] hashBytes = null;
                // The match is exact and case-sensitive, so "MD5" takes the throwing branch, and
                // the finally block still closes the stream.
                if ("md5".Equals(psType))
                {
                    MD5CryptoServiceProvider hasher = new MD5CryptoServiceProvider();
                    hashBytes = hasher.ComputeHash(loFile);
                }
                else if ("sha1".Equals(psType))
                {
                    SHA1CryptoServiceProvider hasher = new SHA1CryptoServiceProvider();
                    hashBytes = hasher.ComputeHash(loFile);
                }
                else
                {
                    throw new ArgumentException("Unknown hash type, expected md5, sha1", "Type");   
                }

                // Each byte becomes two uppercase hex digits: 32 characters for MD5, 40 for SHA-1.
                StringBuilder loSb = new StringBuilder();
                foreach(byte b in hashBytes)
                    loSb.Append(string.Format("{0:X2}", b));
                return(loSb.ToString());
            }
            finally
            {
                // Close failures are swallowed so they cannot replace the returned hash or an
                // exception already in flight.
                try
                {
                    if (loFile != null)
                        loFile.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Generates a random password.
        /// </summary>
        /// <param name="piLength">Length in characters.</param>
        /// <returns>A random phrase.</returns>
        public static string GenerateRandomPassword(int piLength)
        {
            // 61 characters: the lowercase letters except 'l', all uppercase letters and the
            // digits.
            string lsAllowedChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            byte[] randomBytes = new byte[4];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            // Length 0 returns an empty string; a negative length throws when the array is
            // allocated.
            char[] chars = new char[piLength];

            for (int i = 0; i < chars.Length; i++)
            {
                rng.GetBytes(randomBytes);
                // Four fresh random bytes per character, read as a uint and taken modulo 61; for
                // example 130 % 61 = 8 selects 'i'.
                chars[i] = lsAllowedChars[(int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)lsAllowedChars.Length)];
            }
            return new string(chars);
        }

        /// <summary>
        /// Computes the hash of a string + 4 bytes of salt (random).
        /// </summary>
        /// <param name="psPassword">Plain password.</param>
        /// <returns>Hashed value and salt concatenated.</returns>
        public static string HashPassword(string psPassword)
        {
            // Passing null forces a new random salt.
            return HashPassword(psPassword, null);
        }

        /// <summary>
        /// Computes the hash of a string + 4 bytes of salt.
        /// </summary>
        /// <param name="psPassword">Plain password.</param>
        /// <param name="pabSaltData">Pre-existing salt data.</param>
        /// <returns>Hashed value and salt concatenated.</returns>
        public static string HashPassword(string psPassword, byte[] pabSaltData)
        {
            // ASCII encoding turns each non-ASCII character into '?', so such passwords hash as if
            // they contained '?'; a null password throws here.
            byte[] pwd = Encoding.ASCII.GetBytes(psPassword);
            byte[] salt = new byte[4];

            // Only a salt of exactly 4 bytes is reused; any other length quietly gets a random
            // one, which would make verification fail.
            if ((pabSaltData != null) && (pabSaltData.Length == 4))
            {
                salt = pabSaltData;
            }
            else
            {
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                // Salt bytes are never zero.
                rng.GetNonZeroBytes(salt);
            }

            byte[] pwdAndSalt = new byte[pwd.Length + salt.Length];
            System.Array.Copy(pwd, 0, pwdAndSalt, 0, pwd.Length);
            System.Array.Copy(salt, 0, pwdAndSalt, pwd.Length, salt.Length);
            SHA1Managed sha1 = new SHA1Managed();
            byte[] hash = sha1.ComputeHash(pwdAndSalt);
            // 20 hash bytes plus 4 salt bytes give 48 hex characters, the last 8 being the salt
            // that HashedPasswordMatch extracts.
            byte[] hashAndSalt = new byte[hash.Length + salt.Length];
            System.Array.Copy(hash, 0, hashAndSalt, 0, hash.Length);
            System.Array.Copy(salt, 0, hashAndSalt, hash.Length, salt.Length);
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hashAndSalt)
                sb.Append(string.Format("{0:X2}", b));
            return sb.ToString();
        }

        public static byte[] HexToByte(string psHexString)
        {
            // An odd trailing character is ignored: "0A1" yields the single byte 0x0A.
            byte[] loRetval = new byte[psHexString.Length/2];
            for (int i = 0, j = 0; j < loRetval.Length; j++, i += 2)
            {
                string ls = ( new String( new char[] { psHexString[i], psHexString[i + 1] })) ;
                if (ls.Length > 2 || ls.Length <= 0) throw new ArgumentException("hex must be 1 or 2 characters in length");
                // Accepts either letter case; a non-hex character throws FormatException.
                loRetval[j] = byte.Parse(ls, System.Globalization.NumberStyles.HexNumber);
            }
            return loRetval;
        }

        /// <summary>
        /// Compares a plain password and hashed password and returns a boolean.
        /// </summary>
        /// <param name="psPassword">Plain password.</param>
        /// <param name="psHashedPassword">Hashed password (from HashPassword method).</param>
        /// <returns>True if same, false otherwise.</returns>
        public static bool HashedPasswordMatch(string psPassword, string psHashedPassword)
        {
            byte[] origBytes = Utility.HexToByte(psHashedPassword);
            byte[] temp = new byte[4];
            // The last 4 bytes are the salt; input shorter than 8 hex characters gives a negative
            // source index and Array.Copy throws.
            Array.Copy(origBytes, origBytes.Length - temp.Length, temp, 0, temp.Length);
            // The string comparison is case-sensitive, so it only matches the uppercase hex that
            // HashPassword produces.
            return HashPassword(psPassword, temp) == psHashedPassword;
        }

        /// <summary>
        /// Install the ServicePath.
        /// </summary>
        /// <returns></returns>
        public static string ExecuteInstallUtil(bool pbInstall)
        {
            string loReturn = null;
            // InstallUtil is taken from the directory of the runtime currently executing.
            String lsInstallUtilExe = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory() + "\\InstallUtil.exe";

            // The /LogFile= switch gets an empty value, followed by the quoted path of
            // SimpleFTP.exe in the application directory.
            string lsCmdArgs = "/LogFile= \"" + Utility.ApplicationPath + "\\SimpleFTP.exe\"";
            if (pbInstall == false)
            {
                lsCmdArgs = "/u " + lsCmdArgs;
            }

            ExecuteResult loResults = Utility.ExecuteProcess(lsInstallUtilExe, lsCmdArgs);
           
            // On success the method returns null; only a nonzero exit code builds error text.
            if (loResults.ResultCode != 0)
            {
                if (pbInstall)
                    loReturn = "ERROR Installing:\n";
                else
                    loReturn = "ERROR Uninstalling:\n";

                // Output lines before index 4 are skipped, so five or fewer lines leave just the
                // header plus at most one line.
                for (int i = 4; i < loResults.Lines.Count; i++)
                {
                    loReturn += loResults.Lines[i] + "\n";
                } 
            }
            
            if (pbInstall)
            {
                // Erase the install state file
                try
                {
                    // The relative path resolves against the process's current directory, not
                    // ApplicationPath; File.Delete does not throw for a missing file.
                    File.Delete("SimpleFTP.InstallState");
                }
                catch
                {
                    // LEFT BLANK INTENTIONALLY
                }
            }

            return loReturn;
        }

        public static ExecuteResult ExecuteProcess(string psExe, string psArguments)
        {
            List<String> lsOut = new List<string>();

            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            // GetDirectoryName on the application directory strips its last segment, so the child
            // runs in that directory's parent.
            proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(Utility.ApplicationPath);
            proc.StartInfo.FileName = psExe;
            proc.StartInfo.Arguments = psArguments;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            proc.StartInfo.CreateNoWindow = true;
            // Shell execution must be off for RedirectStandardOutput to work.
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.Start();


            string readLine;
            // Reading continues until the child closes stdout, so this loop can block past the
            // wait below.
            while ((readLine = proc.StandardOutput.ReadLine()) != null)
            {
                lsOut.Add(readLine);
            }

            // If the child has not exited after 15 seconds, reading ExitCode below throws
            // InvalidOperationException.
            proc.WaitForExit(15000);
            
            // ExitCode is read into the result before the using block disposes the process.
            using (proc) return new ExecuteResult(lsOut, proc.ExitCode);
        }

    }
}
