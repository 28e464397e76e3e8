/*
 * Holds read-only account data and checks logins against users.xml in the application directory.
 * Authenticate walks each user node in file order and returns a new User for the first entry whose
 * login, password and active flag all pass. If no entry passes, it returns null.
 */
using System;
using System.Xml;

using System.Security.Cryptography;

namespace FTP.Server
{
	/// <summary>
	/// Represents an account/user.
	/// </summary>
	public class User
	{
		private string msLogin;
		private string msName;
		private string msHomeDirectory;
		private bool mbActive;
		
		public User( string psLogin, string psName, string psHomeDirectory, bool pbActive )
		{
			msLogin                = psLogin;
			msName                 = psName;
			msHomeDirectory        = psHomeDirectory;
			mbActive               = pbActive;
		}

		public string Login
		{
			get { return msLogin; }
		}

		public string Name
		{
			get { return msName; }
		}

		/// <summary>
		/// If the stored home is rooted, Path.Combine returns it unchanged. Backslashes are turned
		/// into forward slashes.
		/// </summary>
		public string HomeDirectory
		{
			// A relative home lies beside the server's exe, where users.xml is.
			get { return System.IO.Path.Combine(Utility.ApplicationPath, msHomeDirectory).Replace('\\', '/'); }
		}

		public bool Active
		{
			get { return mbActive; }
		}

		/// <summary>
		/// Authenticates against the 'users.xml' file.
		/// </summary>
		/// <param name="psLogin">Login.</param>
		/// <param name="psPassword">Password.</param>
		/// <returns>The user if authenticated, null otherwise.</returns>
		public static User Authenticate( string psLogin, string psPassword )
		{
			// Load users from file.
		    string lsUsersFile = Utility.ApplicationPath + "/users.xml";
            XmlDocument loUsersXml = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            loUsersXml.XmlResolver = null;
		    loUsersXml.Load(lsUsersFile);
		
			// Iterate.
		    foreach (XmlNode loUserNode in loUsersXml.SelectNodes("/simpleftp/ftpusers/user"))
		    {
		        // The login comparison is exact and case-sensitive. A user node with no login,
		        // password, active or name child throws here instead of being skipped.
		        if (loUserNode.SelectSingleNode("login").InnerText == (psLogin) &&
                   Utility.HashedPasswordMatch(psPassword,
                                                   loUserNode.SelectSingleNode("password").InnerText))
                {
                    // Create and return.
                    if (Boolean.Parse(loUserNode.SelectSingleNode("active").InnerText))
                    {
                        // An inactive match does not end the loop, so a later node with the same
                        // login can still succeed.
                        return(new User(psLogin,
                                        loUserNode.SelectSingleNode("name").InnerText,
                                        loUserNode.SelectSingleNode("home").InnerText,
                                        true));
                    }
                }
		    }

		    // failed
			return null;
		}
	}
}
