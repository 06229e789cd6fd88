using System;
using System.IO;

namespace RENBEBEX.Integration.HL7.Communications
{
	/// <summary>
	/// Thrown when an MLLP stream times out (expires).
	/// </summary>
	public sealed class MLLPReadTimeoutException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MLLPReadTimeoutException"/> class.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <param name="e">The e.</param>
		public MLLPReadTimeoutException( TimeSpan timeout, IOException e ) : base( "MLLP Timeout (" + timeout.TotalMilliseconds.ToString() + " ms) expired.", e )
		{
		}
	}
}
