/*
 * Thrown when crosswalk data fails validation; it carries only a message.
 */
namespace RENBEBEX.Integration.Codes.Crosswalk
{
    public sealed class InvalidCrosswalkException : System.ApplicationException
    {
        public InvalidCrosswalkException(string message)
            : base(message) { }
    }
}
