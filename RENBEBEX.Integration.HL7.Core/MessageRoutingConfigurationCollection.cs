using System;
using System.Configuration;

namespace RENBEBEX.Integration.HL7.Core
{
    /// <summary>
    /// The routingRules element. Rules may repeat an MSH3/MSH6 pair, so each rule is kept under its
    /// own key and GetRoutingRule decides between them.
    /// </summary>
    public sealed class MessageRoutingConfigurationCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new MessageRoutingConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((MessageRoutingConfigurationElement)element).Key;
        }
    }

    /// <summary>
    /// Routes messages whose MSH-3 and MSH-6 match to a vendor interface, account and interface type.
    /// </summary>
    public sealed class MessageRoutingConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Tells this rule apart from the others in its collection, even from one with the same values.
        /// </summary>
        internal readonly Guid Key = Guid.NewGuid();

        [ConfigurationProperty("MSH3", IsRequired = false)]
        public string MSH3
        {
            get { return (string)this["MSH3"]; }
            set { this["MSH3"] = value; }
        }

        [ConfigurationProperty("MSH6", IsRequired = false)]
        public string MSH6
        {
            get { return (string)this["MSH6"]; }
            set { this["MSH6"] = value; }
        }

        [ConfigurationProperty("vendorInterfaceID", IsRequired = false)]
        public string VendorInterfaceID
        {
            get { return (string)this["vendorInterfaceID"]; }
            set { this["vendorInterfaceID"] = value; }
        }

        [ConfigurationProperty("accountID", IsRequired = false)]
        public Int64 AccountID
        {
            get { return (Int64)this["accountID"]; }
            set { this["accountID"] = value; }
        }

        [ConfigurationProperty("userName", IsRequired = false)]
        public string UserName
        {
            get { return (string)this["userName"]; }
            set { this["userName"] = value; }
        }

        [ConfigurationProperty("password", IsRequired = false)]
        public string Password
        {
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }

        [ConfigurationProperty("interfaceType", IsRequired = false)]
        public string InterfaceType
        {
            get { return (string)this["interfaceType"]; }
            set { this["interfaceType"] = value; }
        }
    }
}
