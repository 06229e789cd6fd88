/*
 * Base for processors that own a set of receive endpoints. Start keeps the initialization data,
 * loads the optional crosswalk, then subscribes to and starts each endpoint. Every received
 * message then comes back through ProcessMessageInternal, which passes it to the subclass's
 * ProcessMessage and returns the result's response to the endpoint. Endpoint errors are logged as
 * exceptions through LogMessage.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public abstract class MessageProcessor : IMessageProcessor
	{
		private ProcessorInitializationInfo m_initInfo;
		private RENBEBEX.Integration.Codes.Crosswalk.Crosswalk m_crosswalk;

		/// <summary>
		/// Read by both Start and Stop, so it must return the same endpoint instances each time for
		/// Stop to reach the ones that were started.
		/// </summary>
		protected abstract IList<IReceiveEndpoint> ReceiveEndpoints { get; }
		protected abstract IMessageProcessingResult ProcessMessage(Message message);

		protected MessageProcessor()
		{
			m_crosswalk = null;
		}

		public virtual void Start(ProcessorInitializationInfo info)
		{
			m_initInfo = info;

			if (LocalAgentTrace.TraceSwitch.TraceInfo)
				LocalAgentTrace.WriteLine("Starting Message Processor {0}", GetType().Name);

			// A crosswalk that fails to load is logged as a warning and Crosswalk stays null; the
			// endpoints are still started.
			try
			{
				if (!string.IsNullOrEmpty(info.CrosswalkFilePath))
				{
					m_crosswalk = RENBEBEX.Integration.Codes.Crosswalk.Crosswalk.Load(info.CrosswalkFilePath);
				}
			}
			catch (Exception e)
			{
				LogMessage(EventLogEntryType.Warning, "Unable to load crosswalk file. Error was: {0}", e.ToString());
			}

			foreach (IReceiveEndpoint endpoint in ReceiveEndpoints)
			{
				if (LocalAgentTrace.TraceSwitch.TraceInfo)
					LocalAgentTrace.WriteLine("Starting Receive Endpoint {0}", endpoint.GetType().Name);

				endpoint.MessageReceived += new MessageReceievedHandler(ProcessMessageInternal);
				endpoint.ErrorOccured += new ErrorEventHandler(ProcessEndpointError);
				endpoint.Start();

				if (LocalAgentTrace.TraceSwitch.TraceInfo)
					LocalAgentTrace.WriteLine("Started Receive Endpoint {0}", endpoint.GetType().Name);
			}
		}

		public void Stop()
		{
			foreach (IReceiveEndpoint endpoint in ReceiveEndpoints)
			{
				endpoint.Stop();
			}
		}

		/// <summary>
		/// These properties read the data given to Start and throw NullReferenceException if used
		/// before it.
		/// </summary>
		protected EventLog EventLog
		{
			get { return m_initInfo.EventLog; }
		}

		protected bool IsTestMode
		{
			get { return m_initInfo.IsTestMode; }
		}

		protected AuthenticationProfile AuthenticationProfile
		{
			get { return m_initInfo.AuthenticationProfile; }
		}

		protected RENBEBEX.Integration.Codes.Crosswalk.Crosswalk Crosswalk
		{
			get { return m_crosswalk; }
		}

		protected IDictionary<string, string> Settings
		{
			get { return m_initInfo.Settings; }
		}

		protected void LogException(Exception error)
		{
			LogMessage(EventLogEntryType.Error, "Unhandled exception occured.\r\nError was:\r\n{0}", error.ToString());
		}

		protected void LogMessage(EventLogEntryType eventType, string format, params object[] args)
		{
			// Errors and warnings reach the trace whenever the switch is at Error level or above;
			// other entry types need Info level. The event log gets every entry when one was
			// supplied.
			if (LocalAgentTrace.TraceSwitch.TraceError &&
			   (eventType == EventLogEntryType.Error ||
				eventType == EventLogEntryType.Warning ||
				LocalAgentTrace.TraceSwitch.TraceInfo))
			{
				LocalAgentTrace.WriteLine(format, args);
			}

			if (EventLog != null)
				EventLog.WriteEntry(string.Format(format, args), eventType);
		}

		private IMessageResponse ProcessMessageInternal(Message message)
		{
			// Invalid messages are answered with their error text without reaching ProcessMessage;
			// a null result means no response.
			if (message is InvalidMessage)
				return new InvalidMessageResponse((InvalidMessage)message);

			IMessageProcessingResult result = ProcessMessage(message);
            if (result != null)
		        return result.CreateResponse();

		    return null;
		}

		private void ProcessEndpointError(object sender, ErrorEventArgs e)
		{
			LogException(e.GetException());
		}
	}
}
