using System;

namespace RENBEBEX.Integration.HL7.Communications
{
	/// <summary>
	/// Thrown when an MLLP Read is called but the socket cannot read for 
	/// some reason.
	/// </summary>
	public sealed class MLLPReadException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MLLPReadException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="e">The e.</param>
		public MLLPReadException( string message, Exception e ) : base( String.Format( "MLLP READ EXCEPTION: {0}", message ), e )
		{
		}
	}
}
