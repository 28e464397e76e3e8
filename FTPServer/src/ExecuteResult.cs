/*
 * Carries a command's outcome: the text lines and numeric result code passed to the constructor,
 * exposed read-only. The list is stored as given, so later changes to it show through Lines.
 */
using System.Collections.Generic;

namespace FTP.Server
{
    public class ExecuteResult
    {
		#region Fields

		private List<string> mcoLines;
		private int miResultcode;
		#endregion

		#region Properties

		public List<string> Lines
        {
            get { return mcoLines; }
        }

        public int ResultCode
        {
            get { return miResultcode; }
        }

        #endregion

        #region Constructors

		public ExecuteResult(List<string> pcoLines, int piResultcode)
		{
			mcoLines = pcoLines;
			miResultcode = piResultcode;
		}
		#endregion
    }
}
