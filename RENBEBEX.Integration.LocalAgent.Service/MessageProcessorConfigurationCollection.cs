using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace RENBEBEX.Integration.LocalAgent.Service
{
	/// <summary>
	/// The processors element: one add element per processor type, keyed by that type.
	/// </summary>
	public sealed class MessageProcessorConfigurationCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new MessageProcessorConfigurationElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((MessageProcessorConfigurationElement)element).Type;
		}
	}

	/// <summary>
	/// A processor by its assembly-qualified type name, with an optional crosswalk file and the
	/// key/value settings passed to its Start.
	/// </summary>
	public sealed class MessageProcessorConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("type", IsRequired = true, IsKey = true)]
		public string Type
		{
			get { return (string)this["type"]; }
		}

		[ConfigurationProperty("crosswalkFile", IsRequired = false)]
		public string CrosswalkFile
		{
			get { return (string)this["crosswalkFile"]; }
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
