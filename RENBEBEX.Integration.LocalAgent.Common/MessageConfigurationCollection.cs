using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	/// <summary>
	/// The messages element: one add element per message type, keyed by that type.
	/// </summary>
	public sealed class MessageConfigurationCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new MessageConfigurationElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((MessageConfigurationElement)element).MessageType;
		}
	}

	/// <summary>
	/// A message type by its assembly-qualified name, with its init data and key/value settings.
	/// </summary>
	public sealed class MessageConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("messageType", IsRequired = true, IsKey = true)]
		public string MessageType
		{
			get { return (string)this["messageType"]; }
		}

		[ConfigurationProperty("initData", IsRequired = false)]
		public string InitData
		{
			get { return (string)this["initData"]; }
		}

		[ConfigurationProperty("settings", IsRequired = false)]
		private KeyValueConfigurationCollection SettingsCollection
		{
			get { return (KeyValueConfigurationCollection)this["settings"]; }
		}

		/// <summary>
		/// A new dictionary of the settings element's keys and values on every read.
		/// </summary>
		public IDictionary<string, string> Settings
		{
			get { return SettingsCollection.AllKeys.ToDictionary(key => key, key => SettingsCollection[key].Value); }
		}
	}
}
