using System.Net.Sockets;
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
			Assert.Contains("Unable to load crosswalk file", m_agent.Trace);

			using (var client = new TcpClient("127.0.0.1", 10891))
				Assert.True(client.Connected);
		}
	}
}
