using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using RENBEBEX.Integration.LocalAgent.Common;
using RENBEBEX.Integration.LocalAgent.Service;
using Xunit;

namespace RENBEBEX.Integration.Tests
{
	/// <summary>
	/// Starts the inbound web service stand-in on the port that App.config points the agent at, then
	/// the configured processors through the program's own start, once for the "Agent" tests. The
	/// stand-in's lines and the agent's trace are kept for the tests to read.
	/// </summary>
	public sealed class AgentFixture
	{
		private readonly StringWriter m_serviceLog = new StringWriter();
		private readonly StringWriter m_trace = new StringWriter();

		public AgentFixture()
		{
			Console.SetOut(TextWriter.Synchronized(m_serviceLog));
			var listener = InboundWebService.Program.Listen(18180);
			new Thread(() => InboundWebService.Program.Serve(listener)) { IsBackground = true }.Start();

			System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(TextWriter.Synchronized(m_trace)));
			Processors = Program.StartProcessors((ServiceConfiguration)ConfigurationManager.GetSection("RENBEBEX.Integration.LocalAgent.Service/serviceConfiguration"));
		}

		public IList<IMessageProcessor> Processors { get; private set; }

		public string ServiceLog
		{
			get { return m_serviceLog.ToString(); }
		}

		public string Trace
		{
			get { return m_trace.ToString(); }
		}
	}

	[CollectionDefinition("Agent")]
	public class AgentCollection : ICollectionFixture<AgentFixture>
	{
	}
}
