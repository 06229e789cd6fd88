using System;
using System.Net.Sockets;
using System.IO;

using RENBEBEX.Integration.LocalAgent.Common;

namespace RENBEBEX.Integration.HL7.Communications
{
	/// <summary>
	/// Abstract class to assist with creating message Receive Endpoint objects using MLLP.
	/// </summary>
	public abstract class MLLPReceiveEndpoint : TcpReceiveEndpoint
	{
		private bool m_sendResponses;

		/// <summary>
		/// Initializes a new instance of the <see cref="MLLPReceiveEndpoint"/> class.
		/// </summary>
		/// <param name="receivePort">The receive port.</param>
		/// <param name="sendResponses">If set to <c>true</c> [send responses].</param>
		protected MLLPReceiveEndpoint(short receivePort, bool sendResponses) : this(receivePort, sendResponses, 60000)
		{
		}

		/// <summary>
		/// In milliseconds; the two-argument constructor uses 60000, one minute. A value of 0 makes
		/// the reader block with no read timeout.
		/// </summary>
		private readonly int m_timeout;

		/// <summary>
		/// Initializes a new instance of the <see cref="MLLPReceiveEndpoint"/> class.
		/// </summary>
		/// <param name="receivePort">The receive port.</param>
		/// <param name="sendResponses">If set to <c>true</c> [send responses].</param>
		/// <param name="timeout">The timeout.</param>
		protected MLLPReceiveEndpoint(short receivePort, bool sendResponses, int timeout) : base(receivePort)
		{
			m_sendResponses = sendResponses;
			m_timeout = timeout;
		}

		/// <summary>
		/// Waits for messages on the specified network stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="tcpClient">The TCP client.</param>
		protected override void WaitForMessages( NetworkStream stream, TcpClient tcpClient )
		{
			// closeStream is false, so the reader never closes the connection's stream; closing it
			// stays with the caller. The read buffer size follows the socket's receive buffer.
			MLLPStreamReader reader = new MLLPStreamReader( stream, this.Timeout, false, tcpClient.ReceiveBufferSize );
			reader.MessageAvailable += new MLLPStreamReader.MessageAvailableEventHandler( reader_MessageAvailable );

			try
			{
				reader.MonitorStream();
			}
			finally
			{
				// Detached in finally so the handler is removed even when MonitorStream throws. A
				// new delegate for the same method and target compares equal, so this removes the
				// one added above.
				reader.MessageAvailable -= new MLLPStreamReader.MessageAvailableEventHandler( reader_MessageAvailable );
			}
		}

		/// <summary>
		/// Method signature expected for delegates that handle the MessageAvailable event.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="stream">The stream.</param>
		/// <returns></returns>
		protected object reader_MessageAvailable( string message, Stream stream )
		{
			Message m = this.CreateMessage( message );

			// The reader passes back the NetworkStream given to it above, so the cast yields that
			// stream. m is null when the data was empty.
			base.RespondToMessage( m, stream as NetworkStream );

			return ( null );
		}

		/// <summary>
		/// Returns a new Message object with the corresponding data loaded
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		protected override Message CreateMessage( string data )
		{
			// Only empty data is skipped; whitespace-only data still reaches ParseMessage.
			if ( data.Length == 0 ) 
			{
				if ( LocalAgentTrace.TraceSwitch.TraceInfo )
				{
					LocalAgentTrace.WriteLine( "Received message contains no data. Skipping." );
				}

				return ( null );
			}

			if ( LocalAgentTrace.TraceSwitch.TraceInfo )
			{
				LocalAgentTrace.WriteLine( "Received message: {0}", data );
			}

			Message msg;
			
			try
			{
				msg = this.ParseMessage( data );
			}
			catch ( Exception e )
			{
				msg = new InvalidMessage( e, this );
			}

			return ( msg );
		}

		/// <summary>
		/// The number of milliseconds to allow a message to be delivered before timing out
		/// </summary>
		/// <value></value>
		protected virtual TimeSpan Timeout
		{
			get
			{
				return TimeSpan.FromMilliseconds( m_timeout );
			}
		}

		/// <summary>
		/// Gets a value indicating whether [should send response].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [should send response]; otherwise, <c>false</c>.
		/// </value>
		protected override bool ShouldSendResponse
		{
			get
			{
				return m_sendResponses;
			}
		}

		/// <summary>
		/// Operation for parsing a message string into a Message object
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		protected abstract Message ParseMessage( string data );
	}
}
