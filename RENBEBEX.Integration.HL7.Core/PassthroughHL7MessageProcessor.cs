using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using RENBEBEX.Integration.LocalAgent.Common;
using System.Reflection;
using System.Configuration;
using RENBEBEX.Integration.LocalAgent.Monitoring;

namespace RENBEBEX.Integration.HL7.Core
{
    public abstract class PassthroughHL7MessageProcessor : MessageProcessor
    {
        protected abstract IMessageProcessingResult CreatePassthroughResult(Message msg, string passthroughAckResponse);

        protected abstract IMessageProcessingResult CreateSuccessResult(Message msg);

        protected abstract IMessageProcessingResult CreateFailureResult(Message msg, Exception e);

        protected abstract string TransmitMessage(PassthroughHL7Message message);

        #region Constructor/Tear-Down

        protected PassthroughHL7MessageProcessor()
        {
        }

        #endregion

        #region Private message processing methods

        /// <summary>
        /// Writes the raw message text to MessageData under the assembly folder, creating the
        /// folder on first use.
        /// </summary>
        private void LogMessageToFile(PassthroughHL7Message message)
        {
            // CodeBase is a file URI, for example "file:///C:/Agent/a.dll"; its local path gives the
            // folder of the assembly on any platform.
            string sLogPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            sLogPath += "\\MessageData\\";

            // make sure our directory exists
            if (!Directory.Exists(sLogPath))
            {
                Directory.CreateDirectory(sLogPath);
            }

            const string msgFormat = "Message{0}.txt";
            // The clock may give two messages the same file time, so the message ID follows it.
            string dtPostfix = DateTime.Now.ToFileTime().ToString() + "_" + message.ID.ToString();

            string sOut = string.Format(msgFormat, dtPostfix);
            string sFullPath = string.Format("{0}{1}", sLogPath, sOut);

            using (StreamWriter writer = new StreamWriter(sFullPath, false, Encoding.UTF8))
            {
                writer.Write(message.DocumentData);
                writer.Close();
            }
        }

        /// <summary>
        /// Responsible for actually handling the message once it has been passed to the translator. This is now
        /// the HL7D passthrough version.
        /// </summary>
        /// <param name="msg">http message</param>
        /// <returns>message result for passthrough</returns>
        protected override IMessageProcessingResult ProcessMessage(Message msg)
        {
            IMessageProcessingResult result;

            try
            {
                // This exception is handled by the general catch below, which builds a failure
                // result with a null message.
                if (msg == null)
                {
                    throw new ArgumentNullException("msg");
                }

                // A message of another type leaves hl7Message null. The next dereference throws and
                // is reported as a failure result.
                PassthroughHL7Message hl7Message = msg as PassthroughHL7Message;

                if (LocalAgentTrace.TraceSwitch.TraceInfo)
                {
                    LocalAgentTrace.WriteLine("PassthroughHL7MessageProcessor::Processing Message ID: {0}", msg.ID.ToString());
                }

                #region Logging
                if (LocalAgentTrace.TraceSwitch.TraceInfo)
                {
                    LocalAgentTrace.WriteLine("PassthroughHL7MessageProcessor::Message ID: {0}, Test Mode = {1}", msg.ID.ToString(), this.IsTestMode.ToString());
                }
                #endregion

                // The match is exact and case-sensitive. Configured entries are trimmed, so
                // "A, B" yields "B". A missing setting gives a null array, and that throws into
                // the general failure path.
                int typeIndex = Array.IndexOf(SupportedMessageTypes, hl7Message.HL7MessageType);

                if (typeIndex < 0)
                {
                    #region Unsupported Messages
                    if (LocalAgentTrace.TraceSwitch.TraceInfo)
                    {
                        LocalAgentTrace.WriteLine("PassthroughHL7MessageProcessor::Unsupported MessageType ({0}) specified.", hl7Message.HL7MessageType);
                    }
                    MonitoringAgent monitoringAgent = new MonitoringAgent("Passthrough", base.AuthenticationProfile);
                    monitoringAgent.LogError(new Guid(), "PassthroughHL7MessageProcessor::Unsupported MessageType (" + hl7Message.HL7MessageType + ") specified.");
                    // This exception, named for HL7MessageType, is what routes control to the
                    // unsupported-type handler. One raised while sending takes the failure path.
                    throw new ArgumentOutOfRangeException("HL7MessageType", hl7Message.HL7MessageType, "Unexpected message type");
                    #endregion
                }

                string response = this.SendMessages(hl7Message);

                result = CreatePassthroughResult(msg, response);
            }
            catch (ArgumentOutOfRangeException outOfRange) when (outOfRange.ParamName == "HL7MessageType")
            {
                // Unsupported message type code path
                if (UnsupportedMessageResponse == UnsupportedMessageResponse.SendNAK)
                {
                    result = CreateFailureResult(msg, new ArgumentOutOfRangeException("msg", "Unexpected message type " + outOfRange.ActualValue));
                }
                else if (UnsupportedMessageResponse == UnsupportedMessageResponse.SendACK)
                {
                    result = CreateSuccessResult(msg);
                }
                else
                {
                    LocalAgentTrace.WriteLine("Unexpected message type " + msg.GetType().Name);
                    // With NoResponse, the caller receives a null result.
                    result = null;
                }
            }
            catch (Exception e)
            {
                LogException(e);
                result = CreateFailureResult(msg, e);
            }

            return result;
        }

