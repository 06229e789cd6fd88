/*
 * Base for received messages. Each instance gets a fresh Guid, remembers the endpoint that
 * received it and loads the messageConfiguration section when built. Subclasses override the
 * header properties, which default to empty strings or false. They read per-type settings through
 * Settings, which picks the first configured entry whose type this message belongs to.
 * InvalidMessage carries an exception, and MessageProcessor answers it with its error text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public abstract class Message
	{
		private Guid m_id;
		private IReceiveEndpoint m_receiver;
		private MessageConfiguration m_config;

		protected Message(IReceiveEndpoint receiver)
		{
			m_id = Guid.NewGuid();
			m_receiver = receiver;
			m_config = GetMessageConfiguration();
		}

		public IReceiveEndpoint Receiever { get { return m_receiver; } }
		public Guid ID { get { return m_id; } }
		public virtual string ControlNumber { get { return string.Empty; } }
		public virtual bool IsTestMode { get { return false; } }
		public virtual string Version { get { return string.Empty; } }
		public virtual string Sender { get { return string.Empty; } }
		public virtual string SendingFacility { get { return string.Empty; } }
		public virtual string AcknowledgmentType { get { return string.Empty; } }

		protected IDictionary<string, string> Settings
		{
			get
			{
				// m_config is null when the section is missing.
				if (m_config == null)
					return null;

				// Entries are checked in configuration order, and a base type matches derived
				// messages too, so a general entry placed first hides later, more specific ones.
				foreach (MessageConfigurationElement element in m_config.Messages)
				{
					// An unresolvable type name gives null, and that entry is passed over.
					var type = Type.GetType(element.MessageType);
					if (type != null && type.IsInstanceOfType(this))
						return element.Settings;
				}

				return null;
			}
		}

		private MessageConfiguration GetMessageConfiguration()
		{
			// Called from the constructor, so every new message goes back to ConfigurationManager
			// and writes the configured entries to the trace.
			var config = (MessageConfiguration)ConfigurationManager.GetSection(@"RENBEBEX.Integration.LocalAgent.Service/messageConfiguration");

			if (config != null)
			{
				Trace.WriteLine("Message Count = " + config.Messages.Count);
				foreach (MessageConfigurationElement element in config.Messages)
				{
					Trace.WriteLine(string.Format("\tMessageType {0}, Init Data={1}", element.MessageType, element.InitData));
				}
			}

			return config;
		}
	}

	public class InvalidMessage : Message
	{
		private Exception m_error;

		public InvalidMessage(Exception ex, IReceiveEndpoint receiver)
			: base(receiver)
		{
			m_error = ex;
		}

		public virtual string Message { get { return string.Format("Invalid Message sent.  Error was: {0}", m_error.Message); } }
	}
}
