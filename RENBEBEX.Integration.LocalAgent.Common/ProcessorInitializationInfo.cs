/*
 * Immutable bundle passed to MessageProcessor.Start. A null EventLog means log entries go only to
 * the trace, and a null or empty CrosswalkFilePath skips loading a crosswalk.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public sealed class ProcessorInitializationInfo
	{
		public readonly EventLog EventLog;
		public readonly bool IsTestMode;
		public readonly AuthenticationProfile AuthenticationProfile;
		public readonly IDictionary<string, string> Settings;
		public readonly string CrosswalkFilePath;

		public ProcessorInitializationInfo(AuthenticationProfile authenticationProfile, EventLog log, bool isTestMode, string crosswalkFilePath, IDictionary<string, string> settings)
		{
			EventLog = log;
			IsTestMode = isTestMode;
			AuthenticationProfile = authenticationProfile;
			CrosswalkFilePath = crosswalkFilePath;
			Settings = settings;
		}
	}
}
