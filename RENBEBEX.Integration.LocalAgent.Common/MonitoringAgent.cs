using System;

using RENBEBEX.Integration.LocalAgent.Common;

namespace RENBEBEX.Integration.LocalAgent.Monitoring
{
	/// <summary>
	/// Reports errors of one component of the agent, for the account of the given profile, through
	/// LocalAgentTrace.
	/// </summary>
	public sealed class MonitoringAgent
	{
		private string m_component;
		private AuthenticationProfile m_profile;

		public MonitoringAgent(string component, AuthenticationProfile profile)
		{
			m_component = component;
			m_profile = profile;
		}

		/// <summary>
		/// Writes the error with its component, account and ID when the error trace level is on.
		/// </summary>
		public void LogError(Guid id, string message)
		{
			if (LocalAgentTrace.TraceSwitch.TraceError)
				LocalAgentTrace.WriteLine("Monitoring error in {0} for account {1} (ID {2}): {3}", m_component, m_profile.AccountID, id, message);
		}
	}
}
