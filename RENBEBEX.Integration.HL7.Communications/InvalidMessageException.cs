using System;

namespace RENBEBEX.Integration.HL7.Communications
{
	/// <summary>
	/// Indicates that the message is missing at least one required component, the beginning or ending
	/// block identifiers.
	/// </summary>
	public sealed class InvalidMessageException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidMessageException"/> class.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="args">The args.</param>
		public InvalidMessageException( string format, params object [] args ) : base( String.Format( format, args ) )
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidMessageException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public InvalidMessageException( string message ) : base( message )
		{
		}
	}
}
