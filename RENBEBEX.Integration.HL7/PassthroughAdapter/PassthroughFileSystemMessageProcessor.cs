/*
 * Receives HL7 messages through a file-system receive endpoint and forwards each one to the remote
 * inbound web service. The endpoint is configured with a polling frequency, message path and
 * response path. ReceiveEndpoints builds that single endpoint from the processor's Settings and
 * falls back to the constants at the bottom when a key is absent. TransmitMessage normalises the
 * document's trailing characters, encodes it as ASCII and sends it with the routing rule's vendor,
 * account and interface type; any failure is logged to monitoring and rethrown. All three
 * Create*Result overrides build their results with MLLP framing turned off.
 */
using System;
using System.Text;
using System.Collections.Generic;

using RENBEBEX.Integration.LocalAgent.Common;
using RENBEBEX.Integration.LocalAgent.Monitoring;
using RENBEBEX.Integration.HL7.Communications;
using RENBEBEX.Integration.HL7.Core;

namespace RENBEBEX.Integration.HL7.PassthroughAdapter
{
    /// <summary>
    /// This class is a concrete example of a message processor that handles HL7 messages. 
    /// It creates an endpoint and sends a message for each message that it receives.
    /// </summary>
    public sealed class PassthroughFileSystemMessageProcessor : PassthroughHL7MessageProcessor
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public PassthroughFileSystemMessageProcessor() : base()
        {
        }
        #endregion

