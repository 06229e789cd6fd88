/*
 * Receives HL7 messages on a TCP port through an MLLP receive endpoint and forwards each one to
 * the remote inbound web service. It then builds the acknowledgment result for the sender. Port,
 * timeout and MLLP use come from the processor's Settings, each with a default when its key is
 * missing. TransmitMessage drops a trailing end-block character, encodes the text as ASCII and
 * returns the service's reply; failures are logged to monitoring and rethrown. Unlike the
 * file-based processor, no segment terminator is appended before sending, and results are
 * MLLP-framed unless the useMLLP setting turns framing off.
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
    public sealed class PassthroughMessageProcessor : PassthroughHL7MessageProcessor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PassthroughMessageProcessor() : base()
        {
        }

        #region Instance Properties
        /// <summary>
        /// Return default list of receive endpoints.
        /// </summary>
        protected override IList<IReceiveEndpoint> ReceiveEndpoints
        {
            get
            {
                // The endpoint is created once, on first access, with the port, response flag and
                // timeout read at that moment. Later Settings changes do not reach it.
                if (m_endpoints == null)
                {
                    m_endpoints = new List<IReceiveEndpoint>();
                    m_endpoints.Add(new PassthroughReceiveEndpoint(ReceivePort, ShouldSendResponses, Timeout));
                }
                // Callers get a read-only wrapper, so the cached single-endpoint list cannot be
                // altered.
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
        /// <returns>The ack response received from the server</returns>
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
                // Char 28 is removed only when it is the very last character, so text ending in
                // char 28 followed by \r is sent unchanged. A null or empty document throws here,
                // inside the try, and is reported as a send failure.
                if (hl7Message[hl7Message.Length - 1] == (char)28)
                {
                    messageData = hl7Message.Remove(hl7Message.Length - 1); // removing MLLP footer when sending request to BizTalk.
                }
                // No trailing \r is added, so the payload ends however the received text ended.
                // Any character above 127 becomes '?' in the ASCII bytes.
                byte[] hl7Content = encoding.GetBytes(messageData);
                // A new client is created per message. It adds the profile's user name, password
                // and account ID as HTTP headers and reads its URL from the application settings.
                MessageInboundService service = new MessageInboundService(base.AuthenticationProfile);
                // This call blocks until the service answers. Its string reply is what this method
                // returns as the acknowledgment text.
                response = service.InvokeEHSHL7ADTInbound(hl7Content, vendorId, accountId, interfaceType);

                if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                    LocalAgentTrace.WriteLine("PassthroughMessageProcessor::Remote system reports successful processing of Message ID: {0}", message.ID);
            }
            catch (Exception e)
            {
                if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                    LocalAgentTrace.WriteLine("PassthroughMessageProcessor::Error in sending HL7Message to Remote system. Message ID: {0}", message.ID);
                // Only the message ID is recorded here. The caught exception is preserved as the
                // inner exception of the one thrown below.
                MonitoringAgent monitoringAgent = new MonitoringAgent("Passthrough", base.AuthenticationProfile);
                monitoringAgent.LogError(default(Guid), "PassthroughMessageProcessor::Error in sending HL7Message to Remote system. Message ID: " + message.ID.ToString());
                // The failure is passed on, so the sender gets a NAK and not an ACK without a
                // status.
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

            // Monitoring receives the exception's full text, including its stack trace.
            MonitoringAgent monitoringAgent = new MonitoringAgent("Passthrough", base.AuthenticationProfile);
            monitoringAgent.LogError(default(Guid), "PassthroughMessageProcessor::Message ID " + msg.ID.ToString() + " failed.  Error was: " + e.ToString());
 
            // Framing follows UseMLLP, which is read from Settings each time a result is built.
            // The MSA carries AE and the exception's message.
            IMessageProcessingResult result =
                new PassthroughMessageProcessingFailure(msg, e, this.UseMLLP);

            if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                LocalAgentTrace.WriteLine("Created NACK for Message ID {0}. Use MLLP = {1}.", 
                    msg.ID.ToString(), UseMLLP.ToString());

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

            // This produces a generated ACK with status AA, framed according to UseMLLP.
            IMessageProcessingResult result =
                new PassthroughMessageProcessingSuccess(msg, this.UseMLLP);

            if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                LocalAgentTrace.WriteLine("Created ACK for Message ID {0}. Use MLLP = {1}.", 
                    msg.ID.ToString(), UseMLLP.ToString());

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

            // A non-empty remote reply is sent back verbatim inside the optional MLLP frame. An
            // empty reply falls back to a generated ACK with an empty status code.
            IMessageProcessingResult result =
                new PassthroughMessageProcessingAck(msg, this.UseMLLP, ackMessage);

            if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                LocalAgentTrace.WriteLine("Created ACK for Message ID {0}. Use MLLP = {1}.",
                    msg.ID.ToString(), UseMLLP.ToString());

            return result;
        }

        /// <summary>
        /// Int16.Parse accepts values only up to 32767, so a configured port above that throws
        /// OverflowException. Non-numeric text throws FormatException.
        /// </summary>
        private short ReceivePort
        {
            get
            {   
                string portString;
                if (base.Settings.TryGetValue("port", out portString))
                    return Int16.Parse(portString);
                else
                    return DEFAULT_PORT;
            }
        }

        /// <summary>
        /// MLLP stays on when the key is missing, empty or unparsable. bool.TryParse accepts "true"
        /// or "false" in any letter case, so only a parsable "false" turns framing off.
        /// </summary>
        private bool UseMLLP
        {
            get
            {
                bool useMLLP = true;
                string s;
                bool useMLLPValue;
                
                if (base.Settings.TryGetValue("useMLLP", out s))
                {
                    if ((!String.IsNullOrEmpty(s)) && bool.TryParse(s, out useMLLPValue))
                    {
                        useMLLP = useMLLPValue;
                    }
                }

                return useMLLP;
            }
        }

        private int Timeout
        {
            get
            {
                string timeoutString;
                // A present value must parse as an Int32, otherwise FormatException or
                // OverflowException is thrown. Only a missing key falls back to DEFAULT_TIMEOUT.
                if (base.Settings.TryGetValue("timeout", out timeoutString))
                    return Int32.Parse(timeoutString);
                else
                    return DEFAULT_TIMEOUT;
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// These defaults are used only when the port or timeout key is missing from Settings.
        /// </summary>
        const short DEFAULT_PORT = 10791;
        const int DEFAULT_TIMEOUT = 60000;
        #endregion

        #region Member Variables

        /// <summary>
        /// This field stays null until ReceiveEndpoints first runs, then holds the single cached
        /// endpoint.
        /// </summary>
        List<IReceiveEndpoint> m_endpoints;      
        #endregion

    }
}