        virtual protected string SendMessages(PassthroughHL7Message message)
        {
            // In test mode the message is only written to disk and never transmitted.
            if (this.IsTestMode == true)
            {
                LogMessageToFile(message);
                return "Message Logged to File";
            }
            else
            {
                // Outside test mode the file copy is written before transmission, so it exists
                // even if transmission fails.
                if (this.ShouldLogFiles)
                {
                    LogMessageToFile(message);
                }
                return this.TransmitMessage(message);
            }
        }

        #endregion

        #region Optional Processor Configuration Settings

        protected bool ShouldLogFiles
        {
            get
            {
                string use;
                bool result;
                // The default is false when the setting is missing or not a valid boolean.
                return (base.Settings.TryGetValue("LogFiles", out use)) ? (bool.TryParse(use, out result)) ? result : false : false;
            }
        }

        /// <summary>
        /// flag to send responses.
        /// </summary>
        protected bool ShouldSendResponses
        {
            get
            {
                string use;
                bool result;
                // Unlike the other flags, this one defaults to true when missing or unparsable.
                return (base.Settings.TryGetValue("sendResponses", out use)) ? (bool.TryParse(use, out result)) ? result : true : true;
            }
        }

        /// <summary>
        /// flag to use cache.
        /// </summary>
        protected bool UseCache
        {
            get
            {
                string use;
                bool result;
                return (base.Settings.TryGetValue("useCache", out use)) ? (bool.TryParse(use, out result)) ? result : false : false;
            }
        }

        /// <summary>
        /// How to handle unsupported HL7 message types.
        /// </summary>
        protected UnsupportedMessageResponse UnsupportedMessageResponse
        {
            get
            {
                string use;
                UnsupportedMessageResponse enumValue;
                if (base.Settings.TryGetValue("unsupportedMessageResponse", out use))
                {
                    try
                    {
                        // The parse is case-sensitive. Unknown names fall back to NoResponse,
                        // while numeric strings parse as the matching value.
                        enumValue = (UnsupportedMessageResponse)Enum.Parse(typeof(UnsupportedMessageResponse), use);
                    }
                    catch
                    {
                        enumValue = UnsupportedMessageResponse.NoResponse;
                    }
                }
                else
                {
                    return UnsupportedMessageResponse.NoResponse;
                }

                return enumValue;
            }
        }

        /// <summary>
        /// Supported Message Types sent to the processor
        /// </summary>
        protected string[] SupportedMessageTypes
        {
            get
            {
                string use;

                // This is null when unset, so every message type fails the lookup.
                return (base.Settings.TryGetValue("supportedMessageTypes", out use)) ? Array.ConvertAll(use.Split(','), type => type.Trim()) : null;
            }
        }

        #endregion
    }
}
