/*
 * Checks the processors that the Agent fixture started. One is the processor of this assembly's
 * App.config, running in this process. The other is the program's own processor, which reaches the
 * inbound web service.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using RENBEBEX.Integration.HL7.PassthroughAdapter;
using Xunit;

namespace RENBEBEX.Integration.Tests
{
	[Collection("Agent")]
	public class LocalAgentTests
	{
		private readonly AgentFixture m_agent;

		public LocalAgentTests(AgentFixture agent)
		{
			m_agent = agent;
		}

		[Fact]
		public void ConfiguredProcessorListensAndAMissingCrosswalkIsOnlyAWarning()
		{
			Assert.IsType<PassthroughMessageProcessor>(Assert.Single(m_agent.Processors));
			// A crosswalk file that cannot be loaded is traced, yet the processor still listens.
			Assert.Contains("Unable to load crosswalk file", m_agent.Trace);

			using (TcpClient client = AgentFixture.Connect(10891))
				Assert.True(client.Connected);
		}

		[Fact]
		public void FramedAdtMessageGetsTheAckThatTheInboundServiceBuiltForIt()
		{
			string ack = AgentFixture.SendMllp(10791, "\u001C\r", AgentFixture.Frame(AgentFixture.Adt("MLLP1")));

			Assert.StartsWith("\u000BMSH|^~\\&|AGENT|GENERAL|LAB|FAC|", ack);
			Assert.EndsWith("||ACK|MLLP1|P|2.3\rMSA|AA|MLLP1\r\u001C\r", ack);
			// The web service call carries the profile's user and account in headers. Its body
			// carries the routing rule's vendor, account and interface type.
			Assert.Contains("SC_USERNAME=agent SC_ACCOUNTID=1001 vendorId=V-LAB accountId=2002 interfaceType=ORU MSH=MSH|^~\\&|LAB|FAC|AGENT|GENERAL|20261214101500||ADT^A01|MLLP1|", m_agent.ServiceLog);

			m_agent.WithServiceDown(() => Assert.EndsWith("\rMSA|AE|MLLPDOWN|Error in sending HL7Message to Remote system.\r\u001C\r",
				AgentFixture.SendMllp(10791, "\u001C\r", AgentFixture.Frame(AgentFixture.Adt("MLLPDOWN")))));
		}

		[Fact]
		public void EndpointsReportAPortInUseAndAMissingMessageFolder()
		{
			// Only trace written after this point is checked. Within five seconds, a second
			// processor on the fixture's port 10891 must trace a SocketException, and the file
			// processor must trace a DirectoryNotFoundException for its missing folder.
			int traced = m_agent.Trace.Length;
			AgentFixture.Start(new PassthroughMessageProcessor(), false, new Dictionary<string, string> { { "port", "10891" } });
			var files = new PassthroughFileSystemMessageProcessor();
			AgentFixture.Start(files, false, new Dictionary<string, string> { { "pollingFrequency", "100" }, { "messagePath", Path.Combine(m_agent.Folder, "missing") + "/" } });

			for (int attempt = 0; attempt < 50 && !(m_agent.Trace.Substring(traced).Contains("SocketException") && m_agent.Trace.Substring(traced).Contains("DirectoryNotFoundException")); attempt++)
				Thread.Sleep(100);
			files.Stop();

			Assert.Contains("SocketException", m_agent.Trace.Substring(traced));
			Assert.Contains("DirectoryNotFoundException", m_agent.Trace.Substring(traced));
		}
	}
}
