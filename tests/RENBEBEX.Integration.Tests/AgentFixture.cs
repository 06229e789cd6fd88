using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RENBEBEX.Integration.LocalAgent.Common;
using RENBEBEX.Integration.LocalAgent.Service;
using Xunit;

// Mono's configuration system can hand a section to one thread while another is still loading it,
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENBEBEX.Integration.Tests
{
	/// <summary>
	/// Starts, once for the "Agent" tests, the inbound web service stand-in on the port that the
	/// program's App.config points at, the program itself as a user does, from a folder of its own
	/// that its App.config names for its in and out folders instead of /tmp/hl7, and the processors
	/// of this assembly's App.config through the program's own start. Under Mono
	/// the web service URL is read from the config of the entry program only, so messages reach the
	/// stand-in through the started program. The stand-in's lines and the trace are kept.
	/// </summary>
	public sealed class AgentFixture : IDisposable
	{
		private readonly StringWriter m_serviceLog = new StringWriter();
		private readonly StringWriter m_trace = new StringWriter();
		private readonly Process m_program;
		private readonly HttpListener m_service;

		public AgentFixture()
		{
			Console.SetOut(TextWriter.Synchronized(m_serviceLog));
			m_service = InboundWebService.Program.Listen(8180);
			new Thread(() => InboundWebService.Program.Serve(m_service)) { IsBackground = true }.Start();

			Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Folder, "in"));
			Directory.CreateDirectory(Path.Combine(Folder, "out"));
			foreach (string file in Directory.GetFiles(Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath), "RENBEBEX.Integration.*"))
				File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
			string program = Path.Combine(Folder, "RENBEBEX.Integration.LocalAgent.Service.exe");
			File.WriteAllText(program + ".config", File.ReadAllText(program + ".config").Replace("/tmp/hl7/", Folder + "/"));
			var startInfo = new ProcessStartInfo("mono", program) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true };
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			m_program = Process.Start(startInfo);
			m_program.OutputDataReceived += delegate { };
			m_program.BeginOutputReadLine();

			System.Diagnostics.Trace.Listeners.Add(new TextWriterTraceListener(TextWriter.Synchronized(m_trace)));
			Processors = Program.StartProcessors((ServiceConfiguration)ConfigurationManager.GetSection("RENBEBEX.Integration.LocalAgent.Service/serviceConfiguration"));
		}

		/// <summary>
		/// The folder of the started program, which polls its "in" folder and answers in "out".
		/// </summary>
		public string Folder { get; private set; }

		public IList<IMessageProcessor> Processors { get; private set; }

		public string ServiceLog
		{
			get { return m_serviceLog.ToString(); }
		}

		public string Trace
		{
			get { return m_trace.ToString(); }
		}

		/// <summary>
		/// Runs the action while the inbound web service stand-in is stopped, as when the remote
		/// service is down, then serves again.
		/// </summary>
		public void WithServiceDown(Action action)
		{
			m_service.Stop();
			try
			{
				action();
			}
			finally
			{
				m_service.Start();
				new Thread(() => InboundWebService.Program.Serve(m_service)) { IsBackground = true }.Start();
			}
		}

		public void Dispose()
		{
			m_program.Kill();
			m_program.WaitForExit();
			Directory.Delete(Folder, true);
		}

		/// <summary>
		/// An ADT message from LAB/FAC to AGENT/GENERAL, the MSH-3/MSH-6 pair of the routing rules of
		/// the App.config files.
		/// </summary>
		public static string Adt(string controlID, string messageType = "ADT^A01")
		{
			return string.Format("MSH|^~\\&|LAB|FAC|AGENT|GENERAL|20261214101500||{0}|{1}|P|2.3\rPID|1||12345||DOE^JOHN\r", messageType, controlID);
		}

		public static string Frame(string message)
		{
			return "\u000B" + message + "\u001C\r";
		}

		/// <summary>
		/// Starts a processor as the program does, with the given test mode and settings. It starts
		/// on the thread pool: its BackgroundWorker reports to the current SynchronizationContext,
		/// and the one of a test waits for every operation started in it to end.
		/// </summary>
		public static void Start(IMessageProcessor processor, bool isTestMode, IDictionary<string, string> settings)
		{
			Task.Run(() => processor.Start(new ProcessorInitializationInfo(new AuthenticationProfile(1001, 7, "agent", "secret"), null, isTestMode, null, settings))).Wait();
		}

		/// <summary>
		/// Sends each text in a write of its own on one connection, then reads until what came back
		/// ends with the given text.
		/// </summary>
		public static string SendMllp(int port, string endOfReply, params string[] writes)
		{
			using (TcpClient client = Connect(port))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 10000;
				foreach (string text in writes)
				{
					byte[] bytes = Encoding.ASCII.GetBytes(text);
					stream.Write(bytes, 0, bytes.Length);
					Thread.Sleep(200);
				}

				var received = new StringBuilder();
				var buffer = new byte[4096];
				int read;
				while (!received.ToString().EndsWith(endOfReply) && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
					received.Append(Encoding.ASCII.GetString(buffer, 0, read));
				return received.ToString();
			}
		}

		/// <summary>
		/// Connects to a processor's port, waiting up to five seconds for its listener to start.
		/// </summary>
		public static TcpClient Connect(int port)
		{
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					return new TcpClient("127.0.0.1", port);
				}
				catch (SocketException) when (attempt < 50)
				{
					Thread.Sleep(100);
				}
			}
		}
	}

	[CollectionDefinition("Agent")]
	public class AgentCollection : ICollectionFixture<AgentFixture>
	{
	}
}
