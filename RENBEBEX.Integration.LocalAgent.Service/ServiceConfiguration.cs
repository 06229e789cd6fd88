/*
 * Reads the service's settings from the application configuration file as a .NET
 * ConfigurationSection: a test-mode flag, account and facility identifiers, credentials, a
 * processor list and an optional message list. Each property reads or writes the section's indexer
 * under its own attribute key, so each indexer key must match the name in its
 * ConfigurationProperty attribute.
 */
using System;
using System.Configuration;

using RENBEBEX.Integration.LocalAgent.Common;

namespace RENBEBEX.Integration.LocalAgent.Service
{
    public sealed class ServiceConfiguration : ConfigurationSection
    {
        [ConfigurationProperty("testMode", IsRequired = true)]
        public Boolean IsTestMode
        {
            get { return (Boolean)base["testMode"]; }
            set { base["testMode"] = value; }
        }

        [ConfigurationProperty("accountID", IsRequired = true)]
        public Int64 AccountID
        {
            get { return (Int64)base["accountID"]; }
            set { base["accountID"] = value; }
        }

        [ConfigurationProperty("facilityID", IsRequired = true)]
        public Int64 FacilityID
        {
            get { return (Int64)base["facilityID"]; }
            set { base["facilityID"] = value; }
        }

        [ConfigurationProperty("userName", IsRequired = true)]
        public String UserName
        {
            get { return (String)base["userName"]; }
            set { base["userName"] = value; }
        }

        [ConfigurationProperty("password", IsRequired = true)]
        public String Password
        {
            get { return (String)base["password"]; }
            set { base["password"] = value; }
        }

        /// <summary>
        /// Has no setter, so the processor entries can only come from the configuration file.
        /// </summary>
        [ConfigurationProperty("processors", IsRequired = true)]
        public MessageProcessorConfigurationCollection MessageProcessors
        {
            get { return (MessageProcessorConfigurationCollection)base["processors"]; }
        }

        /// <summary>
        /// Not required, so a configuration without a messages element still loads.
        /// </summary>
        [ConfigurationProperty("messages", IsRequired = false)]
        public MessageConfigurationCollection Messages
        {
            get { return (MessageConfigurationCollection)base["messages"]; }
        }

        /// <summary>
        /// Builds a new profile on every read, so changes made through the setters appear in later
        /// reads.
        /// </summary>
        public AuthenticationProfile AuthenticationProfile
        {
            get { return (new AuthenticationProfile(AccountID, FacilityID, UserName, Password)); }
        }
    }
}
