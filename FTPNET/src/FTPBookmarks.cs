/*
 * Keeps FTP connection bookmarks in Bookmarks.xml in the working directory and lets the user pick,
 * add, edit or delete them in a dialog that grows and shrinks. The constructor loads the file into
 * a name-keyed table and fills the drop-down, and every add, edit or delete rewrites the whole
 * file from that table. Passwords are DES-encrypted with a fixed key and IV and stored as
 * uppercase hex. The mode field sets how OK and the drop-down behave: Select while collapsed, Add
 * when building a new bookmark, Edit when changing the chosen one.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

namespace FTP.NET
{
	/// <summary>
	/// One saved connection; being a value type, a copy taken out of the table does not change the
	/// stored entry until it is written back under its name.
	/// </summary>
	public struct FTPBookmark
	{
		public string name;
		public string host;
		public int port;
		public string user;
		/// <summary>
		/// Held as plain text in memory; only the XML file holds the encrypted hex form.
		/// </summary>
		public string pass;
		public string remotedir;
		public string localdir;
	}

	public class FTPBookmarkProps : System.Windows.Forms.Form
	{
		/// <summary>
		/// BitConverter turns each constant into 8 bytes, the key and block size DES expects.
		/// </summary>
		private const long desKey = 1596710084089744276L;
		private const long desIV = 3245176605330277139L;

		private System.Windows.Forms.Label lblBookmark;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ComboBox cboBookmarks;
		private System.Windows.Forms.Panel pnlBookmarks;
		private System.Windows.Forms.Button btnChoose;
		private System.Windows.Forms.Label lblLocalPath;
		public System.Windows.Forms.TextBox txtLocalPath;
		private System.Windows.Forms.Label lblRemotePath;
		public System.Windows.Forms.TextBox txtRemotePath;
		private System.Windows.Forms.Label lblName;
		public System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblUsername;
        public System.Windows.Forms.TextBox txtPassword;
		public System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.Label lblHost;
		public System.Windows.Forms.TextBox txtPort;
		public System.Windows.Forms.TextBox txtHost;

		// Container for bookmarks
		private System.Collections.Hashtable bookmarks;

		/// <summary>
		/// Set only by Connect when a bookmark is chosen; the caller reads it after the dialog
		/// returns OK.
		/// </summary>
		public FTPBookmark selected;
		private Button btnConnect;
		private Button btnEdit;
		private Button btnDelete;
		private Button btnNew;
        private Button btnOK;
        private Button btnCancel2;
		/// <summary>
		/// Expand and Collapse step between these heights by 20, so the 260-pixel difference takes
		/// 13 steps and lands exactly on both ends.
		/// </summary>
		private const int collapsedHeight = 140;
		private const int expandedHeight = 400;

		// Used for configuring
		private enum Mode
		{
			Edit,
			Add,
			Select
		}

		private Mode mode;

	    /// <summary>
	    /// Name of the bookmark being edited, captured by PopulateFields in Edit mode;
	    /// CreateBookmark uses it to allow an unchanged name and to drop the old key on rename.
	    /// </summary>
	    private string oldname;
		// Designer stuff

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FTPBookmarkProps()
		{
			InitializeComponent();
			// The table must exist before GetBookmarks fills it and PopulateBookmarks reads it.
			bookmarks = new Hashtable();
			GetBookmarks();
			PopulateBookmarks();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lblBookmark = new System.Windows.Forms.Label();
            this.cboBookmarks = new System.Windows.Forms.ComboBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnConnect = new System.Windows.Forms.Button();
            this.pnlBookmarks = new System.Windows.Forms.Panel();
            this.btnCancel2 = new System.Windows.Forms.Button();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtLocalPath = new System.Windows.Forms.TextBox();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblRemotePath = new System.Windows.Forms.Label();
            this.txtRemotePath = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblHost = new System.Windows.Forms.Label();
            this.lblUsername = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.lblLocalPath = new System.Windows.Forms.Label();
            this.btnChoose = new System.Windows.Forms.Button();
            this.txtHost = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnNew = new System.Windows.Forms.Button();
            this.pnlBookmarks.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblBookmark
            // 
            this.lblBookmark.Location = new System.Drawing.Point(8, 16);
            this.lblBookmark.Name = "lblBookmark";
            this.lblBookmark.Size = new System.Drawing.Size(112, 16);
            this.lblBookmark.TabIndex = 29;
            this.lblBookmark.Text = "Choose a bookmark:";
            // 
            // cboBookmarks
            // 
            this.cboBookmarks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBookmarks.Location = new System.Drawing.Point(8, 32);
            this.cboBookmarks.Name = "cboBookmarks";
            this.cboBookmarks.Size = new System.Drawing.Size(208, 21);
            this.cboBookmarks.TabIndex = 0;
            this.cboBookmarks.SelectedIndexChanged += new System.EventHandler(this.cboBookmarks_SelectedIndexChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(224, 64);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 24);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // btnConnect
            // 
            this.btnConnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnConnect.Location = new System.Drawing.Point(224, 32);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(56, 24);
            this.btnConnect.TabIndex = 2;
            this.btnConnect.Text = "Connect";
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // pnlBookmarks
            // 
            this.pnlBookmarks.Controls.Add(this.btnCancel2);
            this.pnlBookmarks.Controls.Add(this.txtName);
            this.pnlBookmarks.Controls.Add(this.txtLocalPath);
            this.pnlBookmarks.Controls.Add(this.txtUsername);
            this.pnlBookmarks.Controls.Add(this.lblRemotePath);
            this.pnlBookmarks.Controls.Add(this.txtRemotePath);
            this.pnlBookmarks.Controls.Add(this.lblPort);
            this.pnlBookmarks.Controls.Add(this.lblPassword);
            this.pnlBookmarks.Controls.Add(this.txtPassword);
            this.pnlBookmarks.Controls.Add(this.lblHost);
            this.pnlBookmarks.Controls.Add(this.lblUsername);
            this.pnlBookmarks.Controls.Add(this.lblName);
            this.pnlBookmarks.Controls.Add(this.txtPort);
            this.pnlBookmarks.Controls.Add(this.lblLocalPath);
            this.pnlBookmarks.Controls.Add(this.btnChoose);
            this.pnlBookmarks.Controls.Add(this.txtHost);
            this.pnlBookmarks.Controls.Add(this.btnOK);
            this.pnlBookmarks.Location = new System.Drawing.Point(8, 64);
            this.pnlBookmarks.Name = "pnlBookmarks";
            this.pnlBookmarks.Size = new System.Drawing.Size(288, 288);
            this.pnlBookmarks.TabIndex = 1;
            this.pnlBookmarks.Visible = false;
            // 
            // btnCancel2
            // 
            this.btnCancel2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel2.Location = new System.Drawing.Point(144, 256);
            this.btnCancel2.Name = "btnCancel2";
            this.btnCancel2.Size = new System.Drawing.Size(64, 23);
            this.btnCancel2.TabIndex = 37;
            this.btnCancel2.Text = "Cancel";
            // 
            // txtName
            // 
            this.txtName.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtName.Location = new System.Drawing.Point(0, 24);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(280, 20);
            this.txtName.TabIndex = 0;
            this.txtName.Text = "";
            // 
            // txtLocalPath
            // 
            this.txtLocalPath.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtLocalPath.Location = new System.Drawing.Point(0, 216);
            this.txtLocalPath.Name = "txtLocalPath";
            this.txtLocalPath.Size = new System.Drawing.Size(208, 20);
            this.txtLocalPath.TabIndex = 6;
            this.txtLocalPath.Text = "";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(0, 120);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(136, 20);
            this.txtUsername.TabIndex = 3;
            this.txtUsername.Text = "anonymous";
            // 
            // lblRemotePath
            // 
            this.lblRemotePath.Location = new System.Drawing.Point(0, 152);
            this.lblRemotePath.Name = "lblRemotePath";
            this.lblRemotePath.Size = new System.Drawing.Size(144, 16);
            this.lblRemotePath.TabIndex = 34;
            this.lblRemotePath.Text = "Remote path:";
            // 
            // txtRemotePath
            // 
            this.txtRemotePath.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtRemotePath.Location = new System.Drawing.Point(0, 168);
            this.txtRemotePath.Name = "txtRemotePath";
            this.txtRemotePath.Size = new System.Drawing.Size(280, 20);
            this.txtRemotePath.TabIndex = 5;
            this.txtRemotePath.Text = "";
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(216, 56);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(48, 16);
            this.lblPort.TabIndex = 21;
            this.lblPort.Text = "Port:";
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(144, 104);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(100, 16);
            this.lblPassword.TabIndex = 25;
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(144, 120);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(136, 20);
            this.txtPassword.TabIndex = 4;
            this.txtPassword.Text = "anonymous@anonymous.com";
            // 
            // lblHost
            // 
            this.lblHost.Location = new System.Drawing.Point(0, 56);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(144, 16);
            this.lblHost.TabIndex = 20;
            this.lblHost.Text = "Host or IP Address:";
            // 
            // lblUsername
            // 
            this.lblUsername.Location = new System.Drawing.Point(0, 104);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(100, 16);
            this.lblUsername.TabIndex = 24;
            this.lblUsername.Text = "Username:";
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(0, 8);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(144, 16);
            this.lblName.TabIndex = 32;
            this.lblName.Text = "Bookmark name:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(216, 72);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(64, 20);
            this.txtPort.TabIndex = 2;
            this.txtPort.Text = "";
            // 
            // lblLocalPath
            // 
            this.lblLocalPath.Location = new System.Drawing.Point(0, 200);
            this.lblLocalPath.Name = "lblLocalPath";
            this.lblLocalPath.Size = new System.Drawing.Size(144, 16);
            this.lblLocalPath.TabIndex = 36;
            this.lblLocalPath.Text = "Local path:";
            // 
            // btnChoose
            // 
            this.btnChoose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnChoose.Location = new System.Drawing.Point(216, 216);
            this.btnChoose.Name = "btnChoose";
            this.btnChoose.Size = new System.Drawing.Size(64, 23);
            this.btnChoose.TabIndex = 7;
            this.btnChoose.Text = "Choose...";
            this.btnChoose.Click += new System.EventHandler(this.btnChoose_Click);
            // 
            // txtHost
            // 
            this.txtHost.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtHost.Location = new System.Drawing.Point(0, 72);
            this.txtHost.Name = "txtHost";
            this.txtHost.Size = new System.Drawing.Size(208, 20);
            this.txtHost.TabIndex = 1;
            this.txtHost.Text = "";
            // 
            // btnOK
            // 
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOK.Location = new System.Drawing.Point(216, 256);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(64, 23);
            this.btnOK.TabIndex = 33;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Enabled = false;
            this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnEdit.Location = new System.Drawing.Point(80, 64);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(56, 24);
            this.btnEdit.TabIndex = 31;
            this.btnEdit.Text = "Edit";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnDelete.Location = new System.Drawing.Point(8, 64);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(56, 24);
            this.btnDelete.TabIndex = 30;
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnNew
            // 
            this.btnNew.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnNew.Location = new System.Drawing.Point(152, 64);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(56, 24);
            this.btnNew.TabIndex = 32;
            this.btnNew.Text = "New";
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // FTPBookmarkProps
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(298, 356);
            this.ControlBox = false;
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.lblBookmark);
            this.Controls.Add(this.cboBookmarks);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.pnlBookmarks);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FTPBookmarkProps";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Choose a bookmark...";
            this.Load += new System.EventHandler(this.FTPBookmarkProps_Load);
            this.pnlBookmarks.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion

		/// <summary>
		/// A missing file is not an XmlException, so it lands in the second catch; either failure
		/// shows a message and leaves the table empty. Child elements other than the six known
		/// names are ignored.
		/// </summary>
		private void GetBookmarks()
		{
			XmlDocument bookmarks = new XmlDocument();
			try
			{
				bookmarks.Load("Bookmarks.xml");
			}
			catch (System.Xml.XmlException)
			{
				MessageBox.Show(this, "Invalid bookmarks file!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			catch (System.Exception)
			{
				MessageBox.Show(this, "Could not read your bookmarks file!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			foreach (XmlNode bookmark in bookmarks.GetElementsByTagName("bookmark"))
			{
				FTPBookmark newbm = new FTPBookmark();
				// Used when the bookmark has no port element.
				newbm.port = 21;

				newbm.name = bookmark.Attributes["name"].Value;
				foreach (XmlNode child in bookmark)
				{
					switch (child.Name)
					{
						case "host":
							newbm.host = child.InnerText.Trim();
							break;
						case "port":
							newbm.port = int.Parse(child.InnerText.Trim());
							break;
						case "user":
							newbm.user = child.InnerText.Trim();
							break;
						case "pass":
							// The stored hex is turned back into plain text here, so the table
							// holds the same form that CreateBookmark stores.
							newbm.pass = DecryptPassword(child.InnerText.Trim());
							break;
						case "remotedir":
							newbm.remotedir = child.InnerText.Trim();
							break;
						case "localdir":
							newbm.localdir = child.InnerText.Trim();
							break;
					}
				}

				this.bookmarks.Add(newbm.name, newbm);
			}
		}

		/// <summary>
		/// Rewrites the whole file from the table, so entries come out in the Hashtable's key
		/// order, not the order they were added. Each password passes through EncryptPassword on
		/// the way out.
		/// </summary>
		private void WriteBookmarks()
		{
			FTPBookmark bookmark;
			XmlTextWriter output = new XmlTextWriter("Bookmarks.xml", Encoding.UTF8);

			output.WriteStartDocument(true);
			output.WriteStartElement("bookmarks");
			foreach (string name in bookmarks.Keys)
			{
				bookmark = (FTPBookmark)bookmarks[name];
				output.WriteStartElement("bookmark");
				output.WriteAttributeString("name", bookmark.name);
				output.WriteElementString("host", bookmark.host);
				output.WriteElementString("port", bookmark.port.ToString());
				output.WriteElementString("user", bookmark.user);
				output.WriteElementString("pass", EncryptPassword(bookmark.pass));
				output.WriteElementString("remotedir", bookmark.remotedir);
				output.WriteElementString("localdir", bookmark.localdir);
				output.WriteEndElement();
			}
			output.WriteEndElement();
			output.Close();
		}

		private void PopulateBookmarks()
		{
			// Clearing first keeps repeated calls after add, edit or delete from listing names
			// twice.
			cboBookmarks.Items.Clear();

			FTPBookmark bookmark;
			foreach (string name in bookmarks.Keys)
			{
				bookmark = (FTPBookmark)bookmarks[name];
				cboBookmarks.Items.Add(bookmark.name);
			}
		}

	    /// <summary>
	    /// In Add mode, picking a bookmark copies its settings but not its name into the fields.
	    /// Setting SelectedIndex to -1 from code also raises this event, which is why the -1 check
	    /// is needed before PopulateFields.
	    /// </summary>
	    private void cboBookmarks_SelectedIndexChanged(object sender, EventArgs e)
	    {
            btnEdit.Enabled = true;
            if (mode == Mode.Add && cboBookmarks.SelectedIndex != -1) PopulateFields();
	    }

	    private void FTPBookmarkProps_Load(object sender, EventArgs e)
		{
			// The form starts collapsed in Select mode whatever size the designer gave it.
			this.Height = collapsedHeight;
			pnlBookmarks.Visible = false;
			mode = Mode.Select;
		}

		private void btnConnect_Click(object sender, EventArgs e)
		{
			// With no selection the dialog still closes, but with Cancel, so the caller never
			// reads a stale selected.
			if (cboBookmarks.SelectedIndex != -1)
			{
				selected = (FTPBookmark)bookmarks[(string)cboBookmarks.SelectedItem];
				DialogResult = DialogResult.OK;
			}
			else
				DialogResult = DialogResult.Cancel;

			Close();
		}

		private void Collapse()
		{
			// The panel is hidden before shrinking so it does not show during the animation;
			// DoEvents lets each height step repaint.
			pnlBookmarks.Visible = false;
			lblBookmark.Text = "Choose a bookmark:";
			for (int i=expandedHeight; i>=collapsedHeight; i-=20)
			{
				this.Height = i;
				Application.DoEvents();
			}
			btnCancel.Visible = true;
			btnConnect.Visible = true;
			btnDelete.Visible = true;
			btnEdit.Visible = true;
			btnNew.Visible = true;
			cboBookmarks.Enabled = true;
		}

		private void Expand()
		{
			btnCancel.Visible = false;
			btnConnect.Visible = false;
			btnDelete.Visible = false;
			btnEdit.Visible = false;
			btnNew.Visible = false;
			// The panel is shown only after the form reaches full height.
			for (int i=collapsedHeight; i<=expandedHeight; i+=20)
			{
				this.Height = i;
				Application.DoEvents();
			}
			pnlBookmarks.Visible = true;
		}

		/// <summary>
		/// Checks run in order (name, user, host, duplicate name, port); the first failure shows a
		/// message, focuses that field and returns false with the table unchanged.
		/// </summary>
		private bool CreateBookmark(bool isnew)
		{
			FTPBookmark newbm = new FTPBookmark();

			if (txtName.Text.Trim() == "")
			{
				MessageBox.Show(this, "The bookmark must have a name!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtName.Focus();
				return false;
			}
			if (txtUsername.Text.Trim() == "")
			{
				MessageBox.Show(this, "Username cannot be blank!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtUsername.Focus();
				return false;
			}
			if (txtHost.Text.Trim() == "")
			{
				MessageBox.Show(this, "Host name cannot be blank!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtHost.Focus();
				return false;
			}
			// A new bookmark may not reuse any existing name; an edited one is checked only when
			// its name changed. Example: renaming Work to Home while Home exists is rejected, and
			// keeping Work passes.
			if ((isnew || txtName.Text.Trim() != oldname) && bookmarks.ContainsKey(txtName.Text.Trim()))
			{
				MessageBox.Show(this, "A bookmark with that name already exists!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtName.Focus();
				return false;
			}
			// A blank port means 21; text int.Parse rejects, such as "abc" or a number beyond int
			// range, fails validation.
			if (txtPort.Text.Trim() == "")
				newbm.port = 21;
			else
			{
				try
				{
					newbm.port = int.Parse(txtPort.Text.Trim());
				}
				catch(System.Exception)
				{
					MessageBox.Show(this, "Invalid port number!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					txtPort.Focus();
					return false;
				}
			}

			newbm.name = txtName.Text.Trim();
			newbm.user = txtUsername.Text.Trim();
			newbm.pass = txtPassword.Text.Trim();
			newbm.host = txtHost.Text.Trim();
			newbm.remotedir = txtRemotePath.Text.Trim();
			newbm.localdir = txtLocalPath.Text.Trim();

			if (isnew)
				bookmarks.Add(newbm.name, newbm);
			else
			{
				if (oldname == newbm.name)
					bookmarks[newbm.name] = newbm;
				else
				{
					// On rename the old key is removed before the new one is added, so the
					// bookmark does not appear under both names.
					bookmarks.Remove(oldname);
					bookmarks.Add(newbm.name, newbm);
				}
			}
			// The file is rewritten after every successful change.
			WriteBookmarks();
			return true;
		}

		private void btnChoose_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			if (fbd.ShowDialog(this) == DialogResult.OK)
				txtLocalPath.Text = fbd.SelectedPath;
		}

		private void SelectBookmark(string name)
		{
			// Setting SelectedIndex raises SelectedIndexChanged, which enables Edit.
			for (int i=0; i<cboBookmarks.Items.Count; i++)
				if ((string)cboBookmarks.Items[i] == name)
					cboBookmarks.SelectedIndex = i;
		}

		private void btnEdit_Click(object sender, EventArgs e)
		{
			// Mode is set before PopulateFields so that oldname and the name field are filled; it
			// falls back to Select when nothing is chosen.
			mode = Mode.Edit;
			if (cboBookmarks.SelectedIndex == -1)
			{
				SelectError("edit");
				mode = Mode.Select;
			} 
			else
			{
				Text = "Edit a bookmark...";
				cboBookmarks.Enabled = false;
				PopulateFields();
				Expand();
				btnOK.Text = "Update";
			}
		}

		private void SelectError(string action)
		{
			string error = "Please select a bookmark to " + action + ".";
			MessageBox.Show(this, error, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void btnNew_Click(object sender, EventArgs e)
		{
			// Mode becomes Add before the index is cleared, so the event this raises sees -1 and
			// copies nothing. The drop-down stays enabled so a bookmark can be picked as a
			// template.
			mode = Mode.Add;
			cboBookmarks.SelectedIndex = -1;
			lblBookmark.Text = "Copy from bookmark:";
			txtName.Text = "";
			txtUsername.Text = "anonymous";
			txtPassword.Text = "anonymous@anonymous.com";
			txtHost.Text = "";
			txtPort.Text = "21";
			txtRemotePath.Text = "";
            txtLocalPath.Text = "";
			Expand();
			btnOK.Text = "Add";
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			if (cboBookmarks.SelectedIndex == -1)
			{
				SelectError("delete");
			} 
			else
			{
				// The displayed item is the bookmark name, which is also its table key.
				bookmarks.Remove((string)cboBookmarks.SelectedItem);
				WriteBookmarks();
				PopulateBookmarks();
				cboBookmarks.SelectedIndex = -1;
				// Nothing is selected after the list refresh, so Edit is disabled again.
				btnEdit.Enabled = false;
			}
		}

		private void PopulateFields()
		{
			// Requires a selected item, since the selected name is used as the table key.
			FTPBookmark b = (FTPBookmark)bookmarks[(string)cboBookmarks.SelectedItem];
			if (mode == Mode.Edit)
			{
				oldname = b.name;
				txtName.Text = b.name;
			}
			txtUsername.Text = b.user;
			txtPassword.Text = b.pass;
			txtHost.Text = b.host;
			txtPort.Text = b.port.ToString();
			txtRemotePath.Text = b.remotedir;
			txtLocalPath.Text = b.localdir; 
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
		    bool success;
			// Only Add creates a new entry; any other mode updates the bookmark named by oldname.
			if (mode == Mode.Add)
				success = CreateBookmark(true);
			else
				success = CreateBookmark(false);
			if (success)
			{
				Collapse();
				PopulateBookmarks();
				// The list was rebuilt, so the saved bookmark is found again by name and
				// reselected.
				SelectBookmark(txtName.Text.Trim());
			}
		}

		private string EncryptPassword(string password)
		{
			byte[] key = BitConverter.GetBytes(desKey);
			byte[] iv = BitConverter.GetBytes(desIV);
			// Encoding.Default is the system ANSI code page. With the DES defaults (CBC, PKCS7
			// padding) output is a multiple of 8 bytes: a 5-character password gives 8 bytes, or
			// 16 hex characters, and an 8-character one gets a full padding block, giving 32.
			byte[] input = Encoding.Default.GetBytes(password);
			MemoryStream output = new MemoryStream();
			
			DES des = new DESCryptoServiceProvider();
			CryptoStream encrypt = new CryptoStream(output, des.CreateEncryptor(key, iv), CryptoStreamMode.Write);
			encrypt.Write(input, 0, input.Length);
			// Closing the CryptoStream flushes the final padded block; MemoryStream.ToArray still
			// works after it is closed.
			encrypt.Close();

			byte currentByte;
			StringBuilder myString = new StringBuilder();
			byte[] byteResult = output.ToArray();
			for (int j=0; j<byteResult.Length; j++)
			{
				currentByte = byteResult[j];
				myString.AppendFormat("{0:X2}", currentByte);
			}

			return myString.ToString();
		}

		private string DecryptPassword(string password)
		{
			// Only an empty pass element gives an empty result here; an empty password encrypts to
			// a full 16-character block.
			if (password == "")
				return "";

			byte[] key = BitConverter.GetBytes(desKey);
			byte[] iv = BitConverter.GetBytes(desIV);
			byte[] input = HexStringToByteArray(password);

			MemoryStream output = new MemoryStream();
			DES des = new DESCryptoServiceProvider();
			CryptoStream decrypt = new CryptoStream(output, des.CreateDecryptor(key, iv), CryptoStreamMode.Write);
			decrypt.Write(input, 0, input.Length);
			decrypt.Close();

			byte currentByte;
			StringBuilder myString = new StringBuilder();
			byte[] byteResult = output.ToArray();
			for (int j=0; j<byteResult.Length; j++)
			{
				currentByte = byteResult[j];
				// Each byte becomes the char with the same code, so ASCII passwords come back
				// exactly as typed.
				myString.Append((char)currentByte);
			}

			return myString.ToString();
		}

		private byte[] HexStringToByteArray(string hexString)
		{
			// Two hex digits make one byte, for example "0A1F" gives {0x0A, 0x1F}; the input must
			// have an even length.
			byte[] output = new byte[hexString.Length / 2];
			for (int i=0; i<hexString.Length; i += 2)
			{
				string temp = hexString.Substring(i, 2);
				output[i/2] = System.Convert.ToByte(temp, 16);
			}
			return output;
		}
	}
}
