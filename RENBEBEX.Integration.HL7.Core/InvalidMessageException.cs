using System;

namespace RENBEBEX.Integration.HL7.Core
{
    /// <summary>
    /// this exception is to be used when an HL7 message fails validation standards
    /// </summary>
    public sealed class InvalidMessageException : ApplicationException
    {
        /// <summary>
        /// init
        /// </summary>
        /// <param name="format">error message format</param>
        /// <param name="args">arguments</param>
        public InvalidMessageException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        /// <summary>
        /// init
        /// </summary>
        /// <param name="message">error message</param>
        public InvalidMessageException(string message)
            : base(message)
        {
        }
    }
}
