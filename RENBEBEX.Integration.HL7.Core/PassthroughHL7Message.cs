using System;
using System.Collections.Generic;
using System.Linq;
using RENBEBEX.Integration.LocalAgent.Common;

namespace RENBEBEX.Integration.HL7.Core
{
    /// <summary>
    /// Passthrough HL7 V2 Message receiver
    /// </summary>
    public class PassthroughHL7Message : Message
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class.
        /// </summary>
        /// <param name="data">message.</param>
        /// <param name="receiver">message source.</param>
        public PassthroughHL7Message(string data, IReceiveEndpoint receiver ) : base(receiver)
        {
            // The MSH header fields exist only after ParseRecords has run, so every header
            // property depends on this call.
            this.m_documentData = data;
            // This throws InvalidMessageException when the first segment is not MSH. Any other
            // malformed header surfaces as an indexing exception from the constructor.
            this.m_records = this.ParseRecords(this.m_documentData);
            this.m_routingConfiguration = (MessageRoutingConfiguration)System.Configuration.ConfigurationManager.GetSection("RENBEBEX.Integration.HL7.Routing/messageRoutingConfiguration");
        }

        /// <summary>
        /// inbound text message 
        /// </summary>
        public string DocumentData
        {
            get { return m_documentData; }
        }

        /// <summary>
        /// control number
        /// </summary>
        public override string ControlNumber
        {
            // The field list returns null past its end, so a short header falls back to the base
            // value. An empty field is returned as is.
            get { return m_MSHRecord[MESSAGE_CONTROL_NUM_INDEX] != null ? m_MSHRecord[MESSAGE_CONTROL_NUM_INDEX] : base.ControlNumber; }
        }

        /// <summary>
        /// Test Mode
        /// </summary>
        public override bool IsTestMode
        {
            get 
            { 
                string sTestMode = this.m_MSHRecord[TEST_MODE_INDEX];
                // A missing or empty flag counts as test mode. Only "T", in either case, marks a
                // filled-in flag as test.
                return ((string.IsNullOrEmpty(sTestMode)) ? true : string.Compare(sTestMode, "T", true) == 0); 
            }
        }

        /// <summary>
        /// HL7 message version
        /// </summary>
        public override string Version
        {
            get { return m_MSHRecord[HL7_VERSION_INDEX] != null ? m_MSHRecord[HL7_VERSION_INDEX] : base.Version; }
        }

        /// <summary>
        /// sender
        /// </summary>
        public override string Sender
        {
            get { return m_MSHRecord[SENDER_INDEX] != null ? m_MSHRecord[SENDER_INDEX] : base.Sender; }
        }

        /// <summary>
        /// sending facility
        /// </summary>
        public override string SendingFacility
        {
            get { return m_MSHRecord[SENDING_FACILITY_INDEX] != null ? m_MSHRecord[SENDING_FACILITY_INDEX] : base.SendingFacility; }
        }

        /// <summary>
        /// receiving facility
        /// </summary>
        public string ReceivingFacility
        {
            get { return m_MSHRecord[RECEIVING_FACILITY_INDEX]; }
        }

        /// <summary>
        /// HL7 message type
        /// </summary>
        public string HL7MessageType
        {
            get { return m_MSHRecord[MESSAGE_TYPE_INDEX]; }
        }

        /// <summary>
        /// route configuration
        /// </summary>
        public MessageRoutingConfigurationElement RoutingRule
        {
            // Sender is MSH-3 and ReceivingFacility is MSH-6.
            get { return m_routingConfiguration.GetRoutingRule(this.Sender, this.ReceivingFacility); }
        }

        /// <summary>
        /// Splits the message into segments, fixes the delimiters from the MSH segment, and keeps
        /// the header fields.
        /// </summary>
        protected List<string> ParseRecords(string hl7Data)
        {
            // Segments are separated by carriage returns only. Line feeds are stripped below.
            string[] records = hl7Data.Split('\r');

            // Process Header values: Process the header in order to set up the record and
            // field delim values. We do this "inline" to enable the possibility of supporting
            // a parser that doesn't use the standard HL7 encode characters.
            this.ProcessHeaderRecord(records[0]);

            List<string> parsedRecords = new List<string>();
            foreach (string record in records)
            {
                // Here we'll throw out any extraneous linefeeds
                // that might be in the message from a misbehaved client.
                string tempRecord = record.Replace("\n", "");
                // Segments with fewer than three non-blank characters are dropped, so blank lines
                // between segments vanish.
                if (tempRecord.Trim().Length >= 3)
                {
                    parsedRecords.Add(tempRecord);
                }
            }

            // If every segment was dropped, this indexing throws instead of
            // InvalidMessageException.
            this.ValidateHeader(parsedRecords[0]);

            return parsedRecords;
        }

        /// <summary>
        /// Parses the specified MSH header and initializes the record/field
        /// delimiters.
        /// </summary>
        /// <param name="mshHeader">The complete HL7 MSH header record.</param>
        protected virtual void ProcessHeaderRecord(string mshHeader)
        {
            // Validation: The message must be an MSH message, or is invalid.
            if (!mshHeader.StartsWith("MSH"))
            {
                throw new InvalidMessageException("Invalid Header record.");
            }

            // In MSH the delimiters sit at fixed positions, for example "MSH|^~\&" gives '|', '^'
            // and '~'. A header shorter than six characters throws here.
            this.m_fieldDelimiter = mshHeader[3];
            this.m_elementDelimiter = mshHeader[4];
            this.m_repeatDelimiter = mshHeader[5];
        }

        /// <summary>
        /// Validates that the specified header record is a valid MSH header.
        /// </summary>
        /// <param name="record">The MSH header record.</param>
        protected virtual void ValidateHeader(string record)
        {
            if (!record.StartsWith("MSH"))
            {
                throw new InvalidMessageException("Invalid Header record.");
            }

            // Remove a trailing carriage return that may end our MSH record.
            if (record.EndsWith("\r"))
            {
                record = record.Substring(0, record.Length - 1);
            }

            // Splitting on the field delimiter makes index n hold MSH-(n+1), because MSH-1 is the
            // delimiter itself. For example, "MSH|^~\&|APP" gives index 2 = "APP" (MSH-3).
            this.m_MSHRecord = new HL7FieldList(record.Split(this.m_fieldDelimiter));
        }

        /// <summary>
        /// contains list of lines/records
        /// </summary>
        private List<string> m_records;

        private HL7FieldList m_MSHRecord;

        private char m_fieldDelimiter;

        private char m_elementDelimiter;

        private char m_repeatDelimiter;

        private string m_version;

        private MessageRoutingConfiguration m_routingConfiguration;

        /// <summary>
        /// Each index below is one less than the MSH field number, for example 9 is MSH-10, the
        /// control ID.
        /// </summary>
        private const int SENDER_INDEX = 2;

        private const int SENDING_FACILITY_INDEX = 3;

        private const int RECEIVER_INDEX = 4;

        private const int RECEIVING_FACILITY_INDEX = 5;

        private string m_documentData;

        private const int MESSAGE_TYPE_INDEX = 8;

        private const int MESSAGE_CONTROL_NUM_INDEX = 9;

        private const int TEST_MODE_INDEX = 10;

        private const int HL7_VERSION_INDEX = 11;
    }
}
