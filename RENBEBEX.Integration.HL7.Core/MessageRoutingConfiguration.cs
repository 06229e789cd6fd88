using System;
using System.Configuration;
using System.Xml.Serialization;

namespace RENBEBEX.Integration.HL7.Core
{
    public sealed class MessageRoutingConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Used for authentication to the destination
        /// </summary>
        [ConfigurationProperty("defaultAccountID", IsRequired = true)]
        public Int64 DefaultAccountID
        {
            get { return (Int64)this["defaultAccountID"]; }
            set { this["defaultAccountID"] = value; }
        }

        /// <summary>
        /// Used for authentication to the destination
        /// </summary>
        [ConfigurationProperty("defaultUserName", IsRequired = true)]
        public string DefaultUserName
        {
            get { return (string)this["defaultUserName"]; }
            set { this["defaultUserName"] = value; }
        }

        /// <summary>
        /// Used for authentication to the destination
        /// </summary>
        [ConfigurationProperty("defaultPassword", IsRequired = true)]
        public string DefaultPassword
        {
            get { return (string)this["defaultPassword"]; }
            set { this["defaultPassword"] = value; }
        }

        /// <summary>
        /// Used to identify the destination interface for the senders configured for this location
        /// </summary>
        [ConfigurationProperty("defaultVendorInterfaceID", IsRequired = true)]
        public string DefaultVendorInterfaceID
        {
            get { return (string)this["defaultVendorInterfaceID"]; }
            set { this["defaultVendorInterfaceID"] = value; }
        }

        /// <summary>
        /// Used to identify the destination interface for the senders configured for this location
        /// </summary>
        [ConfigurationProperty("defaultInterfaceType", IsRequired = true)]
        public string DefaultInterfaceType
        {
            get { return (string)this["defaultInterfaceType"]; }
            set { this["defaultInterfaceType"] = value; }
        }

        /// <summary>
        /// Optional Routing Rules
        /// </summary>
        [ConfigurationProperty("routingRules", IsRequired = true)]
        public MessageRoutingConfigurationCollection RoutingRules
        {
            get { return (MessageRoutingConfigurationCollection)this["routingRules"]; }
        }

        /// <summary>
        /// Finds the rule whose MSH3 and MSH6 match the given values, ignoring case.
        /// </summary>
        public MessageRoutingConfigurationElement GetRoutingRule(string MSH3, string MSH6)
        {
            MessageRoutingConfigurationElement messageRouting = null;

            if (this.RoutingRules.Count > 0)
            {
                foreach (MessageRoutingConfigurationElement element in this.RoutingRules)
                {
                    // The loop does not stop at a match, so the last matching rule wins when rules
                    // duplicate a pair.
                    if ((string.Compare(element.MSH3, MSH3, StringComparison.OrdinalIgnoreCase) == 0) && (string.Compare(element.MSH6, MSH6, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        messageRouting = element;
                    }
                }
            }

            // Defaults are used when no rule matches, also when there are no rules. The result is
            // a new element each time and is not added to the collection.
            if (messageRouting == null)
            {
                messageRouting = new MessageRoutingConfigurationElement();
                messageRouting.VendorInterfaceID = this.DefaultVendorInterfaceID;
                messageRouting.AccountID = this.DefaultAccountID;
                messageRouting.UserName = this.DefaultUserName;
                messageRouting.Password = this.DefaultPassword;
                messageRouting.InterfaceType = this.DefaultInterfaceType;
            }
            
            return messageRouting;
        }
    }
}
