using System;
using System.Collections;
using System.Threading;

namespace FTP.NET
{
	/// <summary>
	/// Transfers waiting to run, started each on its own thread while fewer than maxThreads run.
	/// The form's progress panels and queue rows are keyed by the transfer's source path. A
	/// transfer goes to the queue's host on the port the form connected to, whatever host and port
	/// its row was listed with.
	/// </summary>
	public class FTPQueue
	{
		public ArrayList queuedItems = new ArrayList();
		public int maxThreads = 1;

		private string host;
		private int port;
		private string user;
		private string password;
		private FTPNET form;
		private ArrayList running = new ArrayList();
		private Hashtable startTimes = Hashtable.Synchronized(new Hashtable());

		public FTPQueue(string host, string user, string password, FTPNET form)
		{
			this.host = host;
			this.port = form.port;
			this.user = user;
			this.password = password;
			this.form = form;
		}

		public void CheckQueue()
		{
			lock (running)
			{
				for (int i = running.Count - 1; i >= 0; i--)
					if (!((Thread)running[i]).IsAlive)
						running.RemoveAt(i);

				while (running.Count < maxThreads && queuedItems.Count > 0)
				{
					FTPItem item = (FTPItem)queuedItems[0];
					queuedItems.RemoveAt(0);
					item.host = host;
					item.port = port;
					item.user = user;
					item.password = password;
					item.delegateUpdateStatus = new UpdateStatus(this.UpdateStatus);
					Thread thread = new Thread(item.direction == FTPDirection.Up ? new ThreadStart(item.PutRemoteFile) : new ThreadStart(item.GetRemoteFile));
					thread.IsBackground = true;
					running.Add(thread);
					thread.Start();
				}
			}
		}

		public void UpdateStatus(FTPItem item, long bytesTransferred, int status)
		{
			string key = item.direction == FTPDirection.Down ? item.remotePath : item.localPath;
			switch (status)
			{
				case FTPItem.STARTED:
					startTimes[key] = DateTime.Now;
					form.RemoveQueuedItem(key);
					form.AddProgressBar(item.name, key, 0);
					break;
				case FTPItem.TRANSFERRING:
					form.UpdateProgress(key, bytesTransferred, Math.Max(item.size, bytesTransferred), DateTime.Now - (DateTime)startTimes[key]);
					break;
				case FTPItem.FINISHED:
					form.RemoveProgressBar(key);
					if (item.direction == FTPDirection.Down)
						form.UpdateLocalList();
					else
						form.UpdateRemoteList();
					break;
				case FTPItem.FAILED:
					form.RemoveProgressBar(key);
					form.AddFailure(item.name, key);
					break;
			}
		}

		/// <summary>
		/// Stops the running transfers and empties the queue.
		/// </summary>
		public void KillAll()
		{
			lock (running)
			{
				foreach (Thread thread in running)
					thread.Abort();
				running.Clear();
				queuedItems.Clear();
			}
		}
	}
}
