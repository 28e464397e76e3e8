using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FTP.NET;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Tests in one xunit collection never run in parallel, so the FTP tests do not overlap on the
	/// shared server.
	/// </summary>
	[Collection("FTP")]
	public class FTPNETTests
	{
		private static FTPItem Connected()
		{
			FTPItem ftp = new FTPItem("127.0.0.1", FtpServerFixture.Port);
			ftp.Login("demo_user", "<PASSWORD>");
			return ftp;
		}

		private static T Field<T>(FTPNET form, string name)
		{
			// Reads a private field by name. A renamed field makes GetField return null and this
			// throws NullReferenceException.
			return (T)typeof(FTPNET).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		private static void Call(FTPNET form, string name, params object[] args)
		{
			typeof(FTPNET).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		/// <summary>
		/// Runs the call, closing each dialog that it opens; returns how many it closed.
		/// </summary>
		private static int Dismissing(FTPNET form, Action call)
		{
			int closed = 0;
			// A Windows Forms timer ticks on the UI thread while messages are pumped, including
			// inside a modal dialog's own loop, so it can close a dialog that call() is waiting
			// on.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (sender, e) =>
			{
				// Every open form other than the main one counts as a dialog.
				foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
				{
					dialog.Close();
					closed++;
				}
			};
			timer.Start();
			try
			{
				call();
			}
			finally
			{
				timer.Stop();
			}
			return closed;
		}

		private static void PumpUntil(Func<bool> done)
		{
			// Gives up after 15 s without failing; the asserts that follow report a timeout.
			DateTime end = DateTime.Now.AddSeconds(15);
			// DoEvents lets the transfer threads' updates to the form run on this thread.
			while (!done() && DateTime.Now < end)
				Application.DoEvents();
		}

		[Fact]
		public void FTPItemLogsInBrowsesAndManagesFoldersByFullPath()
		{
			Exception refused = Assert.ThrowsAny<Exception>(() => new FTPItem("127.0.0.1", FtpServerFixture.Port).Login("demo_user", "wrong"));
			// The error message starts with the server's reply code.
			Assert.StartsWith("530", refused.Message);

			FTPItem ftp = Connected();
			Assert.Equal("/", ftp.Pwd());
			ftp.Chdir("/FTP");
			Assert.Equal("/FTP", ftp.Pwd());
			ftp.Mkdir("/FTP/Test/ClientDir");
			string line = ftp.Dir("/FTP/Test", true).Single(l => l.EndsWith(" ClientDir"));
			// The Unix form that PopulateRemoteDirs reads: permissions, links, owner, group, size, a 12-character date, the name.
			Assert.Matches(new Regex(@"^d\S+ +\d+ +\S+ +\S+ +\d+ .{12} ClientDir$"), line);
			// Mkdir and Dir take full paths and leave the working directory unchanged.
			Assert.Equal("/FTP", ftp.Pwd());
			// The exception type must be exactly Exception, not a subclass.
			Assert.Throws<Exception>(() => ftp.Chdir("/Missing"));

			string local = Path.GetTempFileName();
			// 50,000 bytes cycling through 0 to 255, so a lost or shifted block changes the
			// comparison.
			byte[] content = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();
			File.WriteAllBytes(local, content);
			List<int> statuses = new List<int>();
			FTPItem upload = new FTPItem("127.0.0.1", FtpServerFixture.Port);
			upload.name = "data.bin";
			upload.localPath = local;
			// For an upload the remote path is the folder, ending in '/', and name gives the file.
			// For a download (below) remotePath is the full file path.
			upload.remotePath = "/FTP/Test/ClientDir/";
			upload.user = "demo_user";
			upload.password = "<PASSWORD>";
			upload.delegateUpdateStatus = (item, bytes, status) => statuses.Add(status);
			upload.PutRemoteFile();
			Assert.Equal(FTPItem.STARTED, statuses.First());
			Assert.Contains(FTPItem.TRANSFERRING, statuses);
			Assert.Equal(FTPItem.FINISHED, statuses.Last());

			FTPItem download = new FTPItem("127.0.0.1", FtpServerFixture.Port);
			download.remotePath = "/FTP/Test/ClientDir/data.bin";
			download.localPath = local + ".back";
			download.user = "demo_user";
			download.password = "<PASSWORD>";
			download.GetRemoteFile();
			Assert.Equal(content, File.ReadAllBytes(local + ".back"));
			File.Delete(local);
			File.Delete(local + ".back");

			ftp.Delete("/FTP/Test/ClientDir/data.bin");
			ftp.Rmdir("/FTP/Test/ClientDir");
			Assert.DoesNotContain(ftp.Dir("/FTP/Test", true), l => l.EndsWith(" ClientDir"));
			Assert.Equal("/FTP", ftp.Pwd());
			ftp.Quit();
		}

		[Fact]
		public void FormListsTheLocalRootAndItsQueueSendsRowsListedBeforeConnecting()
		{
			using (FTPNET form = new FTPNET())
			{
				form.Show();
				ListView lvLocal = Field<ListView>(form, "lvLocal");
				string root = Path.GetPathRoot(Directory.GetCurrentDirectory());
				Assert.Equal(root, lvLocal.Tag);
				foreach (string dir in Directory.GetDirectories(root))
					Assert.Contains(lvLocal.Items.Cast<ListViewItem>(), i => i.Text == Path.GetFileName(dir));

				// Rows listed before connecting have no host and port 0, as the form makes them.
				string source = Path.GetTempFileName();
				byte[] content = Enumerable.Range(0, 30000).Select(i => (byte)(i * 3)).ToArray();
				File.WriteAllBytes(source, content);
				string target = Path.Combine(Path.GetTempPath(), "queued-sample.txt");
				File.Delete(target);
				List<FTPItem> rows = new List<FTPItem>();
				foreach (string name in new string[] { "queued-upload.bin", "sample.txt", "missing.txt" })
				{
					FTPItem item = new FTPItem("", 0);
					item.name = name;
					item.remotePath = "/FTP/Test/" + name;
					item.localPath = name == "queued-upload.bin" ? source : name == "sample.txt" ? target : Path.Combine(Path.GetTempPath(), name);
					item.direction = name == "queued-upload.bin" ? FTPDirection.Up : FTPDirection.Down;
					rows.Add(item);
				}

				// The connection settings go into the form's private fields before ConnectToServer
				// reads them.
				foreach (object[] value in new object[][] { new object[] { "host", "127.0.0.1" }, new object[] { "port", FtpServerFixture.Port }, new object[] { "user", "demo_user" }, new object[] { "password", "<PASSWORD>" } })
					typeof(FTPNET).GetField((string)value[0], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value[1]);
				Assert.True((bool)typeof(FTPNET).GetMethod("ConnectToServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null));
				FTPQueue queue = Field<FTPQueue>(form, "queue");
				// Three threads let all three rows start in one CheckQueue, which leaves the queue
				// empty.
				queue.maxThreads = 3;
				queue.queuedItems.AddRange(rows);
				queue.CheckQueue();
				Assert.Empty(queue.queuedItems);

				// The server's root folder, relative to the test's working directory.
				string uploaded = "ftproot/FTP/Test/queued-upload.bin";
				ListView lvFailures = Field<ListView>(form, "lvFailures");
				// The transfers' threads end once their last list refresh has run.
				ArrayList running = (ArrayList)typeof(FTPQueue).GetField("running", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(queue);
				// Waits for the failure row and for every transfer thread to end.
				PumpUntil(() => lvFailures.Items.Count > 0 && running.Cast<System.Threading.Thread>().All(t => !t.IsAlive));
				Assert.Equal(content, File.ReadAllBytes(uploaded));
				Assert.Equal(File.ReadAllText("ftproot/FTP/Test/sample.txt"), File.ReadAllText(target));
				// Only the file missing on the server fails.
				Assert.Equal("missing.txt", lvFailures.Items.Cast<ListViewItem>().Single().Text);

				// A refresh whose listing fails shows the error and leaves the list as it was.
				Field<ListView>(form, "lvRemote").Tag = "/Missing";
				// The failed listing shows exactly one dialog.
				Assert.Equal(1, Dismissing(form, form.UpdateRemoteList));
				typeof(FTPNET).GetMethod("Disconnect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
				File.Delete(uploaded);
				File.Delete(source);
				File.Delete(target);
			}
		}

		[Fact]
		public void LocalEditsAndDropsThatCannotBeDoneLeaveTheListWhole()
		{
			string folder = Path.Combine(Path.GetTempPath(), "ftpnet-" + Guid.NewGuid());
			Directory.CreateDirectory(Path.Combine(folder, "a"));
			Directory.CreateDirectory(Path.Combine(folder, "b"));
			File.WriteAllText(Path.Combine(folder, "b", "kept.txt"), "kept");
			using (FTPNET form = new FTPNET())
			{
				form.Show();
				// The timing button waits for a connection.
				Field<Button>(form, "button1").PerformClick();

				ListView lvLocal = Field<ListView>(form, "lvLocal");
				lvLocal.Tag = folder;
				form.UpdateLocalList();
				Func<string, int> row = name => lvLocal.Items.Cast<ListViewItem>().Single(i => i.Text == name).Index;

				// A rename left unchanged, then one onto a folder that exists.
				Call(form, "lvLocal_AfterLabelEdit", lvLocal, new LabelEditEventArgs(row("a"), null));
				Assert.Equal(1, Dismissing(form, () => Call(form, "lvLocal_AfterLabelEdit", lvLocal, new LabelEditEventArgs(row("a"), "b"))));
				// localDirs maps a folder path to a SortedList of its entries keyed by name.
				SortedList cache = (SortedList)Field<Hashtable>(form, "localDirs")[folder];
				Assert.Equal("a", ((FTPItem)cache["a"]).name);
				Assert.True(Directory.Exists(Path.Combine(folder, "a")));

				// A new folder left unnamed, then one named as a folder that exists.
				foreach (string label in new string[] { null, "b" })
				{
					// The tag marks the row as a folder about to be created.
					ListViewItem placeholder = lvLocal.Items.Add("New Directory", 0);
					placeholder.Tag = "FTPNET_CreateDir";
					// No name closes no dialog, an existing name closes one; the placeholder row
					// is removed either way.
					Assert.Equal(label == null ? 0 : 1, Dismissing(form, () => Call(form, "lvLocal_AfterLabelEdit", lvLocal, new LabelEditEventArgs(placeholder.Index, label))));
					Assert.DoesNotContain(lvLocal.Items.Cast<ListViewItem>(), i => i.Text == "New Directory");
				}

				// A local folder dropped back onto the local list queues nothing.
				FTPItem dragged = (FTPItem)cache["a"];
				// Up marks the item as coming from the local side.
				dragged.direction = FTPDirection.Up;
				Assert.Equal(0, Dismissing(form, () => Call(form, "lvLocal_DragDrop", lvLocal, new DragEventArgs(new DataObject(new FTPItem[] { dragged }), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move))));
				Assert.Empty(Field<ListView>(form, "lvQueue").Items);
			}
			// Deleted after the form is disposed.
			Directory.Delete(folder, true);
		}
	}
}
