using RENBEBEX.Integration.LocalAgent.Common;
using RENBEBEX.Integration.HL7.Communications;
using RENBEBEX.Integration.HL7.Core;

namespace RENBEBEX.Integration.HL7.PassthroughAdapter
{
    /// <summary>
    /// This class represents the Passthrough receive endpoint processing a message from the File System
    /// </summary>
    public sealed class PassthroughFileSystemReceiveEndpoint : GenericFileSystemReceiveEndpoint 
    {
        public PassthroughFileSystemReceiveEndpoint(int pollingFrequency, string messagePath, string responsePath, bool sendResponses, AuthenticationProfile authenticationProfile) : 
	        base(pollingFrequency, messagePath, responsePath, sendResponses, authenticationProfile)
	    {
	    }

	    /// <summary>
        /// Parses the data that the endpoint received
        /// </summary>
        /// <param name="data">data to parse and turn into a message</param>
        /// <returns>the message</returns>
        protected override Message ParseMessage(string data)
        {
            // Every payload read from the file system becomes a PassthroughHL7Message bound to
            // this endpoint. This matches the MLLP endpoint, so messages from both sources are
            // handled the same way downstream.
            return new PassthroughHL7Message(data, this);
        }
    }
}
