namespace RENBEBEX.Integration.HL7.Core {
    /// <summary>
    /// Used to define responses to message types that are unexpected by the processor
    /// </summary>
    public enum UnsupportedMessageResponse
    {
        /// <summary>
        /// Don't do anything
        /// </summary>
        NoResponse,

        /// <summary>
        /// Send an ACK
        /// </summary>
        SendACK,

        /// <summary>
        /// Send a NAK
        /// </summary>
        SendNAK
    }
}