        #region Instance properties
        /// <summary>
        /// Return default list of receive endpoints.
        /// </summary>
        protected override IList<IReceiveEndpoint> ReceiveEndpoints
        {
            get
            {
                // The list is built on first access and then cached, so Settings are read only
                // once and later changes to them do not reach the endpoint. Once built, it holds
                // exactly one endpoint.
                if (m_endpoints == null)
                {
                    m_endpoints = new List<IReceiveEndpoint>();
                    m_endpoints.Add(new PassthroughFileSystemReceiveEndpoint(PollingFrequency , MessagePath, ResponsePath, ShouldSendResponses, base.AuthenticationProfile));
                }
                // AsReadOnly returns a wrapper, so callers cannot add endpoints to or remove them
                // from the cached list.
                return m_endpoints.AsReadOnly();
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Override to convert HL7 ADT Message to a data format and
        /// transmit externally to the Integration System.
        /// </summary>
        /// <param name="message">The message to convert and transmit</param>
        protected override string TransmitMessage(PassthroughHL7Message message)
        {
            if (LocalAgentTrace.TraceSwitch.TraceInfo)
                LocalAgentTrace.WriteLine("PassthroughHL7MessageProcessor::Sending Message ID {0}", message.ID.ToString());

            string response = ""; // Default is no response.
            try
            {
                String hl7Message = message.DocumentData;
                string vendorId = message.RoutingRule.VendorInterfaceID;
                string accountId = message.RoutingRule.AccountID.ToString();
                string interfaceType = message.RoutingRule.InterfaceType;
                ASCIIEncoding encoding = new ASCIIEncoding();
                string messageData = hl7Message;
                // A final character 28, the MLLP end-block byte, is dropped. A null or empty
                // document throws here, inside the try, so it is reported as a send failure.
                if (hl7Message[hl7Message.Length - 1] == (char) 28)
                {
                    messageData = hl7Message.Remove(hl7Message.Length - 1); // removing MLLP footer when sending request to BizTalk.
                }
                // Worked examples: "MSH|a\rPID|b" followed by char 28 becomes "MSH|a\rPID|b\r". A
                // document holding only char 28 becomes "\r". Text already ending in \r is left
                // unchanged.
                if (messageData.Length == 0 || messageData[messageData.Length - 1] != '\r') // Just to make sure a segment terminator \r is there.
                {
                    messageData += '\r';
                }
                // ASCIIEncoding replaces every character above 127 with '?', so non-ASCII text
                // does not survive into the bytes sent.
                byte[] hl7Content = encoding.GetBytes(messageData);

                // A new client is created for each message. It adds the profile's user name,
                // password and account ID as HTTP headers on every request and takes its URL from
                // the application settings.
                MessageInboundService service = new MessageInboundService(base.AuthenticationProfile);
                // This is a synchronous call. The returned string is the remote reply and becomes
                // this method's result.
                response = service.InvokeEHSHL7ADTInbound(hl7Content, vendorId, accountId, interfaceType);

                if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                    LocalAgentTrace.WriteLine("PassthroughFileSystemMessageProcessor::Remote system reports successful processing of Message ID: {0}", message.ID);
            }
            catch (Exception e)
            {
                if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                    LocalAgentTrace.WriteLine("PassthroughFileSystemMessageProcessor::Error in sending HL7Message to Remote system. Message ID: {0}", message.ID);
                // Only the message ID goes to monitoring here; the exception itself travels on as
                // the inner exception of the one thrown below.
                MonitoringAgent monitoringAgent = new MonitoringAgent("Passthrough", base.AuthenticationProfile);
                monitoringAgent.LogError(default(Guid), "PassthroughFileSystemMessageProcessor::Error in sending HL7Message to Remote system. Message ID: " + message.ID.ToString());
                // The failure is passed on, so the sender gets a NAK and not a response that
                // reads as processed.
                throw new ApplicationException("Error in sending HL7Message to Remote system.", e);
            }

            return response;
        }

        /// <summary>
        /// Override to construct message processing failure response.
        /// </summary>
        protected override IMessageProcessingResult CreateFailureResult(
            Message msg,
            Exception e)
        {
            if (LocalAgentTrace.TraceSwitch.TraceError)
                LocalAgentTrace.WriteLine("Message ID {0} failed.  Error was: {1}",
                msg.ID.ToString(), e.ToString());

            // e.ToString() is used, so monitoring receives the exception type, message and stack
            // trace.
            MonitoringAgent monitoringAgent = new MonitoringAgent("Passthrough", base.AuthenticationProfile);
            monitoringAgent.LogError(default(Guid), "PassthroughFileSystemMessageProcessor::Message ID " + msg.ID.ToString() + " failed.  Error was: " + e.ToString());

            // With MLLP off, the ACK bytes carry no 0x0b header or 0x1c footer. The generated MSA
            // holds AE and the exception's message.
            IMessageProcessingResult result =
                new PassthroughMessageProcessingFailure(msg, e, false);

            if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                LocalAgentTrace.WriteLine("Created NACK for Message ID {0}.", msg.ID.ToString());

            return result;
        }

        /// <summary>
        /// Override to construct message processing success response.
        /// </summary>
        protected override IMessageProcessingResult CreateSuccessResult(Message msg)
        {
            if (LocalAgentTrace.TraceSwitch.TraceInfo)
                LocalAgentTrace.WriteLine("Successfully processed Message ID {0}.",
                msg.ID.ToString());

            // This produces a generated, unframed ACK whose MSA status is AA.
            IMessageProcessingResult result =
                new PassthroughMessageProcessingSuccess(msg, false);

            if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                LocalAgentTrace.WriteLine("Created ACK for Message ID {0}.", msg.ID.ToString());

            return result;
        }

        /// <summary>
        /// Override to construct message processing success response.
        /// </summary>
        protected override IMessageProcessingResult CreatePassthroughResult(Message msg, string ackMessage)
        {
            if (LocalAgentTrace.TraceSwitch.TraceInfo)
                LocalAgentTrace.WriteLine("Successfully processed Message ID {0}.",
                msg.ID.ToString());

            // When the remote reply text is non-empty, it is used verbatim as the ACK body. When
            // it is empty, a generated MSH and MSA pair with an empty status is produced instead.
            IMessageProcessingResult result =
                new PassthroughMessageProcessingAck(msg, false, ackMessage);

            if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                LocalAgentTrace.WriteLine("Created ACK for Message ID {0}. Use MLLP = {1}.",
                    msg.ID.ToString(), false.ToString());

            return result;
        }

        /// <summary>
        /// Only a missing key falls back to DEFAULT_FREQUENCY. A present but non-numeric value
        /// throws FormatException, and a value outside the Int32 range throws OverflowException.
        /// </summary>
        private int PollingFrequency
        {
            get
            {
                string frequencyString;
                if (base.Settings.TryGetValue("pollingFrequency", out frequencyString))
                    return Int32.Parse(frequencyString);
                else
                    return DEFAULT_FREQUENCY;
            }
        }

        private string MessagePath
        {
            get
            {
                string messagePathString;
                // The value is returned exactly as stored in Settings. The default ends with a
                // path separator.
                if (base.Settings.TryGetValue("messagePath", out messagePathString))
                    return messagePathString;
                else
                    return DEFAULT_MESSAGEPATH;
            }
        }

        private string ResponsePath
        {
            get
            {
                string responsePathString;
                if (base.Settings.TryGetValue("responsePath", out responsePathString))
                    return responsePathString;
                else
                    return DEFAULT_RESPONSEPATH;
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// These defaults apply only when the matching key is missing from Settings.
        /// </summary>
        const int DEFAULT_FREQUENCY = 60000;
        const string DEFAULT_MESSAGEPATH = "C:\\HL7Messages\\";
        const string DEFAULT_RESPONSEPATH = "C:\\HL7Responses\\";
        #endregion

        #region Member Variables
        /// <summary>
        /// This field stays null until ReceiveEndpoints first runs.
        /// </summary>
        List<IReceiveEndpoint> m_endpoints;        
        #endregion
    }
}
