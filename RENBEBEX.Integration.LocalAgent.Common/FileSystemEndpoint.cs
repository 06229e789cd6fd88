/*
 * Polls a folder for message files on a background worker and turns each file into a Message
 * through the subclass's CreateMessage. Each Message goes to MessageReceived, and any byte
 * response is written as a new file in the response folder. A timer only sets a flag; the worker
 * loop checks that flag every 10 ms and scans the folder when it is set, so scans run one after
 * another on a single thread. Each file read is moved out of the polled folder into ARCHIVE, or
 * into ARCHIVE_ERRORS when handling it throws. Errors outside a single file are raised through
 * ErrorOccured.
 */
using System;
using System.IO;
using System.Timers;
using System.Threading;
using System.ComponentModel;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public abstract class FileSystemEndpoint : IReceiveEndpoint
	{
		private BackgroundWorker m_receiver;
		private string m_path;
		private string m_responsePath;
		/// <summary>
		/// Set by the timer thread and cleared by the worker when a scan ends, so a tick that
		/// arrives during a scan is absorbed rather than queued.
		/// </summary>
		private bool m_canPoll;
		private System.Timers.Timer m_pollingTimer = new System.Timers.Timer();

		public event MessageReceievedHandler MessageReceived;
		public event ErrorEventHandler ErrorOccured;

		protected abstract Message CreateMessage(FileStream stream);

		protected FileSystemEndpoint(int pollingFrequency, string messagePath, string responsePath)
		{
			m_path = messagePath;
			m_responsePath = responsePath;

			// The frequency is in milliseconds, as Timer.Interval expects, and zero or negative
			// values make this setter throw. The timer starts only when the worker does, so the
			// first scan waits one full interval.
			m_pollingTimer.Interval = pollingFrequency;

			m_receiver = new BackgroundWorker();
			m_receiver.WorkerSupportsCancellation = true;
			m_receiver.DoWork += new DoWorkEventHandler(m_receiver_DoWork);
			m_pollingTimer.Elapsed += new ElapsedEventHandler(m_pollingTimer_Elapsed);
		}

		public void Start()
		{
			m_receiver.RunWorkerAsync();
		}

		public void Stop()
		{
			// Only requests cancellation; the worker notices it after any scan in progress
			// finishes, then stops the timer.
			m_receiver.CancelAsync();
		}

		/// <summary>
		/// With several subscribers the value returned is the last handler's; with none it is null,
		/// and no response file is written.
		/// </summary>
		protected IMessageResponse OnMessageReceived(Message message)
		{
			if (MessageReceived != null)
				return MessageReceived(message);

			return null;
		}

		protected void OnErrorOccured(Exception e)
		{
			if (ErrorOccured != null)
				ErrorOccured(this, new ErrorEventArgs(e));
		}

		/// <summary>
		/// Subclasses return false to process messages without writing response files.
		/// </summary>
		protected virtual bool ShouldSendResponse { get { return true; } }

		private void m_receiver_DoWork(object sender, DoWorkEventArgs e)
		{
			m_pollingTimer.Start();

			while (!m_receiver.CancellationPending)
			{
				DirectoryInfo directory;

				if (m_canPoll)
				{
					try
					{
						directory = new DirectoryInfo(m_path);
						FileInfo[] infoCollection;

						infoCollection = directory.GetFiles();

						if (infoCollection.Length > 0)
						{
							ReadMessages(infoCollection);
						}

						m_canPoll = false;
					}
					catch (Exception exception)
					{
						// A missing folder or a failed move is reported on every scan that meets it.
						OnErrorOccured(exception);
						m_canPoll = false;
					}
				}

				Thread.Sleep(10);
			}


			if (LocalAgentTrace.TraceSwitch.TraceInfo)
				LocalAgentTrace.WriteLine("Stopping File system polling on endpoint");
			m_pollingTimer.Stop();
		}

		/// <summary>
		/// Files are handled in the order SortFiles gives; a file whose creation time is not yet in
		/// the past is left for a later scan.
		/// </summary>
		private void ReadMessages(FileInfo[] files)
		{
			files = SortFiles(files);

			foreach (FileInfo file in files)
			{
				if (file.CreationTime < DateTime.Now)
				{
					try
					{
						var stream = new FileStream(file.FullName, FileMode.Open);

						Message message;
						try
						{
							message = CreateMessage(stream);
						}
						finally
						{
							// The stream is closed before the file is archived, since a file still
							// open here could not be moved.
							stream.Close();
						}

						// A null message still counts as handled: no response is produced, but the
						// file is moved to ARCHIVE.
						if (message != null)
						{
							CreateResponse(message);
						}
						ArchiveMessage(file, false);
					}
					catch (Exception exception)
					{
						LocalAgentTrace.WriteLine(exception.ToString());
						// A failed file goes to ARCHIVE_ERRORS; if that move itself throws, the
						// scan ends, the error is reported and the next tick scans again.
						ArchiveMessage(file, true);
						continue;
					}

				}
			}
		}

		/// <summary>
		/// Subclasses may override this to archive differently. The folder is MessagePath joined
		/// straight to ARCHIVE or ARCHIVE_ERRORS with no separator added, so MessagePath needs a
		/// trailing backslash for the folder to land inside it.
		/// </summary>
		protected virtual void ArchiveMessage(FileInfo file, bool isError)
		{
			string archiveFolderName = string.Empty;

			if (isError)
			{
				archiveFolderName = "ARCHIVE_ERRORS";
			}
			else
			{
				archiveFolderName = "ARCHIVE";
			}
			string archivePath = string.Format("{0}{1}", MessagePath, archiveFolderName);

			if (!Directory.Exists(archivePath))
			{
				Directory.CreateDirectory(archivePath);
			}

			// The ToFileTime prefix, a count of 100-nanosecond ticks, keeps repeated files with
			// the same name from colliding in the archive.
			string archiveFile = string.Format("{0}{1}", DateTime.Now.ToFileTime(), file.Name);

			File.Move(file.FullName, string.Format("{0}\\{1}", archivePath, archiveFile));
		}


		/// <summary>
		/// Wraps the files, sorts them and unwraps them. If a comparison throws, for example on a
		/// matched stamp that is not a valid date, the exception is swallowed and the files keep
		/// whatever order Array.Sort left them in.
		/// </summary>
		private FileInfo[] SortFiles(FileInfo[] files)
		{

			FileInfoWrapper[] sortableFiles = new FileInfoWrapper[files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				sortableFiles[i] = new FileInfoWrapper(files[i]);
			}

			try
			{
				Array.Sort(sortableFiles);
			}
			catch
			{ }

			FileInfo[] sortedFiles = new FileInfo[files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				sortedFiles[i] = sortableFiles[i].Value;
			}
			return sortedFiles;
		}

		private void CreateResponse(Message message)
		{
			// Only MessageResponse instances are written; any other IMessageResponse type comes
			// out of the cast as null and is ignored.
			var response = OnMessageReceived(message) as MessageResponse;

			if (ShouldSendResponse && response != null && response.Response != null)
			{
				// Names are the time with seven digits of the second's fraction, for example
				// 202401312359591234567.hl7, so responses written in the same second stay apart.
				string outputFile = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}",
								DateTime.Now.Year.ToString("0000"),
								DateTime.Now.Month.ToString("00"),
								DateTime.Now.Day.ToString("00"),
								DateTime.Now.Hour.ToString("00"),
								DateTime.Now.Minute.ToString("00"),
								DateTime.Now.Second.ToString("00"),
								DateTime.Now.ToString("fffffff"),
								".hl7");
				// The response path is joined directly to the name, so it needs its trailing
				// separator. CreateNew throws if a file of that name already exists, and that
				// exception sends the source file to ARCHIVE_ERRORS.
				string file = string.Format("{0}{1}", m_responsePath, outputFile);
				FileStream output = new FileStream(file, FileMode.CreateNew);
				output.Write(response.Response, 0, response.Response.Length);
				output.Close();
			}
		}


		/// <summary>
		/// Runs on a thread-pool thread at each interval and only opens the gate for the next scan.
		/// </summary>
		private void m_pollingTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			m_canPoll = true;
		}

		protected string MessagePath
		{
			get { return m_path; }
		}
	}
}
