/*
 * Runs the main window of a Windows Forms FTP client: a remote file list, a local file list, and a
 * tab strip with the transfer queue, the active transfers and the failures. Connect or
 * ShowBookmarks leads to ConnectToServer, which logs in through CreateFTPItem, posts
 * PopulateRemotes, builds a new FTPQueue and starts both timers. Listings are cached in localDirs
 * and remoteDirs, keyed by path, with each entry a SortedList of name to FTPItem. PopulateList
 * draws a list from that cache and stores the shown path in the list view's Tag, which the other
 * handlers read as the current folder. Double-click and drag-drop put FTPItems into lvQueue and
 * queue.queuedItems, and tmrQueueCheck calls CheckQueue once a second. The queue calls back
 * through AddProgressBar, UpdateProgress, RemoveProgressBar, RemoveQueuedItem, AddFailure and the
 * Update*List methods, which move themselves onto the UI thread with Invoke when needed.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace FTP.NET
{
	/// <summary>
	/// Main form. It owns the control connection, both listing caches, the queue and the progress
	/// slots, and it moves every callback from the worker threads onto its own thread.
	/// </summary>
	public class FTPNET : Form
	{
		/// <summary>
		/// Each progress slot sits at a top of 70 * index and is 68 pixels tall. That leaves a
		/// 2-pixel gap where pnlQueue_Paint draws its separator lines at 68 and 69.
		/// </summary>
		private const int PROGRESS_PANEL_HEIGHT = 70;
		private const int PROGRESS_PANEL_WIDTH = 190;
		private IContainer components;
		/// <summary>
		/// Control connection used for listing, Chdir, Mkdir, Rename and deletes. It is null while
		/// disconnected, and ctmFiles_Popup, lvRemote_DragDrop and FTPNET_Closed test for that.
		/// </summary>
		private FTPItem ftp;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		/// <summary>
		/// Cache of local listings: the path string maps to a SortedList of entry name to FTPItem.
		/// PopulateLocalDirs adds a path only when it is absent, so a refresh must remove the key
		/// first.
		/// </summary>
		private Hashtable localDirs;
		/// <summary>
		/// Same cache layout for remote listings. PopulateRemoteDirs fills it, and Disconnect
		/// clears it so that a new connection starts empty.
		/// </summary>
		private Hashtable remoteDirs;
		private Hashtable bookmarks;
		/// <summary>
		/// Remote folder to open on connect. It is "" from Connect, a bookmark's folder from
		/// ShowBookmarks, and after login it is replaced by the server's Pwd answer.
		/// </summary>
		private string remotePath = "";
		/// <summary>
		/// A new queue is made on every successful ConnectToServer. tmrQueueCheck and the upload
		/// handlers expect it to exist.
		/// </summary>
		private FTPQueue queue;
		/// <summary>
		/// Holds the answer to ftp.System(). PopulateRemoteDirs looks for "Windows" in it to pick
		/// the listing parser.
		/// </summary>
		private string sysType;
		private string host;
		private string user;
		private string password;
		/// <summary>
		/// Set to 21 in FTPNET_Load, then replaced by the connect dialog or a bookmark.
		/// </summary>
		internal int port;
		private TabPage tabPage1;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader6;
		private ColumnHeader columnHeader7;
		private TabPage tabPage2;
		private ListView lvRemote;
		private ListView lvLocal;
		private ListView lvQueue;
		private ToolBarButton toolBarButton1;
		private ToolBarButton toolBarButton2;
		private Label lblRemote;
		private Label lblLocal;
		private MenuItem menuItem1;
		private MenuItem menuItem4;
		private MenuItem menuItem6;
		private MenuItem miConnect;
		private MenuItem miDisconnect;
		private MenuItem miExit;
		private ContextMenu ctmFiles;
		private MenuItem miCreateDir;
		private MenuItem miDeleteFile;
		private MenuItem miRenameFile;
		private MenuItem miRefresh;
		private ColumnHeader columnHeader4;
		private ColumnHeader columnHeader8;
		private ImageList ilDirectoryListings;
		private ImageList ilToolbar;
		/// <summary>
		/// Runs every 1000 ms while connected and asks the queue to start pending transfers.
		/// </summary>
		private System.Windows.Forms.Timer tmrQueueCheck;
		private MainMenu mnuMain;
		private TabControl tabQueueTrans;
		private ToolBar tbCommands;
		private NumericUpDown nudThreads;
		private Label lblMaxThreads;
		private MenuItem menuItem2;
		private MenuItem miChangeRemoteDir;
		private MenuItem miChangeLocalDir;
		private OpenFileDialog openFileDialog1;
		private MenuItem miChangeDirectory;
		private DataSet dataSet1;
		private DataTable dataTable1;
		private DataColumn dataColumn1;
		private DataColumn dataColumn2;
		private DataColumn dataColumn3;
		private DataColumn dataColumn4;
		private DataColumn dataColumn5;
		private DataColumn dataColumn6;
		private ToolBarButton toolBarButton3;
		private MenuItem miBookmarks;
		private MenuItem miAbout;
		private TabPage tabPage3;
		private ListView lvFailures;
		private ColumnHeader columnHeader9;
		private ColumnHeader columnHeader10;
		private ToolBarButton toolBarButton4;
		/// <summary>
		/// Elapsed runs every 5000 ms. Because SynchronizingObject is the form, Elapsed runs on the
		/// UI thread and uses ftp there.
		/// </summary>
		private System.Timers.Timer tmrNoOp;
		/// <summary>
		/// Holds one child Panel per thread slot. A child whose Tag is "" is free; otherwise its
		/// Tag is the FullPath of the transfer it shows.
		/// </summary>
		private Panel pnlTransferringItems;
		private Button button1;

		/// <summary>
		/// Builds the controls, then loads the images from paths relative to the process's current
		/// directory. The insertion order sets the image indexes: PopulateList uses 0 for a folder,
		/// 2 for a file and 3 for "..". The toolbar buttons use 0 for connect, 1 for disconnect and
		/// 2 for bookmarks.
		/// </summary>
		public FTPNET()
		{
			this.InitializeComponent();

			// Images used for the directory listings
			ilDirectoryListings.ImageSize = new Size(16, 16);
			ilDirectoryListings.Images.Add(Image.FromFile("images/DirClosed.bmp"));
			ilDirectoryListings.Images.Add(Image.FromFile("images/DirOpen.bmp"));
			ilDirectoryListings.Images.Add(Image.FromFile("images/File.bmp"));
			ilDirectoryListings.Images.Add(Image.FromFile("images/DirBack.bmp"));
			
			ilToolbar.ImageSize = new Size(32, 32);
			ilToolbar.Images.Add(Image.FromFile("images/Connect.bmp"));
			ilToolbar.Images.Add(Image.FromFile("images/Disconnect.bmp"));
			ilToolbar.Images.Add(Image.FromFile("images/Help.bmp"));

			host = "";
			user = "";
			password = "";
			
			bookmarks = new Hashtable();
		}
		/// <summary>
		/// Disposes the designer container, which owns both image lists, tmrQueueCheck and the main
		/// menu, before the base form disposes its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Designer layout. The toolbar's buttons are added in the order toolBarButton1, 3, 4, 2,
		/// so index 2 is the separator and index 3 is Disconnect. tbCommands_ButtonClick and
		/// Buttons[3] depend on that order. tmrNoOp gets the form as its SynchronizingObject, and
		/// the Bookmarks table keeps ID and BookmarkName unique.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ilDirectoryListings = new System.Windows.Forms.ImageList(this.components);
			this.lvRemote = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.ctmFiles = new System.Windows.Forms.ContextMenu();
			this.miCreateDir = new System.Windows.Forms.MenuItem();
			this.miDeleteFile = new System.Windows.Forms.MenuItem();
			this.miRenameFile = new System.Windows.Forms.MenuItem();
			this.miRefresh = new System.Windows.Forms.MenuItem();
			this.miChangeDirectory = new System.Windows.Forms.MenuItem();
			this.tmrQueueCheck = new System.Windows.Forms.Timer(this.components);
			this.tabQueueTrans = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.lvQueue = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.nudThreads = new System.Windows.Forms.NumericUpDown();
			this.lblMaxThreads = new System.Windows.Forms.Label();
			this.pnlTransferringItems = new System.Windows.Forms.Panel();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.lvFailures = new System.Windows.Forms.ListView();
			this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
			this.lvLocal = new System.Windows.Forms.ListView();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.lblRemote = new System.Windows.Forms.Label();
			this.lblLocal = new System.Windows.Forms.Label();
			this.tbCommands = new System.Windows.Forms.ToolBar();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.ilToolbar = new System.Windows.Forms.ImageList(this.components);
			this.mnuMain = new System.Windows.Forms.MainMenu(this.components);
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miConnect = new System.Windows.Forms.MenuItem();
			this.miBookmarks = new System.Windows.Forms.MenuItem();
			this.miDisconnect = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miChangeRemoteDir = new System.Windows.Forms.MenuItem();
			this.miChangeLocalDir = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.miAbout = new System.Windows.Forms.MenuItem();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.dataSet1 = new System.Data.DataSet();
			this.dataTable1 = new System.Data.DataTable();
			this.dataColumn1 = new System.Data.DataColumn();
			this.dataColumn2 = new System.Data.DataColumn();
			this.dataColumn3 = new System.Data.DataColumn();
			this.dataColumn4 = new System.Data.DataColumn();
			this.dataColumn5 = new System.Data.DataColumn();
			this.dataColumn6 = new System.Data.DataColumn();
			this.tmrNoOp = new System.Timers.Timer();
			this.button1 = new System.Windows.Forms.Button();
			this.tabQueueTrans.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudThreads)).BeginInit();
			this.tabPage3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTable1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tmrNoOp)).BeginInit();
			this.SuspendLayout();
			// 
			// ilDirectoryListings
			// 
			this.ilDirectoryListings.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.ilDirectoryListings.ImageSize = new System.Drawing.Size(16, 16);
			this.ilDirectoryListings.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// lvRemote
			// 
			this.lvRemote.AllowDrop = true;
			this.lvRemote.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.lvRemote.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.columnHeader1,
																					   this.columnHeader2,
																					   this.columnHeader3});
			this.lvRemote.ContextMenu = this.ctmFiles;
			this.lvRemote.Location = new System.Drawing.Point(200, 72);
			this.lvRemote.Name = "lvRemote";
			this.lvRemote.Size = new System.Drawing.Size(304, 416);
			this.lvRemote.SmallImageList = this.ilDirectoryListings;
			this.lvRemote.TabIndex = 2;
			this.lvRemote.UseCompatibleStateImageBehavior = false;
			this.lvRemote.View = System.Windows.Forms.View.Details;
			this.lvRemote.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lvRemote_AfterLabelEdit);
			this.lvRemote.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvRemote_ItemDrag);
			this.lvRemote.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvRemote_DragDrop);
			this.lvRemote.DragEnter += new System.Windows.Forms.DragEventHandler(this.lvRemote_DragEnter);
			this.lvRemote.DoubleClick += new System.EventHandler(this.lvRemote_DoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 140;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Size";
			this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Time";
			this.columnHeader3.Width = 80;
			// 
			// ctmFiles
			// 
			this.ctmFiles.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miCreateDir,
																					 this.miDeleteFile,
																					 this.miRenameFile,
																					 this.miRefresh,
																					 this.miChangeDirectory});
			this.ctmFiles.Popup += new System.EventHandler(this.ctmFiles_Popup);
			// 
			// miCreateDir
			// 
			this.miCreateDir.Index = 0;
			this.miCreateDir.Text = "Create Directory";
			this.miCreateDir.Click += new System.EventHandler(this.miCreateDir_Click);
			// 
			// miDeleteFile
			// 
			this.miDeleteFile.Index = 1;
			this.miDeleteFile.Text = "Delete";
			this.miDeleteFile.Click += new System.EventHandler(this.miDeleteFile_Click);
			// 
			// miRenameFile
			// 
			this.miRenameFile.Index = 2;
			this.miRenameFile.Text = "Rename";
			this.miRenameFile.Click += new System.EventHandler(this.miRenameFile_Click);
			// 
			// miRefresh
			// 
			this.miRefresh.Index = 3;
			this.miRefresh.Text = "Refresh List";
			this.miRefresh.Click += new System.EventHandler(this.miRefresh_Click);
			// 
			// miChangeDirectory
			// 
			this.miChangeDirectory.Index = 4;
			this.miChangeDirectory.Text = "Change Directory";
			this.miChangeDirectory.Click += new System.EventHandler(this.miChangeDirectory_Click);
			// 
			// tmrQueueCheck
			// 
			this.tmrQueueCheck.Interval = 1000;
			this.tmrQueueCheck.Tick += new System.EventHandler(this.tmrQueueCheck_Tick);
			// 
			// tabQueueTrans
			// 
			this.tabQueueTrans.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.tabQueueTrans.Controls.Add(this.tabPage1);
			this.tabQueueTrans.Controls.Add(this.tabPage2);
			this.tabQueueTrans.Controls.Add(this.tabPage3);
			this.tabQueueTrans.Location = new System.Drawing.Point(0, 48);
			this.tabQueueTrans.Name = "tabQueueTrans";
			this.tabQueueTrans.SelectedIndex = 0;
			this.tabQueueTrans.Size = new System.Drawing.Size(200, 440);
			this.tabQueueTrans.TabIndex = 3;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.lvQueue);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(192, 414);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Queue";
			// 
			// lvQueue
			// 
			this.lvQueue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.lvQueue.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.columnHeader4,
																					  this.columnHeader8});
			this.lvQueue.LabelWrap = false;
			this.lvQueue.Location = new System.Drawing.Point(0, 0);
			this.lvQueue.Name = "lvQueue";
			this.lvQueue.Size = new System.Drawing.Size(192, 427);
			this.lvQueue.TabIndex = 1;
			this.lvQueue.UseCompatibleStateImageBehavior = false;
			this.lvQueue.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Name";
			this.columnHeader4.Width = 120;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "Path";
			this.columnHeader8.Width = 65;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.nudThreads);
			this.tabPage2.Controls.Add(this.lblMaxThreads);
			this.tabPage2.Controls.Add(this.pnlTransferringItems);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(192, 414);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Transfers";
			// 
			// nudThreads
			// 
			this.nudThreads.Location = new System.Drawing.Point(96, 2);
			this.nudThreads.Maximum = new System.Decimal(new int[] {
																	   10,
																	   0,
																	   0,
																	   0});
			this.nudThreads.Minimum = new System.Decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			this.nudThreads.Name = "nudThreads";
			this.nudThreads.Size = new System.Drawing.Size(48, 20);
			this.nudThreads.TabIndex = 7;
			this.nudThreads.Value = new System.Decimal(new int[] {
																	 3,
																	 0,
																	 0,
																	 0});
			this.nudThreads.ValueChanged += new System.EventHandler(this.nudThreads_ValueChanged);
			// 
			// lblMaxThreads
			// 
			this.lblMaxThreads.Location = new System.Drawing.Point(4, 6);
			this.lblMaxThreads.Name = "lblMaxThreads";
			this.lblMaxThreads.Size = new System.Drawing.Size(92, 16);
			this.lblMaxThreads.TabIndex = 8;
			this.lblMaxThreads.Text = "Max # of threads:";
			// 
			// pnlTransferringItems
			// 
			this.pnlTransferringItems.AutoScroll = true;
			this.pnlTransferringItems.Location = new System.Drawing.Point(0, 32);
			this.pnlTransferringItems.Name = "pnlTransferringItems";
			this.pnlTransferringItems.Size = new System.Drawing.Size(192, 384);
			this.pnlTransferringItems.TabIndex = 6;
			this.pnlTransferringItems.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlQueue_Paint);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.lvFailures);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(192, 414);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Failures";
			// 
			// lvFailures
			// 
			this.lvFailures.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.lvFailures.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.columnHeader9,
																						 this.columnHeader10});
			this.lvFailures.LabelWrap = false;
			this.lvFailures.Location = new System.Drawing.Point(0, 0);
			this.lvFailures.Name = "lvFailures";
			this.lvFailures.Size = new System.Drawing.Size(192, 427);
			this.lvFailures.TabIndex = 2;
			this.lvFailures.UseCompatibleStateImageBehavior = false;
			this.lvFailures.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader9
			// 
			this.columnHeader9.Text = "Name";
			this.columnHeader9.Width = 120;
			// 
			// columnHeader10
			// 
			this.columnHeader10.Text = "Path";
			this.columnHeader10.Width = 65;
			// 
			// lvLocal
			// 
			this.lvLocal.AllowDrop = true;
			this.lvLocal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lvLocal.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.columnHeader5,
																					  this.columnHeader6,
																					  this.columnHeader7});
			this.lvLocal.ContextMenu = this.ctmFiles;
			this.lvLocal.Location = new System.Drawing.Point(508, 72);
			this.lvLocal.Name = "lvLocal";
			this.lvLocal.Size = new System.Drawing.Size(304, 416);
			this.lvLocal.SmallImageList = this.ilDirectoryListings;
			this.lvLocal.TabIndex = 3;
			this.lvLocal.UseCompatibleStateImageBehavior = false;
			this.lvLocal.View = System.Windows.Forms.View.Details;
			this.lvLocal.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lvLocal_AfterLabelEdit);
			this.lvLocal.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvLocal_ItemDrag);
			this.lvLocal.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvLocal_DragDrop);
			this.lvLocal.DragEnter += new System.Windows.Forms.DragEventHandler(this.lvLocal_DragEnter);
			this.lvLocal.DoubleClick += new System.EventHandler(this.lvLocal_DoubleClick);
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Name";
			this.columnHeader5.Width = 140;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Size";
			this.columnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Time";
			this.columnHeader7.Width = 80;
			// 
			// lblRemote
			// 
			this.lblRemote.Location = new System.Drawing.Point(198, 56);
			this.lblRemote.Name = "lblRemote";
			this.lblRemote.Size = new System.Drawing.Size(100, 16);
			this.lblRemote.TabIndex = 4;
			this.lblRemote.Text = "Remote Items";
			// 
			// lblLocal
			// 
			this.lblLocal.Location = new System.Drawing.Point(506, 56);
			this.lblLocal.Name = "lblLocal";
			this.lblLocal.Size = new System.Drawing.Size(100, 16);
			this.lblLocal.TabIndex = 5;
			this.lblLocal.Text = "Local Items";
			// 
			// tbCommands
			// 
			this.tbCommands.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tbCommands.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						  this.toolBarButton1,
																						  this.toolBarButton3,
																						  this.toolBarButton4,
																						  this.toolBarButton2});
			this.tbCommands.ButtonSize = new System.Drawing.Size(32, 32);
			this.tbCommands.Divider = false;
			this.tbCommands.DropDownArrows = true;
			this.tbCommands.ImageList = this.ilToolbar;
			this.tbCommands.Location = new System.Drawing.Point(0, 0);
			this.tbCommands.Name = "tbCommands";
			this.tbCommands.ShowToolTips = true;
			this.tbCommands.Size = new System.Drawing.Size(816, 42);
			this.tbCommands.TabIndex = 6;
			this.tbCommands.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbCommands_ButtonClick);
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.ImageIndex = 0;
			this.toolBarButton1.Name = "toolBarButton1";
			this.toolBarButton1.ToolTipText = "Connect";
			// 
			// toolBarButton3
			// 
			this.toolBarButton3.ImageIndex = 2;
			this.toolBarButton3.Name = "toolBarButton3";
			this.toolBarButton3.ToolTipText = "Bookmarks";
			// 
			// toolBarButton4
			// 
			this.toolBarButton4.Name = "toolBarButton4";
			this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Enabled = false;
			this.toolBarButton2.ImageIndex = 1;
			this.toolBarButton2.Name = "toolBarButton2";
			this.toolBarButton2.ToolTipText = "Disconnect";
			// 
			// ilToolbar
			// 
			this.ilToolbar.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.ilToolbar.ImageSize = new System.Drawing.Size(32, 32);
			this.ilToolbar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.menuItem1,
																					this.menuItem2,
																					this.menuItem6});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miConnect,
																					  this.miBookmarks,
																					  this.miDisconnect,
																					  this.menuItem4,
																					  this.miExit});
			this.menuItem1.Text = "&File";
			// 
			// miConnect
			// 
			this.miConnect.Index = 0;
			this.miConnect.Text = "&Connect";
			this.miConnect.Click += new System.EventHandler(this.miConnect_Click);
			// 
			// miBookmarks
			// 
			this.miBookmarks.Index = 1;
			this.miBookmarks.Text = "&Bookmarks";
			this.miBookmarks.Click += new System.EventHandler(this.miBookmarks_Click);
			// 
			// miDisconnect
			// 
			this.miDisconnect.Enabled = false;
			this.miDisconnect.Index = 2;
			this.miDisconnect.Text = "&Disconnect";
			this.miDisconnect.Click += new System.EventHandler(this.miDisconnect_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 3;
			this.menuItem4.Text = "-";
			// 
			// miExit
			// 
			this.miExit.Index = 4;
			this.miExit.Text = "&Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miChangeRemoteDir,
																					  this.miChangeLocalDir});
			this.menuItem2.Text = "&Commands";
			// 
			// miChangeRemoteDir
			// 
			this.miChangeRemoteDir.Enabled = false;
			this.miChangeRemoteDir.Index = 0;
			this.miChangeRemoteDir.Text = "Change &remote directory";
			this.miChangeRemoteDir.Click += new System.EventHandler(this.miChangeRemoteDir_Click);
			// 
			// miChangeLocalDir
			// 
			this.miChangeLocalDir.Index = 1;
			this.miChangeLocalDir.Text = "Change &local directory";
			this.miChangeLocalDir.Click += new System.EventHandler(this.miChangeLocalDir_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 2;
			this.menuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miAbout});
			this.menuItem6.Text = "&Help";
			// 
			// miAbout
			// 
			this.miAbout.Index = 0;
			this.miAbout.Text = "&About";
			this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
			// 
			// dataSet1
			// 
			this.dataSet1.DataSetName = "NewDataSet";
			this.dataSet1.Locale = new System.Globalization.CultureInfo("en-US");
			this.dataSet1.Tables.AddRange(new System.Data.DataTable[] {
																		  this.dataTable1});
			// 
			// dataTable1
			// 
			this.dataTable1.Columns.AddRange(new System.Data.DataColumn[] {
																			  this.dataColumn1,
																			  this.dataColumn2,
																			  this.dataColumn3,
																			  this.dataColumn4,
																			  this.dataColumn5,
																			  this.dataColumn6});
			this.dataTable1.Constraints.AddRange(new System.Data.Constraint[] {
																				  new System.Data.UniqueConstraint("Constraint1", new string[] {
																																				   "ID"}, false),
																				  new System.Data.UniqueConstraint("Constraint2", new string[] {
																																				   "BookmarkName"}, false)});
			this.dataTable1.TableName = "Bookmarks";
			// 
			// dataColumn1
			// 
			this.dataColumn1.AutoIncrement = true;
			this.dataColumn1.ColumnName = "ID";
			this.dataColumn1.DataType = typeof(int);
			// 
			// dataColumn2
			// 
			this.dataColumn2.AllowDBNull = false;
			this.dataColumn2.ColumnName = "BookmarkName";
			// 
			// dataColumn3
			// 
			this.dataColumn3.AllowDBNull = false;
			this.dataColumn3.ColumnName = "Host";
			// 
			// dataColumn4
			// 
			this.dataColumn4.AllowDBNull = false;
			this.dataColumn4.Caption = "Username";
			this.dataColumn4.ColumnName = "Username";
			// 
			// dataColumn5
			// 
			this.dataColumn5.ColumnName = "Password";
			// 
			// dataColumn6
			// 
			this.dataColumn6.ColumnName = "RemoteDir";
			// 
			// tmrNoOp
			// 
			this.tmrNoOp.Interval = 5000;
			this.tmrNoOp.SynchronizingObject = this;
			this.tmrNoOp.Elapsed += new System.Timers.ElapsedEventHandler(this.tmrNoOp_Elapsed);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(682, 13);
			this.button1.Name = "button1";
			this.button1.Enabled = false;
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 7;
			this.button1.Text = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// FTPNET
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(816, 489);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.tbCommands);
			this.Controls.Add(this.lblLocal);
			this.Controls.Add(this.lblRemote);
			this.Controls.Add(this.tabQueueTrans);
			this.Controls.Add(this.lvRemote);
			this.Controls.Add(this.lvLocal);
			this.Menu = this.mnuMain;
			this.Name = "FTPNET";
			this.Text = "FTP.NET";
			this.Closed += new System.EventHandler(this.FTPNET_Closed);
			this.Load += new System.EventHandler(this.FTPNET_Load);
			this.Resize += new System.EventHandler(this.FTPNET_Resize);
			this.tabQueueTrans.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudThreads)).EndInit();
			this.tabPage3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTable1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tmrNoOp)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		/// <summary>
		/// Windows Forms dialogs and OLE drag-and-drop need a single-threaded apartment on the
		/// thread that runs the message loop.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.Run(new FTPNET());
		}
		/// <summary>
		/// Shows the connection dialog filled with the last values, and shows it again until
		/// ConnectToServer succeeds or the dialog is cancelled.
		/// </summary>
		private void Connect()
		{
			FTPConnProps NewConnDlg = new FTPConnProps();

			NewConnDlg.txtUsername.Text = this.user;
			NewConnDlg.txtPassword.Text = this.password;
			NewConnDlg.txtHost.Text = this.host;
			NewConnDlg.txtPort.Text = this.port.ToString();

			bool retry = true;
			while (retry) 
			{
				if (NewConnDlg.ShowDialog() == DialogResult.OK) 
				{
					this.user = NewConnDlg.txtUsername.Text;
					this.password = NewConnDlg.txtPassword.Text;
					this.host = NewConnDlg.txtHost.Text;
					this.port = int.Parse(NewConnDlg.txtPort.Text);
					// With remotePath empty, ConnectToServer skips its Chdir, and the list opens
					// wherever the server puts the login.
					this.remotePath = "";
				
					// A failed login leaves retry true, so the loop reopens the same dialog, which
					// still holds the values that were typed.
					if (ConnectToServer()) 
						retry = false;
					else 
						retry = true;
				} 
				else 
					retry = false;
			}
		}
		/// <summary>
		/// Tears down any old connection, logs in, then enables the connected-only commands, sets
		/// the starting remote folder, posts the listing, makes the queue and progress slots, and
		/// starts both timers. The order is needed because the timer handlers use queue and ftp.
		/// </summary>
		private bool ConnectToServer()
		{
			this.Cursor = Cursors.WaitCursor;
			// Lets the wait cursor show before the blocking login.
			Application.DoEvents();

			sysType = "";

			// A connection still open is closed, with its queue, before the new one is made.
			if (this.ftp != null)
				this.Disconnect();
		
			if (!this.CreateFTPItem())
				return false;
			else
			{
				// Buttons[3] is the Disconnect toolbar button; see the button order in
				// InitializeComponent.
				this.tbCommands.Buttons[3].Enabled = this.miDisconnect.Enabled = this.miChangeRemoteDir.Enabled = this.button1.Enabled = true;
				this.sysType = this.ftp.System();

				// A folder from a bookmark is tried first. If it fails, only a message is shown
				// and the login folder stays.
				if (this.remotePath != "") 
				{
					try 
					{
						this.ftp.Chdir(this.remotePath);
					}
					catch (Exception e) 
					{
						MessageBox.Show("Could not change to specified remote path", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);							
						Console.WriteLine("Error changing to remote path: " + e.Message); 
					}
				}

				// Asks the server for its actual folder, so the cache key and lvRemote.Tag follow
				// the server's spelling of the path.
				this.remotePath = ftp.Pwd();

				PopulateRemotesDelegate RPD = new PopulateRemotesDelegate(this.PopulateRemotes);
				// Posted rather than called, so the listing runs from the message loop after this
				// method has returned and the cursor has been reset.
				this.BeginInvoke(RPD);

				// The queue gets the same host and credentials, for the transfers it runs itself.
				queue = new FTPQueue(host,user,password,this);
				queue.maxThreads = (int)this.nudThreads.Value;

				this.SetupPanels((int)nudThreads.Value);
				
				this.tmrQueueCheck.Start();
				this.tmrNoOp.Start();

				this.Cursor = Cursors.Default;
				return true;
			}
		}
		/// <summary>
		/// Opens and logs in the control connection. On any exception it maps messages that contain
		/// "resolve" or "refused" to shorter text, shows it, restores the cursor, leaves ftp null
		/// and returns false.
		/// </summary>
		private bool CreateFTPItem()
		{
			try 
			{
				this.ftp = new FTPItem(host,port);
				this.ftp.Login(user,password);
			}
			catch (Exception e) 
			{
				string ErrorMsg = "";
				if (e.Message.IndexOf("resolve") > -1)
					ErrorMsg = "Could not resolve hostname";
				else if (e.Message.IndexOf("refused") > -1) 
					ErrorMsg = "Connection refused by remote host";				
				else 
					ErrorMsg = e.Message;

				MessageBox.Show(ErrorMsg, "Connection error!", MessageBoxButtons.OK, MessageBoxIcon.Error);							
				this.Cursor = Cursors.Default;
				this.ftp = null;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Needs ftp and queue to be set. The commands that call it are enabled only after
		/// ConnectToServer succeeds, and FTPNET_Closed checks ftp first.
		/// </summary>
		private void Disconnect()
		{
			// The timers stop first, so no CheckQueue or NoOp tick lands while the connection and
			// queue are being shut down.
			tmrQueueCheck.Stop();
			tmrNoOp.Enabled = false;
			tmrQueueCheck.Enabled = false;

			this.ftp.Quit();
			this.ftp = null;
			// Ends the queue's worker transfers. The lists and slots cleared below would otherwise
			// keep showing them.
			this.queue.KillAll();
			this.tbCommands.Buttons[3].Enabled = false;
			this.button1.Enabled = false;
			this.remoteDirs.Clear();
			this.lvRemote.Items.Clear();
			this.miChangeRemoteDir.Enabled = false;
			this.miDisconnect.Enabled = false;
			this.lvFailures.Items.Clear();
			this.lvQueue.Items.Clear();
			// Frees every progress slot, so the next connection's AddProgressBar calls find empty
			// panels.
			ClearAllProgessBars();
		}
		private delegate void PopulateRemotesDelegate();
		/// <summary>
		/// Lists remotePath into the cache and draws lvRemote. If the listing fails, the previous
		/// rows stay on screen.
		/// </summary>
		private void PopulateRemotes()
		{	
			if (this.PopulateRemoteDirs(this.remotePath))
				this.PopulateList(this.remotePath,this.lvRemote);

			this.lvRemote.Enabled = true;
		}
		/// <summary>
		/// Reads a remote listing with ftp.Dir and parses each line into an FTPItem keyed by name,
		/// in a SortedList that uses the default comparer. It returns false, after showing a
		/// message, only when the listing call throws. The cache entry is added only if that path
		/// is not cached yet.
		/// </summary>
		private bool PopulateRemoteDirs(string path)
		{ 
			bool link;
			string[] list;
			SortedList Dirs = new SortedList();

			try 
			{
				list = this.ftp.Dir(path,true);
			}
			catch (Exception e) 
			{
				string display_path="",error;
				// Only the last segment is shown in the message, so "/pub/docs" is shown as
				// "docs", while "/" is shown whole.
				if (path != "/" && path.LastIndexOf("/") > -1) 
					display_path = path.Substring(path.LastIndexOf("/")+1);
				else 
					display_path=path;

				if (e.Message.IndexOf("denied")>-1)
					error = "Error while trying to read directory '" + display_path + "'.\nAccess Denied.";
				else 
					error = "Error while trying to read directory '" + display_path + "'.";
				
				MessageBox.Show(this,error,"Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
				return false;
			}

			// The ".." entry points at the parent: "/pub/docs" has its last slash at 4, which is
			// over 1, so the parent is "/pub". For "/pub" the last slash is at 0, so the parent is
			// "/".
			if (path != "/") 
			{
				FTPItem dir = new FTPItem(host,port);
				dir.name = "..";
				if (path.LastIndexOf("/") > 1)
					dir.remotePath = path.Substring(0,path.LastIndexOf("/"));
				else
					dir.remotePath = "/";
				dir.dir = true;
				Dirs.Add("..",dir);
			}
			
			foreach (string itemtext in list) 
			{
				FTPItem item = new FTPItem(host,port);
				// DOS-style lines come only from servers whose system type holds "Windows", and
				// only for lines that do not begin with a Unix type letter "d" or "-". Their
				// fields are the date, the time, "<DIR>" or a size, and the name, separated by
				// runs of spaces.
				if (sysType.IndexOf("Windows") >= 0 &&
					!(itemtext.Substring(0,1)=="d" || itemtext.Substring(0,1)=="-")) 
				{
					// Microsoft FTP Service - Win NT FTP Server
					int pos=0;
					// Each field is cut up to the next space, then the while loop steps over the
					// run of spaces that follows it.
					item.itemDate = itemtext.Substring(pos,itemtext.IndexOf(" ",pos)-pos).Trim();
					pos = itemtext.IndexOf(" ",pos);
					while (itemtext.Substring(pos,1)==" ") 
						pos++;
					item.time = itemtext.Substring(pos,itemtext.IndexOf(" ",pos)-pos).Trim();
					pos = itemtext.IndexOf(" ",pos);
					while (itemtext.Substring(pos,1)==" ") 
						pos++;
					string size = itemtext.Substring(pos,itemtext.IndexOf(" ",pos)-pos).Trim();
					if (size == "<DIR>") 
						item.dir=true; 
					else 
					{
						item.dir=false;
						item.size = int.Parse(size);
					}
					pos = itemtext.IndexOf(" ",pos);
					while (itemtext.Substring(pos,1)==" ") 
						pos++;
					// The name is the rest of the line, so names that contain spaces stay whole.
					item.name = itemtext.Substring(pos).Trim();
					item.remotePath = path + "/" + item.name;
				}
				else 
				{
					// Unix
					link=false;
					// Unix "ls -l" lines. Lines that begin with "total" or "ftpd", and character
					// or block device entries ("c" or "b"), are not parsed.
					if (itemtext.IndexOf("total") != 0 && itemtext.IndexOf("ftpd") != 0 && itemtext.Substring(0,1)!="c" && itemtext.Substring(0,1)!="b")
					{
						if (itemtext.Substring(0,1)=="d")
							item.dir=true;
						if (itemtext.Substring(0,1)=="l")
							link=true;
                        
						// Search starts after the type letter. The first IndexOf finds the end of
						// the permission string.
						int pos=1;
						pos=itemtext.IndexOf(" ",pos); // skip permissions
						while (itemtext.Substring(pos,1)==" ") pos++;
						// Three more fields are stepped over: the link count, the owner and the
						// group. That leaves pos on the size.
						for (int i=0;i<3;i++) 
						{
							pos=itemtext.IndexOf(" ",pos); // skip number, owner, group
							while (itemtext.Substring(pos,1)==" ") pos++;
						}
						string size=itemtext.Substring(pos,itemtext.IndexOf(" ",pos)-pos).Trim();
						item.size = int.Parse(size);
						pos = itemtext.IndexOf(" ",pos);
						while (itemtext.Substring(pos,1)==" ")pos++; // skip <size>
						// The date field is the fixed 12 characters of month, day and time or
						// year. Adding 13 steps over it and one separator.
						item.itemDate = itemtext.Substring(pos,12).Trim();
						pos+=13; // should be okay; date field is 12 chars in length
						while (itemtext.Substring(pos,1)==" ")pos++;
						// For "name -> target", the text before the arrow is the name, and the
						// target becomes remotePath.
						if (link) 
						{
							item.name=itemtext.Substring(pos,itemtext.IndexOf("->")-pos).Trim();
							item.remotePath=itemtext.Substring(itemtext.IndexOf("->",pos)+2).Trim();
							item.dir=true;

							// Whether the link leads to a folder is tested by changing into the
							// target and back. The current folder is saved first, so the control
							// connection ends where it started. Any failure marks the link as a
							// file.
							try 
							{
								string current_remotePath = this.ftp.Pwd();
								this.ftp.Chdir(item.remotePath);
								this.ftp.Chdir(current_remotePath);
							}
							catch (Exception) 
							{
								item.dir=false;
							}
						}
						else 
						{
							item.name=itemtext.Substring(pos).Trim();
							// At the root the slash is not doubled, so "/" plus "pub" gives
							// "/pub". An empty path gives the bare name.
							if (path != "")
								item.remotePath = (path.Equals("/")?path:path+"/") + item.name;
							else
								item.remotePath = item.name;
						}
					}
				}
				// Only entries whose name is not empty go into the SortedList.
				if (item.name != "") 
					Dirs.Add(item.name, item);
			}
			if (!this.remoteDirs.ContainsKey(path))
				this.remoteDirs.Add(path,Dirs);

			return true;
		}
		/// <summary>
		/// Lists a local folder into localDirs and adds a ".." entry unless the folder is a drive
		/// root. GetFileSystemInfos throws for folders that cannot be read; lvLocal_DoubleClick
		/// catches UnauthorizedAccessException from here. Dates come from CreationTime. The cache
		/// entry is added only when the path is new.
		/// </summary>
		private void PopulateLocalDirs(string path)
		{
			SortedList Dirs = new SortedList();
			DirectoryInfo di = new DirectoryInfo(path);
			FileSystemInfo[] fsi = di.GetFileSystemInfos();
			int numDirs = 0;

			// Every folder except the drive's root gets a ".." entry that leads to its parent
			// folder, so "c:\dir" leads to "c:\".
			if (path != Path.GetPathRoot(path)) 
			{
				FTPItem item = new FTPItem(host,port);
				item.name = "..";
				// GetDirectoryName removes the last segment, so "c:\dir\sub" leads to "c:\dir".
				item.localPath = Path.GetDirectoryName(path);
				item.dir = true;
				Dirs.Add("..",item);		
			}

			foreach (FileSystemInfo entry in fsi)
			{
				FTPItem item = new FTPItem(host,port);
				// The attribute test separates folders from files, and only files get a size.
				if ((File.GetAttributes(entry.FullName) & FileAttributes.Directory) == FileAttributes.Directory) 
				{
					item.dir=true;
					numDirs++;
				}
				else 
				{
					item.dir=false;

					FileInfo f = new FileInfo(entry.FullName);
					item.size = f.Length;
				}

				item.name = entry.Name;
				item.localPath = entry.FullName;
				item.itemDate = entry.CreationTime.ToShortDateString() +" "+ entry.CreationTime.ToShortTimeString();
				item.time = "";

				if (item.name != "")
					Dirs.Add(item.name,item);
			}
			if (!this.localDirs.ContainsKey(path))
				this.localDirs.Add(path,Dirs);
		}
		/// <summary>
		/// Draws a list from the cache, so Populate*Dirs must already have stored that path. Tag is
		/// set to the path here, and every other handler reads it as the current folder.
		/// </summary>
		private void PopulateList(string path, ListView lv)
		{
			lv.Items.Clear();
			lv.BeginUpdate();
			ListViewItem item;
			SortedList Dirs;

			if (lv == this.lvRemote) 
				Dirs = (SortedList) this.remoteDirs[path];
			else 
				Dirs = (SortedList) this.localDirs[path];

			lv.Tag = path;
			item = null;

			// populate dirs
			for (int i=0;i<Dirs.Count;i++) 
			{
				FTPItem ftpItem = (FTPItem) Dirs.GetByIndex(i);
				if (ftpItem.dir)
				{
					if (ftpItem.name == "..")
						item = new ListViewItem(ftpItem.name, 3);
					else
						item = new ListViewItem(ftpItem.name, 0);

					item.SubItems.Add("");
					item.SubItems.Add(ftpItem.itemDate + " " + ftpItem.time);
					lv.Items.Add(item);
				}
			}
			// populate files
			for (int i=0;i<Dirs.Count;i++) 
			{
				FTPItem ftpItem = (FTPItem) Dirs.GetByIndex(i);
				if (!ftpItem.dir) 
				{
					item = new ListViewItem(ftpItem.name, 2);	
					item.SubItems.Add(ftpItem.size.ToString());
					item.SubItems.Add(ftpItem.itemDate + " " + ftpItem.time);
					lv.Items.Add(item);
				}
			}

			lv.EndUpdate();
		}
		/// <summary>
		/// The clicked row's text is the key into the cached listing for the current folder. A
		/// folder is entered on the server; a file is queued for download.
		/// </summary>
		private void lvRemote_DoubleClick(object sender, EventArgs e)
		{
			ListViewItem item = this.lvRemote.FocusedItem;

			SortedList Dirs = (SortedList) this.remoteDirs[this.lvRemote.Tag.ToString()];
			FTPItem ftpItem = ((FTPItem)Dirs[item.SubItems[0].Text]);
			
			if (ftpItem.dir)
			{
				this.ftp.Chdir(ftpItem.remotePath);
				// The server's Pwd answer, rather than the item's stored path, becomes remotePath.
				// That resolves ".." and link targets into the server's own path.
				remotePath = this.ftp.Pwd();
				PopulateRemotesDelegate RPD = new PopulateRemotesDelegate(this.PopulateRemotes);
				this.BeginInvoke(RPD);
			}
			else 
				AddItemToQueue(ftpItem,FTPDirection.Down);
		}
		/// <summary>
		/// Stops the timers and closes the connection when the window closes, but only if one is
		/// open.
		/// </summary>
		private void FTPNET_Closed(object sender, EventArgs e)
		{
			this.tmrQueueCheck.Stop();
			this.tmrNoOp.Stop();
			if (this.ftp != null) 
				Disconnect();		
		}

		/// <summary>
		/// Runs only while connected, because ConnectToServer starts this timer after it creates
		/// the queue and Disconnect stops it.
		/// </summary>
		private void tmrQueueCheck_Tick(object sender, System.EventArgs e)
		{
			this.queue.CheckQueue();
			Console.WriteLine("Checking the queue");
		}

		private delegate void AddFailureDelegate(string FileName, string FullPath);
		/// <summary>
		/// Called by queue worker threads. Invoke blocks the caller until the UI thread has added
		/// the failure row.
		/// </summary>
		public void AddFailure(string Name, string FullPath) 
		{
			if (!this.InvokeRequired) 
			{
				ListViewItem lvi = new ListViewItem();
				lvi.Text = Name;
				lvi.SubItems.Add(FullPath);
				lvFailures.Items.Add(lvi);
			}
			else 
			{
				AddFailureDelegate AFD = new AddFailureDelegate(this.AddFailure);
				this.Invoke(AFD,new object[] {Name,FullPath});
			}
		}

		#region Progress Bar
		private delegate void AddProgressBarDelegate(string FileName,string FullPath,int Index);
		private delegate void RemoveProgressBarDelegate(string FullPath);
		/// <summary>
		/// Takes the first progress slot whose Tag is "". It shows the file name and the bar, and
		/// tags the slot with FullPath so that UpdateProgress and RemoveProgressBar can find it. If
		/// no slot is free, nothing is shown and later updates for that path find no panel.
		/// </summary>
		public void AddProgressBar(string FileName,string FullPath, int Index) 
		{
			if (!this.InvokeRequired) 
			{
				// Find empty panel
				for (int i=0;i<this.pnlTransferringItems.Controls.Count;i++) 
				{
					if (pnlTransferringItems.Controls[i].Tag.ToString() == "") 
					{
						// Found empty panel
						Panel emptyPanel = (Panel) pnlTransferringItems.Controls[i];
						((Label)emptyPanel.Controls[0]).Text = FileName;
						((ProgressBar)emptyPanel.Controls[1]).Visible = true;
						emptyPanel.Tag = FullPath;
						break;
					}
				}
				Application.DoEvents();
			} 
			else 
			{
				AddProgressBarDelegate APBD = new AddProgressBarDelegate(this.AddProgressBar);
				this.Invoke (APBD,new object[] {FileName,FullPath,Index});
			}
		}
		/// <summary>
		/// Clears the slot tagged with FullPath. The child order is the one SetupPanels builds: 0
		/// name label, 1 bar, 2 bytes label, 3 rate label.
		/// </summary>
		public void RemoveProgressBar(string FullPath) 
		{
			if (!this.InvokeRequired) 
			{
				Panel p = FindPanelByTag(FullPath);
				if (p != null) 
				{
					((Label)p.Controls[0]).Text = "";
					((ProgressBar)p.Controls[1]).Value = 0;
					((ProgressBar)p.Controls[1]).Visible = false;
					((Label)p.Controls[2]).Text = "";					
					((Label)p.Controls[3]).Text = "";

					// Resetting Tag to "" is what makes the slot free for AddProgressBar.
					p.Tag = "";
				}
			}

			else 
			{
				RemoveProgressBarDelegate RPBD = new RemoveProgressBarDelegate(this.RemoveProgressBar);
				this.Invoke (RPBD,new object[] {FullPath});
			}

		}

		private delegate void RemoveQueuedItemDelegate(string FullPath);
		/// <summary>
		/// Removes the first queue row whose Tag equals FullPath: the remote path for downloads and
		/// the local path for uploads, as AddItemToQueue and AddDirectoryToQueue set them.
		/// </summary>
		public void RemoveQueuedItem(string FullPath) 
		{
			if (!this.InvokeRequired) 
			{
				foreach (ListViewItem lvi in lvQueue.Items) 
				{
					if (lvi != null) 
					{
						if (lvi.Tag.ToString() == FullPath) 
						{
							this.lvQueue.Items.Remove(lvi);
							break;
						}						
					}
				}
				Application.DoEvents();
			}
			else 
			{
				RemoveQueuedItemDelegate RQID = new RemoveQueuedItemDelegate(this.RemoveQueuedItem);
				this.Invoke (RQID,new object[] {FullPath});
			}
		}

		/// <summary>
		/// Returns the first slot whose Tag text equals tagText, or null. Passing "" matches a free
		/// slot.
		/// </summary>
		public Panel FindPanelByTag(string tagText) 
		{
			foreach (Control c in this.pnlTransferringItems.Controls) 
			{
				if (c.Tag != null) 
				{
					if (c.Tag.ToString() == tagText)
						return (Panel) c;
				}
			}
			return null;
		}

		/// <summary>
		/// Resets every slot to the free state. Disconnect uses it after ending the queue.
		/// </summary>
		public void ClearAllProgessBars() 
		{
			foreach (Control c in this.pnlTransferringItems.Controls) 
			{
				if (c.Tag != null) 
				{
					((Label)c.Controls[0]).Text = "";
					((ProgressBar)c.Controls[1]).Value = 0;
					((ProgressBar)c.Controls[1]).Visible = false;
					((Label)c.Controls[2]).Text = "";					
					((Label)c.Controls[3]).Text = "";
					c.Tag = "";
				}
			}
		}

		

		private delegate void UpdateProgressDelegate(string FullPath, long BytesTransferred, long FileSize, TimeSpan ElapsedTime);
		/// <summary>
		/// Updates the slot for FullPath. Percent is bytes over size times 100, so 512000 of
		/// 2048000 gives 25. Speed divides by whole seconds and 1024. After 10.7 s and 3072000
		/// bytes that is 3072000 / 10 / 1024 = 300. With a 6144000-byte file, (6144000 - 3072000) /
		/// 1024 / 300 = 10 seconds remain, shown as 00:00:10.
		/// </summary>
		public void UpdateProgress(string FullPath, long BytesTransferred, long FileSize, TimeSpan ElapsedTime) 
		{
			if (!this.InvokeRequired) 
			{
				Panel p = FindPanelByTag(FullPath);
				if (p != null) 
				{
					ProgressBar pb = ((ProgressBar)p.Controls[1]);
					if(!pb.InvokeRequired)
					{
						System.Diagnostics.Debug.Assert(!pb.InvokeRequired);
						

						pb.Value = (int)(((float) BytesTransferred / (float) FileSize) * 100);

						Label l = (Label)p.Controls[2];
						l.Text = BytesTransferred.ToString() + " bytes received";						
						
						l = (Label)p.Controls[3];

						// Under one second, or under 1 kb/s, the rate label keeps its previous
						// text, which avoids dividing by zero.
						if (ElapsedTime.TotalSeconds >= 1)
						{
							long kbPerSec = BytesTransferred / (long) ElapsedTime.TotalSeconds / 1024;
							if (kbPerSec > 0)
							{
								long secondsRemaining = (FileSize - BytesTransferred) / 1024 / kbPerSec;
								
								TimeSpan remaining = TimeSpan.FromSeconds(secondsRemaining);
								l.Text = kbPerSec.ToString() + " kb/s, " + remaining.Hours.ToString("D2") + ":" + remaining.Minutes.ToString("D2") + ":" + remaining.Seconds.ToString("D2") + " remaining.";
							}

						}

					}
					else
					{
						// This branch only runs if the bar itself needs marshalling. It posts the
						// same call instead of blocking.
						UpdateProgressDelegate UPD = new UpdateProgressDelegate(this.UpdateProgress);
						this.BeginInvoke(UPD, new object[] {FullPath, BytesTransferred, FileSize, ElapsedTime});
					}
				}
			}
			else 
			{
				UpdateProgressDelegate UPD = new UpdateProgressDelegate(this.UpdateProgress);
				this.Invoke(UPD, new object[] {FullPath, BytesTransferred, FileSize, ElapsedTime});
			}
		}
		#endregion

		/// <summary>
		/// Creates both caches before the first listing needs them, then opens the local list at
		/// the current drive's root and reads the saved thread count, which defaults to 3.
		/// </summary>
		private void FTPNET_Load(object sender, EventArgs e)
		{
			this.localDirs = new Hashtable();
			this.remoteDirs = new Hashtable();

			// The local list starts at the current drive's root, the folder that gets no ".." entry.
			this.PopulateLocalDirs(Path.GetPathRoot(Directory.GetCurrentDirectory()));
			this.PopulateList(Path.GetPathRoot(Directory.GetCurrentDirectory()), this.lvLocal);

			port = 21;

			// Setting Value raises nudThreads_ValueChanged when it differs from 3. That builds the
			// progress slots and writes the value back, while queue is still null.
			nudThreads.Value = (int) Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software/FTP.NET").GetValue("MaxThreads",3);
		}

		/// <summary>
		/// Enters a folder or queues a file for upload. Because PopulateLocalDirs keeps existing
		/// entries, returning to a folder already visited shows its cached listing until a refresh.
		/// </summary>
		private void lvLocal_DoubleClick(object sender, System.EventArgs e)
		{
			ListViewItem item = this.lvLocal.FocusedItem;

			SortedList Dirs = (SortedList) this.localDirs[this.lvLocal.Tag.ToString()];
			FTPItem ftpItem = ((FTPItem)Dirs[item.SubItems[0].Text]);
			
			if (ftpItem.dir)
			{
				try
				{
					this.PopulateLocalDirs(ftpItem.localPath);
				}
				catch (UnauthorizedAccessException)
				{
					MessageBox.Show(this,"Error while trying to read directory '" + ftpItem.name + "'.\nAccess Denied.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					return;
				}
				this.PopulateList(ftpItem.localPath, this.lvLocal);
			}
			else 
				AddItemToQueue (ftpItem,FTPDirection.Up);
		}

		private delegate void UpdateLocalListDelegate();
		/// <summary>
		/// Lists the current local folder again from disk and redraws it. Calls from worker threads
		/// are moved to the UI thread with Invoke.
		/// </summary>
		public void UpdateLocalList() 
		{
			if (!this.InvokeRequired) 
			{
				// The cache key is removed first, because PopulateLocalDirs does not overwrite an
				// existing entry.
				this.localDirs.Remove(this.lvLocal.Tag);
				this.PopulateLocalDirs(this.lvLocal.Tag.ToString());
				this.PopulateList(this.lvLocal.Tag.ToString(),this.lvLocal);
			} 
			else 
			{
				UpdateLocalListDelegate ULD = new UpdateLocalListDelegate(this.UpdateLocalList);
				this.Invoke(ULD);
			}
		}

		private delegate void UpdateRemoteListDelegate();
		/// <summary>
		/// Lists the current remote folder again. The list is redrawn only when the listing
		/// succeeds.
		/// </summary>
		public void UpdateRemoteList() 
		{
			if (!this.InvokeRequired) 
			{
				this.remoteDirs.Remove(this.lvRemote.Tag);
				if (this.PopulateRemoteDirs(this.lvRemote.Tag.ToString()))
					this.PopulateList(this.lvRemote.Tag.ToString(),this.lvRemote);
			}
			else 
			{
				UpdateRemoteListDelegate URD = new UpdateRemoteListDelegate(this.UpdateRemoteList);
				this.Invoke(URD);
			}
		}
		/// <summary>
		/// Builds one queue entry. A download goes into the current local folder; an upload goes
		/// into the current remote folder. The row's Tag is the source path, which RemoveQueuedItem
		/// matches later. The item goes into queue.queuedItems, so a connection must exist.
		/// </summary>
		private void AddItemToQueue(FTPItem item, int direction) 
		{
			item.direction=direction;
			ListViewItem queueItem = new ListViewItem();
			queueItem.Text = item.name;
			if (direction==FTPDirection.Down) 
			{ // from remote
				string localTarget = this.lvLocal.Tag + @"\" + item.name;
				// A name that resolves outside the local folder is refused and logged as a
				// failure. With Tag "C:\data" and the name "..\x", the full path "C:\x" is not
				// under "C:\data\".
				if (!IsInsideFolder(this.lvLocal.Tag.ToString(), localTarget))
				{
					AddFailure(item.name, item.remotePath);
					return;
				}
				queueItem.SubItems.Add (item.remotePath);
				item.localPath = localTarget;
				queueItem.Tag = item.remotePath;
			} 
			else 
			{ // to remote
				queueItem.SubItems.Add (item.localPath);
				item.remotePath = this.lvRemote.Tag + "/" + item.name;
				queueItem.Tag = item.localPath;
			}
			this.lvQueue.Items.Add(queueItem);
			queue.queuedItems.Add(item);
		}

		/// <summary>
		/// Queues a whole folder by recursion. It creates the target folder on the other side,
		/// lists the source folder into its cache, queues each file with paths built under dirPath,
		/// and calls itself for each subfolder except "..". Each call passes down the dirPath it
		/// extended with this folder's name.
		/// </summary>
		private void AddDirectoryToQueue(FTPItem dirItem,int direction, string dirPath) 
		{
			SortedList Items = null;
			if (direction==FTPDirection.Down ) 
			{
				// For downloads the remote folder name must stay under the local target, just as
				// file names must.
				if (!IsInsideFolder(dirPath, dirPath + @"\" + dirItem.name))
				{
					AddFailure(dirItem.name, dirItem.remotePath);
					return;
				}
				dirPath = dirPath + @"\" + dirItem.name;
				try 
				{
					Directory.CreateDirectory(dirPath);
				}
				catch (Exception e) 
				{
					if (e.Message.ToLower().IndexOf("already")>-1) 
						MessageBox.Show(this,"A directory with that name already exists.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					else if (e.Message.ToLower().IndexOf("denied")>-1) 
						MessageBox.Show(this,"Could not create directory. Access denied.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					else 
						MessageBox.Show(this,"There was an error while creating the directory","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					
				}
				// The remote folder is listed through the cache, so a folder already cached is not
				// listed again. If listing fails, Items stays null and nothing under it is queued.
				if (this.PopulateRemoteDirs(dirItem.remotePath))
					Items = (SortedList) this.remoteDirs[dirItem.remotePath];
			} 
			else 
			{
				// For uploads dirPath is a remote path, joined with "/", and the local side is
				// read from dirItem.localPath.
				dirPath = dirPath + "/" + dirItem.name;
				try 
				{
					ftp.Mkdir(dirPath);
				} 
				catch (Exception e) 
				{
					if (e.Message.ToLower().IndexOf("already")>-1) 
						MessageBox.Show(this,"A directory with that name already exists.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					else if (e.Message.ToLower().IndexOf("denied")>-1) 
						MessageBox.Show(this,"Could not create directory. Access denied.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					else 
						MessageBox.Show(this,"There was an error while creating the directory","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					
				}

				this.PopulateLocalDirs(dirItem.localPath);
				Items = (SortedList) this.localDirs[dirItem.localPath];
			}

			if (Items != null)
				for(int i=0;i<Items.Count;i++) 
				{
					FTPItem item = (FTPItem) Items.GetByIndex(i);
					if (item.dir) 
					{
						if (item.name != "..")
						{
							if (direction==FTPDirection.Down) 
								this.AddDirectoryToQueue(item,direction,dirPath);
							else 
								this.AddDirectoryToQueue(item,direction,dirPath);
						}
					} 
					else 
					{
						// Each downloaded file name is checked against the folder it will land in.
						// A refused name is logged and the loop moves on.
						if (direction == FTPDirection.Down && !IsInsideFolder(dirPath, dirPath + @"\" + item.name))
						{
							AddFailure(item.name, item.remotePath);
							continue;
						}
						item.direction = direction;
						ListViewItem queueItem = new ListViewItem();
						queueItem.Text = item.name;
						if (direction == FTPDirection.Down) 
						{ // from remote
							item.localPath = dirPath + @"\" + item.name;
							queueItem.Tag = item.remotePath;
						} 
						else 
						{ // to remote							
							item.remotePath = dirPath + @"/" + item.name;
							queueItem.Tag = item.localPath;
						}
						lvQueue.Items.Add(queueItem);
						queue.queuedItems.Add(item);
					
					}
				}
		}



		/// <summary>
		/// True only when path resolves strictly inside folder, compared without regard to case.
		/// Folder "C:\data" becomes "C:\data\". Then "C:\data\a.txt" is inside, "C:\database\x" is
		/// not, and "C:\data" itself fails the length test. Paths that GetFullPath rejects count as
		/// outside.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			try
			{
				string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(path);
				return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		#region Drag and drop code
		/// <summary>
		/// Drags the selected local entries as the cached FTPItem objects themselves, each marked
		/// Up. The array type is what both DragEnter handlers check for.
		/// </summary>
		private void lvLocal_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			ListViewItem item;
			SortedList Dirs;
			FTPItem ftpItem;
			
			FTPItem[] draggedItems = new FTPItem[this.lvLocal.SelectedItems.Count];

			for (int i=0; i<this.lvLocal.SelectedItems.Count; i++)
			{				
				// create the object that holds the data being dragged.
				item = this.lvLocal.SelectedItems[i];
				
				Dirs = (SortedList) this.localDirs[this.lvLocal.Tag.ToString()];
				ftpItem = ((FTPItem)Dirs[item.SubItems[0].Text]);
				ftpItem.direction = FTPDirection.Up;
				draggedItems[i] = ftpItem;
			}

			this.lvLocal.DoDragDrop(draggedItems, DragDropEffects.Move);
		}

		/// <summary>
		/// The same for remote entries, marked Down.
		/// </summary>
		private void lvRemote_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			
			ListViewItem item;
			SortedList Dirs;
			FTPItem ftpItem;
		
			FTPItem[] draggedItems = new FTPItem[this.lvRemote.SelectedItems.Count];

			for (int i=0; i<this.lvRemote.SelectedItems.Count; i++)
			{				
				// create the object that holds the data being dragged.
				item = this.lvRemote.SelectedItems[i];
				
				Dirs = (SortedList) this.remoteDirs[this.lvRemote.Tag.ToString()];
				ftpItem = ((FTPItem)Dirs[item.SubItems[0].Text]);
				ftpItem.direction = FTPDirection.Down;
				draggedItems[i] = ftpItem;
			}

			this.lvRemote.DoDragDrop(draggedItems, DragDropEffects.Move);
		}

		/// <summary>
		/// Any FTPItem array is accepted here. The drop handler then keeps only Down items, so
		/// local items dropped back on this list do nothing.
		/// </summary>
		private void lvLocal_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(FTPItem[]))) 
				e.Effect = DragDropEffects.Move;
			else 
				e.Effect = DragDropEffects.None;
		}

		private void lvRemote_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(FTPItem[]))) 
				e.Effect = DragDropEffects.Move;
			else 
				e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Downloads dropped items into the current local folder: folders through
		/// AddDirectoryToQueue, files through AddItemToQueue. Down items only come from lvRemote,
		/// which Disconnect empties.
		/// </summary>
		private void lvLocal_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			FTPItem[] Items = (FTPItem[]) e.Data.GetData(typeof(FTPItem[]));

			for (int i=0; i<Items.Length; i++)
			{
				FTPItem item = Items[i];
				if (item != null && item.dir && item.direction == FTPDirection.Down) 
				{
					this.AddDirectoryToQueue(item,FTPDirection.Down,lvLocal.Tag.ToString());
				}
				else if (item != null && item.direction == FTPDirection.Down)
					AddItemToQueue(item, FTPDirection.Down);
			}
		}

		/// <summary>
		/// Uploads dropped Up items into the current remote folder, and only while connected.
		/// </summary>
		private void lvRemote_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			FTPItem[] Items = (FTPItem[]) e.Data.GetData(typeof(FTPItem[]));

			if (this.ftp != null) 
			{
				for (int i=0; i<Items.Length; i++)
				{
					FTPItem item = Items[i];
					if (item != null && item.direction == FTPDirection.Up) 
					{
						if (item.dir) 
							this.AddDirectoryToQueue(item,FTPDirection.Up,lvRemote.Tag.ToString());
						else
							AddItemToQueue(item, FTPDirection.Up);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Indexes follow the toolbar order: 0 Connect, 1 Bookmarks, 2 separator, 3 Disconnect.
		/// </summary>
		private void tbCommands_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			switch(tbCommands.Buttons.IndexOf(e.Button))
			{
				case 0:
					this.Connect();
					break;
				case 1:
					this.ShowBookmarks();
					break;
				case 3:
					this.Disconnect();
					break;
			}
		}

		/// <summary>
		/// Copies the chosen bookmark into the connection fields and switches the local list if the
		/// bookmark's local folder exists. It then connects once; unlike Connect, a failed login is
		/// not retried here.
		/// </summary>
		private void ShowBookmarks() 
		{
			FTPBookmarkProps fbp = new FTPBookmarkProps();
			if (fbp.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
			{
				host = fbp.selected.host;
				user = fbp.selected.user;
				password = fbp.selected.pass;
				port = fbp.selected.port;
				remotePath = fbp.selected.remotedir;

				if (fbp.selected.localdir != "") 
					if (Directory.Exists(fbp.selected.localdir)) 
					{
						this.lvLocal.Tag = fbp.selected.localdir;
						UpdateLocalList();
					}
					else 
					{
						MessageBox.Show("Invalid local directory","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					}

				this.ConnectToServer();
			}
		}

		#region Context Menu for changing/deleting/renaming/adding
		/// <summary>
		/// Adds a placeholder row tagged "FTPNET_CreateDir" and starts editing its label. The
		/// AfterLabelEdit handlers use that Tag to tell a new folder from a rename, since rows
		/// built by PopulateList have no Tag.
		/// </summary>
		private void miCreateDir_Click(object sender, EventArgs e)
		{
			MenuItem mi = (MenuItem) sender;
			ContextMenu cm = mi.GetContextMenu();
			ListView lv = (ListView) cm.SourceControl;

			lv.LabelEdit = true;
			ListViewItem lvi = lv.Items.Add("New Directory",0);
			lvi.Tag = "FTPNET_CreateDir";
			lvi.BeginEdit();
		}

		/// <summary>
		/// Applies a new local folder or a rename. CancelEdit is set so the typed label is never
		/// kept as it is; the list is rebuilt from disk instead. Failures show a message, and a
		/// failed create also removes the placeholder row.
		/// </summary>
		private void lvLocal_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
			this.lvLocal.LabelEdit = false;
			ListViewItem lvi = this.lvLocal.Items[e.Item];

			e.CancelEdit = true;

			// An edit left with Escape or unchanged has no label: a new folder's row goes away.
			if (e.Label == null)
			{
				if (lvi.Tag != null) lvi.Remove();
				return;
			}
				
			if (lvi.Tag != null) 
			{
				if (lvi.Tag.ToString() == "FTPNET_CreateDir") 
				{
					try
					{
						// CreateDirectory does not fail for a folder that exists, so that is told here
						if (Directory.Exists(this.lvLocal.Tag.ToString() + @"\" + e.Label))
							throw new IOException("A directory with that name already exists.");
						Directory.CreateDirectory(this.lvLocal.Tag.ToString() + @"\" + e.Label);
					}
					catch(Exception ex)
					{
						if (ex.Message.ToLower().IndexOf("already")>-1) 
							MessageBox.Show(this,"A directory with that name already exists.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
						else if (ex.Message.ToLower().IndexOf("denied")>-1) 
							MessageBox.Show(this,"Could not create directory. Access denied.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
						else 
							MessageBox.Show(this,"There was an error while creating the directory","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
						
						lvi.Remove();
						return;
					}
					this.lvLocal.LabelEdit = false;
					lvi.Tag = null;
					SortedList Dirs = (SortedList) this.localDirs[this.lvLocal.Tag.ToString()];
					FTPItem item = new FTPItem(host,port);
					item.name = e.Label;
					item.localPath = this.lvLocal.Tag.ToString() + @"\" + e.Label;
					item.dir = true;
					Dirs.Add(e.Label,item);

					// The rebuild drops the cache entry and lists the folder again, so the row now
					// comes from disk.
					UpdateLocalList();
				}
			}
			else 
			{ 
				// Rename: as for the remote list, the cache changes only once the move has not thrown
				try 
				{
					// Directory.Move moves files as well as folders, so this also renames a file.
					Directory.Move(this.lvLocal.Tag.ToString() + @"\" + lvi.SubItems[0].Text, this.lvLocal.Tag.ToString() + @"\" + e.Label);			
				}
				catch (Exception ex)
				{
					if (ex.Message.ToLower().IndexOf("already")>-1) 
						MessageBox.Show(this,"A directory with that name already exists.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					else if (ex.Message.ToLower().IndexOf("denied")>-1) 
						MessageBox.Show(this,"Could not rename. Access denied.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					else 
						MessageBox.Show(this,"There was an error while renaming the directory","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					
					return;
				}
				SortedList Dirs = (SortedList) this.localDirs[this.lvLocal.Tag.ToString()];
				FTPItem item = ((FTPItem)Dirs[lvi.SubItems[0].Text]);
				item.name = e.Label;
				item.localPath = this.lvLocal.Tag.ToString() + @"\" + e.Label;
				// The cache key is the name, so the old key is removed before the item is added
				// under its new name.
				Dirs.Remove(lvi.SubItems[0].Text);
				Dirs.Add(e.Label,item);
				this.UpdateLocalList();
			}
		}

		/// <summary>
		/// Remote version of the same steps: Mkdir or Rename on the server, then a fresh listing.
		/// The placeholder row is removed on a cancelled edit or on a failed create.
		/// </summary>
		private void lvRemote_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
			ListViewItem lvi = this.lvRemote.Items[e.Item];

			e.CancelEdit = true;
			lvRemote.LabelEdit = false;

			if (e.Label == null)
			{
				if (lvi.Tag != null) lvi.Remove();
				return;
			}


			if (lvi.Tag != null) 
			{
				if (lvi.Tag.ToString() == "FTPNET_CreateDir") 
				{
					try
					{
						this.ftp.Mkdir(this.lvRemote.Tag.ToString() + @"/" + e.Label);
					}
					catch(Exception ex)
					{
						if (ex.Message.ToLower().IndexOf("already")>-1) 
							MessageBox.Show(this,"A directory with that name already exists.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
						else if (ex.Message.ToLower().IndexOf("denied")>-1) 
							MessageBox.Show(this,"Could not create directory. Access denied.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
						else 
							MessageBox.Show(this,"There was an error while creating the directory","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
						
						lvi.Remove();
						return;
					}
					lvi.Tag = null;
					SortedList Dirs = (SortedList) this.remoteDirs[this.lvRemote.Tag.ToString()];
					FTPItem item = new FTPItem(host,port);
					item.name = e.Label;
					item.remotePath = this.lvRemote.Tag.ToString() + @"/" + e.Label;
					item.dir = true;
					Dirs.Add(e.Label,item);

					UpdateRemoteList();
				}
			}
			else 
			{ 
				// Rename
				try 
				{
					this.ftp.Rename(this.lvRemote.Tag.ToString() + @"/" + lvi.SubItems[0].Text, this.lvRemote.Tag.ToString() + @"/" + e.Label);
				}
				catch (Exception ex)
				{
					if (ex.Message.ToLower().IndexOf("already")>-1) 
						MessageBox.Show(this,"A directory with that name already exists.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					else if (ex.Message.ToLower().IndexOf("denied")>-1) 
						MessageBox.Show(this,"Could not rename. Access denied.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					else 
						MessageBox.Show(this,"There was an error while renaming the directory","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					
					return;
				}

				SortedList Dirs = (SortedList) this.remoteDirs[this.lvRemote.Tag.ToString()];
				FTPItem item = ((FTPItem)Dirs[lvi.SubItems[0].Text]);
				item.name = e.Label;
				item.remotePath = this.lvRemote.Tag.ToString() + @"/" + e.Label;
				Dirs.Remove(lvi.SubItems[0].Text);
				Dirs.Add(e.Label,item);
				
				this.UpdateRemoteList();
			}
		}
		#endregion

		/// <summary>
		/// Adds slots until there are numPanels of them. It never removes any, so lowering the
		/// thread count leaves the extra slots in place. Each slot holds a name label at 0, a
		/// hidden bar at 18, a bytes label at 35 and a rate label at 50. With the panel height of
		/// 70, slot 2 sits at 140.
		/// </summary>
		public void SetupPanels(int numPanels) 
		{
			int currentTop = 0;
			if (this.pnlTransferringItems.Controls.Count < numPanels) 
			{
				// Add panels
				for (int i = 0; i < numPanels; i++) 
				{
					if (pnlTransferringItems.Controls.Count < i+1) 
					{
						currentTop = 0;
						Panel thePanel = new Panel();
						thePanel.Width = PROGRESS_PANEL_WIDTH;
						thePanel.Height = PROGRESS_PANEL_HEIGHT - 2;
						thePanel.Top = PROGRESS_PANEL_HEIGHT * i;
						thePanel.Tag = "";
						Label theLabel = new Label();
						theLabel.Top = currentTop;
						theLabel.Width = PROGRESS_PANEL_WIDTH;
						theLabel.Height = 16;
						theLabel.Left = -2;
						thePanel.Controls.Add(theLabel);
						currentTop += 18;
						ProgressBar theBar = new ProgressBar();
						theBar.Top = currentTop;
						theBar.Width = PROGRESS_PANEL_WIDTH;
						theBar.Height = 16;
						theBar.Visible = false;
						thePanel.Controls.Add(theBar);
						currentTop += 17;
						theLabel = new Label();
						theLabel.Top = currentTop;
						theLabel.Width = PROGRESS_PANEL_WIDTH;
						theLabel.Height = 14;
						theLabel.Left = -2;
						thePanel.Controls.Add(theLabel);
						currentTop += 13;
						theLabel = new Label();
						theLabel.Top = 50;
						theLabel.Width = PROGRESS_PANEL_WIDTH;
						theLabel.Height = 14;
						theLabel.Left = -2;
						thePanel.Controls.Add(theLabel);						
						pnlTransferringItems.Controls.Add(thePanel);
					}
				}			
			}
		} 

		/// <summary>
		/// Splits the width to the right of lvRemote between the two lists. At width 816, (816 -
		/// 200) / 2 = 308, so each list is 300 wide and lvLocal starts at 200 + 300 + 4 = 504.
		/// </summary>
		private void FTPNET_Resize(object sender, System.EventArgs e)
		{
			int localAreaWidth = (this.Width - this.lvRemote.Left) / 2;

			this.lvRemote.Width = localAreaWidth - 8;
			this.lvLocal.Left = this.lvRemote.Right + 4;
			this.lvLocal.Width = this.lvRemote.Width;

			lblLocal.Left = this.lvLocal.Left - 2;
		}

		/// <summary>
		/// Applies the new thread count to a running queue, adds any missing slots and saves the
		/// value.
		/// </summary>
		private void nudThreads_ValueChanged(object sender, System.EventArgs e)
		{
			if (this.queue != null)
				queue.maxThreads = (int)nudThreads.Value;
			
			this.SetupPanels((int)nudThreads.Value);

			// Each change is saved to the registry key that FTPNET_Load reads.
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software/FTP.NET"))
				key.SetValue("MaxThreads",(int)nudThreads.Value);
			// Repaints, so pnlQueue_Paint draws one separator fewer than the new slot count.
			this.pnlTransferringItems.Invalidate();
		}

		/// <summary>
		/// After confirmation, deletes each selected entry: local folders with everything in them,
		/// remote folders with Rmdir, and files by path or by name. Each failure shows its own
		/// message and the loop goes on, and the list is rebuilt once at the end.
		/// </summary>
		private void miDeleteFile_Click(object sender, System.EventArgs e)
		{
			
			MenuItem mi = (MenuItem) sender;
			ContextMenu cm = mi.GetContextMenu();
			ListView lv = (ListView) cm.SourceControl;

			string msg;
			if (lv.SelectedItems.Count > 0)
			{
				if (lv.SelectedItems.Count > 1)
					msg = "Are you sure you want to delete these items?";
				else
					msg = "Are you sure you want to delete this item?";
				
				if (MessageBox.Show (this, msg, "Item Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{					
					for (int i=0; i<lv.SelectedItems.Count; i++) 
					{
						SortedList Dirs;

						ListViewItem lvi;

						if (lv == this.lvLocal)
						{
							lvi = this.lvLocal.SelectedItems[i];
							Dirs = (SortedList) this.localDirs[this.lvLocal.Tag.ToString()];
						}
						else
						{
							lvi = this.lvRemote.SelectedItems[i];
							Dirs = (SortedList) this.remoteDirs[this.lvRemote.Tag.ToString()];
						}

						FTPItem item = ((FTPItem)Dirs[lvi.SubItems[0].Text]);

						try 
						{
							if (item.dir)
							{
								if (lv == this.lvLocal)
									Directory.Delete(item.localPath,true);
								else
									this.ftp.Rmdir(item.remotePath);
							}
							else 
							{
								if (lv == this.lvLocal)
									File.Delete(item.localPath);
								else
									this.ftp.Delete(item.name);
							}
						}
						catch(Exception ex) 
						{
							if (ex.Message.ToLower().IndexOf("denied")>-1) 
								MessageBox.Show(this,"Could not delete. Access denied.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
							else if (ex.Message.ToLower().IndexOf("empty")>-1) 
								MessageBox.Show(this,"The directory is not empty. Could not delete.","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
							else 
								MessageBox.Show(this,"There was an error while deleting the directory","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
						}
					}

					if (lv == this.lvLocal)
						UpdateLocalList();
					else
						UpdateRemoteList();

				}
			}
		}

		/// <summary>
		/// One context menu serves both lists, and SourceControl says which list opened it. A
		/// disconnected remote list disables everything. With nothing selected, deleting and
		/// renaming are off. With several items selected, only delete stays on.
		/// </summary>
		private void ctmFiles_Popup(object sender, System.EventArgs e)
		{
			ContextMenu cm = (ContextMenu) sender;
			ListView lv = (ListView) cm.SourceControl;
			
			if (lv == this.lvRemote && this.ftp == null) 
			{
				miDeleteFile.Enabled = false;
				miRenameFile.Enabled = false;				
				miCreateDir.Enabled = false;								
				miRefresh.Enabled = false;
				miChangeDirectory.Enabled = false;
			}
			else 
			{

				switch(lv.SelectedItems.Count) 
				{
					case 0:
						miDeleteFile.Enabled = false;
						miRenameFile.Enabled = false;
						miCreateDir.Enabled = true;
						miRefresh.Enabled = true;
						miChangeDirectory.Enabled = true;
						break;
					case 1:
						miDeleteFile.Enabled = true;
						miRenameFile.Enabled = true;
						miCreateDir.Enabled = true;
						miRefresh.Enabled = true;
						miChangeDirectory.Enabled = true;
						break;
					default:
						miDeleteFile.Enabled = true;
						miRenameFile.Enabled = false;
						miCreateDir.Enabled = false;
						miRefresh.Enabled = false;
						miChangeDirectory.Enabled = false;
						break;
				}
			}
		}

		private void miConnect_Click(object sender, System.EventArgs e)
		{
			this.Connect();
		}

		private void miDisconnect_Click(object sender, System.EventArgs e)
		{
			this.Disconnect();
		}

		/// <summary>
		/// Draws a dark line and then a light line in each 2-pixel gap between slots. With 3
		/// threads, i is 1 and 2, so the lines are at y 68/69 and 138/139.
		/// </summary>
		private void pnlQueue_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			for (int i = 1; i < (int)nudThreads.Value; i++)
			{
				e.Graphics.DrawLine(SystemPens.ControlDarkDark, 5, (i * PROGRESS_PANEL_HEIGHT) - 2, 185, (i * PROGRESS_PANEL_HEIGHT) -2);
				e.Graphics.DrawLine(SystemPens.ControlLightLight, 5, (i * PROGRESS_PANEL_HEIGHT) -1, 185, (i * PROGRESS_PANEL_HEIGHT) - 1);
			}

		}

		/// <summary>
		/// Renames the focused row. Its Tag is null, so the AfterLabelEdit handler treats the edit
		/// as a rename.
		/// </summary>
		private void miRenameFile_Click(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem) sender;
			ContextMenu cm = mi.GetContextMenu();
			ListView lv = (ListView) cm.SourceControl;

			lv.LabelEdit = true;

			ListViewItem lvi = lv.FocusedItem;
			lvi.BeginEdit();
		}

		private void miRefresh_Click(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem) sender;
			ContextMenu cm = mi.GetContextMenu();
			ListView lv = (ListView) cm.SourceControl;

			if (lv == this.lvRemote)
				UpdateRemoteList();
			else 
				UpdateLocalList();
		}

		private void miChangeRemoteDir_Click(object sender, System.EventArgs e)
		{
			ChangeRemoteDir();
		}

		private void miChangeLocalDir_Click(object sender, System.EventArgs e)
		{
			ChangeLocalDir();
		}

		private void miChangeDirectory_Click(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem) sender;
			ContextMenu cm = mi.GetContextMenu();
			ListView lv = (ListView) cm.SourceControl;

			if (lv == this.lvRemote)
				ChangeRemoteDir();
			else 
				ChangeLocalDir();

		}

		/// <summary>
		/// Points the local list at the chosen folder and rebuilds it.
		/// </summary>
		private void ChangeLocalDir()
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			if (fbd.ShowDialog(this) == DialogResult.OK) 
			{
				this.lvLocal.Tag = fbd.SelectedPath;
				UpdateLocalList();
			}
		}

		/// <summary>
		/// Asks for a remote folder until Chdir accepts it or the user cancels. A relative entry is
		/// joined to the current folder and a trailing slash is cut, so with Tag "/pub" the entry
		/// "docs/" becomes "/pub/docs". An empty entry or "~" is passed unchanged.
		/// </summary>
		private void ChangeRemoteDir()
		{
			bool retry = true;
			FTPDirProps fdp = new FTPDirProps();
			string checkdir = "";

			while (retry)		
			{
				if (fdp.ShowDialog(this) == DialogResult.OK) 
				{
					try 
					{
						checkdir = fdp.txtPath.Text.Trim();
						if (checkdir != "" && checkdir != "~") 
						{
							if (checkdir.Substring(0,1) != "/")
								checkdir = lvRemote.Tag.ToString() + "/" + checkdir;

							if (checkdir.Substring(checkdir.Length-1) == "/")
								checkdir = checkdir.Substring(0,checkdir.Length-1);
						}

						ftp.Chdir(checkdir);
						retry = false;
					}
					catch (Exception)
					{
						if (MessageBox.Show(this, "Invalid directory. Please check your\ndirectory name and try again.", "Invalid directory", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.Cancel)
							retry = false;
					}
				} 
				else 
					retry = false;
			}
			
			// The list is rebuilt for the text that was passed to Chdir, not for a Pwd answer.
			if (checkdir != "") 
			{
				remotePath = checkdir;
				PopulateRemotesDelegate RPD = new PopulateRemotesDelegate(this.PopulateRemotes);
				this.BeginInvoke(RPD);
			}
		}

		private void miBookmarks_Click(object sender, System.EventArgs e)
		{
			ShowBookmarks();
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void miAbout_Click(object sender, System.EventArgs e)
		{
			FTPAbout about = new FTPAbout();
			about.ShowDialog();
		}

		/// <summary>
		/// Runs on the UI thread because of SynchronizingObject. It sends a NOOP so the idle
		/// control connection sees traffic.
		/// </summary>
		private void tmrNoOp_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Console.WriteLine("NoOp timer event");
			if (ftp != null) 
				ftp.NoOp();
		}

		/// <summary>
		/// Uploads the local file "Text.txt" into new folders /FTP/Test/Testing0 to Testing9, then
		/// deletes those files and folders, and repeats this 10 times on the UI thread. It reports
		/// the elapsed milliseconds.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			FileInfo fi = new FileInfo("Text.txt");
			FTPItem thisItem = new FTPItem(host,port);

			thisItem.dir = false;
			thisItem.size = fi.Length;
			thisItem.name = fi.Name;
			thisItem.localPath = fi.FullName;
			thisItem.itemDate = fi.CreationTime.ToShortDateString() +" "+ fi.CreationTime.ToShortTimeString();
			thisItem.time = "";
			thisItem.user = "demo_user";
			thisItem.password = "<PASSWORD>";
			// The status callback comes from the queue, so the button is enabled only while a
			// connection, and with it a queue, exists.
			thisItem.delegateUpdateStatus = new UpdateStatus(this.queue.UpdateStatus);

			DateTime inicio = DateTime.Now;
			for (int i=0; i<10; i++) 
			{
				for (int k=0; k < 10; k++) 
				{
					this.ftp.Chdir("/FTP");
					this.remotePath = this.ftp.Pwd();
					this.ftp.Chdir("/FTP/Test");
					this.remotePath = this.ftp.Pwd();
					this.ftp.Mkdir("Testing" + k);
					this.ftp.Chdir("/FTP/Test/Testing" + k);
					this.remotePath = this.ftp.Pwd();
					thisItem.remotePath = this.remotePath + "/";
					thisItem.PutRemoteFile();
					this.ftp.Chdir("/FTP/Test");
					this.remotePath = this.ftp.Pwd();
					this.ftp.Chdir("/FTP");
					this.remotePath = this.ftp.Pwd();
					this.ftp.Chdir("/");
					this.remotePath = this.ftp.Pwd();
					// Sleeps 100 ms after each of the 10 × 10 uploads, 10000 ms in all.
					System.Threading.Thread.Sleep(100);
				}
				for (int k=0; k < 10; k++) 
				{
					this.ftp.Chdir("/FTP");
					this.remotePath = this.ftp.Pwd();
					this.ftp.Chdir("/FTP/Test");
					this.remotePath = this.ftp.Pwd();
					this.ftp.Chdir("/FTP/Test/Testing" + k);
					this.remotePath = this.ftp.Pwd();
					this.ftp.Delete("Text.txt");
					this.ftp.Chdir("/FTP/Test");
					this.remotePath = this.ftp.Pwd();
					this.ftp.Rmdir("Testing" + k);
					this.ftp.Chdir("/FTP");
					this.remotePath = this.ftp.Pwd();
					this.ftp.Chdir("/");
					this.remotePath = this.ftp.Pwd();
				}
			}
			DateTime fin = DateTime.Now;

			// Subtracting 10000 takes those sleeps out of the total that is shown.
			double fTotal = (fin - inicio).TotalMilliseconds - 10000;
			MessageBox.Show("Tiempo total: " + fTotal);
		}
	}
}
