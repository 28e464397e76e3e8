using System;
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
			return (T)typeof(FTPNET).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		private static void PumpUntil(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(15);
			while (!done() && DateTime.Now < end)
				Application.DoEvents();
		}

		[Fact]
		public void FTPItemLogsInBrowsesAndManagesFoldersByFullPath()
		{
			Exception refused = Assert.ThrowsAny<Exception>(() => new FTPItem("127.0.0.1", FtpServerFixture.Port).Login("demo_user", "wrong"));
			Assert.StartsWith("530", refused.Message);

			FTPItem ftp = Connected();
			Assert.Equal("/", ftp.Pwd());
			ftp.Chdir("/FTP");
			Assert.Equal("/FTP", ftp.Pwd());
			ftp.Mkdir("/FTP/Test/ClientDir");
			string line = ftp.Dir("/FTP/Test", true).Single(l => l.EndsWith(" ClientDir"));
			// The Unix form that PopulateRemoteDirs reads: permissions, links, owner, group, size, a 12-character date, the name.
			Assert.Matches(new Regex(@"^d\S+ +\d+ +\S+ +\S+ +\d+ .{12} ClientDir$"), line);
			Assert.Equal("/FTP", ftp.Pwd());
			Assert.Throws<Exception>(() => ftp.Chdir("/Missing"));

			string local = Path.GetTempFileName();
			byte[] content = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();
			File.WriteAllBytes(local, content);
			List<int> statuses = new List<int>();
			FTPItem upload = new FTPItem("127.0.0.1", FtpServerFixture.Port);
			upload.name = "data.bin";
			upload.localPath = local;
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
		public void FormListsTheLocalRootAndItsQueueReportsAFailedTransfer()
		{
			using (FTPNET form = new FTPNET())
			{
				form.Show();
				ListView lvLocal = Field<ListView>(form, "lvLocal");
				string root = Path.GetPathRoot(Directory.GetCurrentDirectory());
				Assert.Equal(root, lvLocal.Tag);
				foreach (string dir in Directory.GetDirectories(root))
					Assert.Contains(lvLocal.Items.Cast<ListViewItem>(), i => i.Text == Path.GetFileName(dir));

				string target = Path.Combine(Path.GetTempPath(), "queued-sample.txt");
				File.Delete(target);
				FTPQueue queue = new FTPQueue("127.0.0.1", "demo_user", "<PASSWORD>", form);
				queue.maxThreads = 2;
				foreach (string name in new string[] { "sample.txt", "missing.txt" })
				{
					FTPItem item = new FTPItem("127.0.0.1", FtpServerFixture.Port);
					item.name = name;
					item.remotePath = "/FTP/Test/" + name;
					item.localPath = name == "sample.txt" ? target : Path.Combine(Path.GetTempPath(), name);
					item.direction = FTPDirection.Down;
					queue.queuedItems.Add(item);
				}
				queue.CheckQueue();
				Assert.Empty(queue.queuedItems);

				ListView lvFailures = Field<ListView>(form, "lvFailures");
				PumpUntil(() => lvFailures.Items.Count > 0 && File.Exists(target) && new FileInfo(target).Length > 0);
				Assert.Equal(File.ReadAllText("ftproot/FTP/Test/sample.txt"), File.ReadAllText(target));
				Assert.Equal("missing.txt", lvFailures.Items.Cast<ListViewItem>().Single().Text);
				File.Delete(target);
			}
		}
	}
}
