using System;
using System.Drawing;
using System.Windows.Forms;

namespace FTP.NET
{
	/// <summary>
	/// Base of the small dialogs: labelled text boxes one under another, then OK and Cancel.
	/// </summary>
	public class FTPDialog : Form
	{
		/// <summary>
		/// Y of the next row. AddField advances it 28 per field and AddButtons places the buttons
		/// and sizes the form from it, so every field must be added before AddButtons.
		/// </summary>
		protected int top = 12;

		protected TextBox AddField(string label)
		{
			Label lbl = new Label();
			lbl.Text = label;
			lbl.Location = new Point(12, top + 3);
			lbl.Size = new Size(80, 16);
			TextBox txt = new TextBox();
			txt.Location = new Point(96, top);
			txt.Size = new Size(180, 20);
			this.Controls.Add(lbl);
			this.Controls.Add(txt);
			top += 28;
			return txt;
		}

		protected void AddButtons(bool cancel)
		{
			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			// With no Cancel button, OK takes the right-hand slot at x 200.
			btnOK.Location = new Point(cancel ? 120 : 200, top + 8);
			this.Controls.Add(btnOK);
			this.AcceptButton = btnOK;
			if (cancel)
			{
				Button btnCancel = new Button();
				btnCancel.Text = "Cancel";
				btnCancel.DialogResult = DialogResult.Cancel;
				btnCancel.Location = new Point(200, top + 8);
				this.Controls.Add(btnCancel);
				this.CancelButton = btnCancel;
			}
			// With four fields top ends at 12 + 4 × 28 = 124, the buttons sit at y 132 and the
			// client area is 168 high.
			this.ClientSize = new Size(290, top + 44);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
		}
	}

	public class FTPConnProps : FTPDialog
	{
		public TextBox txtHost;
		public TextBox txtPort;
		public TextBox txtUsername;
		public TextBox txtPassword;

		public FTPConnProps()
		{
			this.Text = "Connect to...";
			txtHost = AddField("Host:");
			txtPort = AddField("Port:");
			txtUsername = AddField("Username:");
			txtPassword = AddField("Password:");
			txtPassword.PasswordChar = '*';
			AddButtons(true);
		}
	}

	public class FTPDirProps : FTPDialog
	{
		public TextBox txtPath;

		public FTPDirProps()
		{
			this.Text = "Change remote directory";
			txtPath = AddField("Directory:");
			AddButtons(true);
		}
	}

	public class FTPAbout : FTPDialog
	{
		public FTPAbout()
		{
			this.Text = "About FTP.NET";
			Label lbl = new Label();
			lbl.Text = "FTP.NET, an FTP client";
			lbl.Location = new Point(12, 12);
			lbl.Size = new Size(260, 32);
			this.Controls.Add(lbl);
			// The label ends at y 44 (12 + 32), so the buttons start below it.
			top = 48;
			AddButtons(false);
		}
	}
}
