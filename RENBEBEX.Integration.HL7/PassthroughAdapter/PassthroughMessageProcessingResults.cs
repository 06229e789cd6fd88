/*
 * Builds the HL7 acknowledgment returned for a processed message. The abstract base holds the
 * message, an MLLP flag and an optional reply text from the remote system. CreateResponse turns
 * the string from CreateHL7ACK into ASCII bytes. Subclasses supply only the MSA status code and
 * error text: AA for success, AE with the exception message for failure, and an empty code for the
 * pass-through class, whose reply text normally replaces the generated segments.
 */
using RENBEBEX.Integration.LocalAgent.Common;
using System;
using System.Text;

namespace RENBEBEX.Integration.HL7.PassthroughAdapter
{
    /// <summary>
    /// Abstract base class to encapsulate results of HL7 message processing.
    /// </summary>
    public abstract class PassthroughMessageProcessingResult : IMessageProcessingResult
    {
        #region Constructors
        /// <summary>
        /// Without an explicit flag, the response is MLLP-framed.
        /// </summary>
        protected PassthroughMessageProcessingResult(Message msg)
            : this(msg, true)
        { }

        protected PassthroughMessageProcessingResult(Message msg, bool useMLLP)
        {
            m_message = msg;
            m_useMLLP = useMLLP;
        }

        protected PassthroughMessageProcessingResult(Message msg, bool useMLLP, string passthroughAckResponse)
        {
            m_message = msg;
            m_useMLLP = useMLLP;
            m_passthroughAckResponse = passthroughAckResponse;
        }
        #endregion

        #region IMessageProcessingResult Members
        public IMessageResponse CreateResponse()
        {
            return new MessageResponse(Encoding.ASCII.GetBytes(CreateHL7ACK()));
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// The parts are built in order: header, body, footer. With MLLP on, the result is char
        /// 0x0b, then the segments, then char 0x1c followed by \r.
        /// </summary>
        protected virtual string CreateHL7ACK()
        {
            StringBuilder ack = new StringBuilder();
            if (m_useMLLP)
                ack.Append(MLLP_HEADER);

            // Null or empty reply text falls back to a generated MSH and MSA. The original sender
            // and sending facility fill the receiving fields, the acknowledgment type fills the
            // message type field, and the original control number is reused. Example: a failure
            // with message "Timeout" and control number 123 yields "MSA|AE|123|Timeout\r".
            if (string.IsNullOrEmpty(m_passthroughAckResponse))
            {
                ack.AppendFormat("MSH|^~\\&|ZenleZa||{4}|{5}|{0}||{6}|{1}|{2}|{3}\r",
                    DateTime.Now.ToString("yyyyMMddHHmm"), Message.ControlNumber,
                    (Message.IsTestMode) ? "T" : "P",
                    Message.Version,
                    Message.Sender,
                    Message.SendingFacility,
                    Message.AcknowledgmentType);

                ack.AppendFormat("MSA|{0}|{1}|{2}\r", StatusCode, Message.ControlNumber, ErrorInformation);
            }
            else
            {
                // The reply text is appended verbatim and is not parsed. Any framing it already
                // contains is kept alongside the header and footer added here.
                ack.Append(m_passthroughAckResponse);
            }

            if (m_useMLLP)
                ack.Append(MLLP_FOOTER);

            // Control characters are written as their decimal codes so frames stay readable in the
            // trace. For example, "\x0bMSH...\r\x1c\r" is logged as "<11>MSH...<13><28><13>".
            if (LocalAgentTrace.TraceSwitch.TraceInfo)
            {
                char[] chars = ack.ToString().ToCharArray();
                StringBuilder sb = new StringBuilder();
                foreach (char s in chars)
                {
                    if (s == 0x0b)
                        sb.Append("<11>");
                    else if (s == 0x1c)
                        sb.Append("<28>");
                    else if (s == 0x0d)
                        sb.Append("<13>");
                    else
                        sb.Append(s);
                }
                LocalAgentTrace.WriteLine("ACK: {0}", sb.ToString());
            }
            return ack.ToString();
        }
        #endregion

        #region Instance Properties
        protected abstract string StatusCode { get; }
        /// <summary>
        /// This is empty by default, which leaves the third MSA field blank.
        /// </summary>
        protected virtual string ErrorInformation { get { return string.Empty; } }
        #endregion

        protected Message Message
        {
            get { return m_message; }
        }

        #region Constants
        private static readonly char MLLP_HEADER = (char)0x0b;
        private static readonly string MLLP_FOOTER = (char)0x1c + "\r";
        #endregion

        #region Member Variables

        Message m_message = null;
        bool m_useMLLP;
        /// <summary>
        /// This stays null unless the three-argument constructor was used.
        /// </summary>
        string m_passthroughAckResponse;
        #endregion
    }

    /// <summary>
    /// Class to encapsulate successful processing.
    /// </summary>
    public sealed class PassthroughMessageProcessingSuccess : PassthroughMessageProcessingResult
    {
        #region Constructors
        public PassthroughMessageProcessingSuccess(Message msg, bool useMLLP)
            : base(msg, useMLLP)
        { }
        #endregion

        protected override string StatusCode { get { return "AA"; } }
    }

    /// <summary>
    /// Class to encapsulate failed message processing.
    /// </summary>
    public sealed class PassthroughMessageProcessingFailure : PassthroughMessageProcessingResult
    {
        #region Constructors
        public PassthroughMessageProcessingFailure(Message msg, Exception error, bool useMLLP)
            : base(msg, useMLLP)
        {
            m_error = error;
        }
        #endregion

        protected override string StatusCode { get { return "AE"; } }
        /// <summary>
        /// Only the exception's Message goes into the ACK, not its type or stack trace.
        /// </summary>
        protected override string ErrorInformation { get { return m_error.Message; } }

        #region Member Variables
        Exception m_error;
        #endregion
    }

    /// <summary>
    /// Class to encapsulate an acknowledgment passed through from the remote system.
    /// </summary>
    public sealed class PassthroughMessageProcessingAck : PassthroughMessageProcessingResult
    {
        #region Constructors
        public PassthroughMessageProcessingAck(Message msg, bool useMLLP, string passthroughAckResponse)
            : base(msg, useMLLP, passthroughAckResponse)
        { }


        #endregion

        /// <summary>
        /// This code appears in the output only when the reply text is null or empty. The result is
        /// then "MSA||&lt;control number&gt;|\r".
        /// </summary>
        protected override string StatusCode { get { return ""; } }
    }
}
