using RENBEBEX.Integration.LocalAgent.Common;
using RENBEBEX.Integration.HL7.Communications;
using RENBEBEX.Integration.HL7.Core;

namespace RENBEBEX.Integration.HL7.PassthroughAdapter
{
    /// <summary>
    /// This class represents the Passthrough endpoint processing a HL7 message
    /// </summary>
    public sealed class PassthroughReceiveEndpoint : MLLPReceiveEndpoint
    {
        /// <summary>
        /// Initialize a new TCP based listen endpoint with default timeout
        /// </summary>
        /// <param name="receivePort">Port to listen on</param>
        /// <param name="sendResponses">True to send NACK/ACK messages in response</param>
        public PassthroughReceiveEndpoint(
            short receivePort,
            bool sendResponses)
            : this(receivePort, sendResponses, 60000)
        {
        }

        /// <summary>
        /// Initialize a new TCP based listen endpoint with given parameters
        /// </summary>
        /// <param name="receivePort">port to listen on</param>
        /// <param name="sendResponses">true to send NACK/ACK messages in response</param>
        /// <param name="timeout">Timeout for receiving data</param>
        public PassthroughReceiveEndpoint(
            short receivePort, bool sendResponses, int timeout) : 
            base(receivePort, sendResponses, timeout)
        {
        }

        /// <summary>
        /// Parse the string into HL7 message
        /// </summary>
        /// <param name="data">data to parse and turn into a message</param>
        /// <returns>parsed data</returns>
        protected override Message ParseMessage(string data)
        {
            // Incoming MLLP data becomes a PassthroughHL7Message bound to this endpoint, the same
            // type the file system endpoint produces. A replacement must still derive from
            // Message, because the base class builds and returns responses through that type.
            return new PassthroughHL7Message(data, this);
        }
    }
}
