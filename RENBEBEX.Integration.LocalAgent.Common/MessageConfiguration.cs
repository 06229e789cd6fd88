/*
 * Configuration section holding the optional messages collection that Message searches for
 * per-type settings.
 */
using System.Configuration;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public sealed class MessageConfiguration : ConfigurationSection
	{
		[ConfigurationProperty("messages", IsRequired = false)]
		public MessageConfigurationCollection Messages { get { return (MessageConfigurationCollection)this["messages"]; } }
	}
}
