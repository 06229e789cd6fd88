using System;
using System.IO;
using System.Text;
using RENBEBEX.Integration.LocalAgent.Common;
using RENBEBEX.Integration.LocalAgent.Monitoring;

namespace RENBEBEX.Integration.HL7.Communications
{
	/// <summary>
	/// Generic provider of message receiving using local file system polling. Will
	/// read the contents of a file in the file system and process a message.
	/// 
	/// NOTE: All messages sent down this endpoint will be a generic
	/// Message class, thus should be converted to a more complex type based
	/// on observable values.
	/// </summary>
	public abstract class GenericFileSystemReceiveEndpoint : FileSystemEndpoint
	{
		private bool m_sendResponses;
		/// <summary>
		/// Used only to create the MonitoringAgent that logs the errors below.
		/// </summary>
		private AuthenticationProfile m_authenticationProfile;

		/// <summary>
		/// Parses string data from a received message into the appropriate message type.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		protected abstract Message ParseMessage( string data );

		/// <summary>
		/// Initializes a new instance of the <see cref="GenericFileSystemReceiveEndpoint"/> class.
		/// </summary>
		/// <param name="pollingFrequency">The polling frequency.</param>
		/// <param name="messagePath">The message path.</param>
		/// <param name="responsePath">The response path.</param>
		/// <param name="sendResponses">If set to <c>true</c> [send responses].</param>
		/// <param name="authenticationProfile">The authentication profile.</param>
		public GenericFileSystemReceiveEndpoint
			(
			int pollingFrequency,
			string messagePath,
			string responsePath,
			bool sendResponses,
			AuthenticationProfile authenticationProfile
			) : base( pollingFrequency, messagePath, responsePath )
		{
			m_sendResponses			= sendResponses;
			m_authenticationProfile	= authenticationProfile;
		}

		// will be executed when a file becomes available for processing
		/// <summary>
		/// Returns a new message object parsed from the locally available stream
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns></returns>
		protected override Message CreateMessage( FileStream stream )
		{
			// builder for the text that is available
			StringBuilder allData = new System.Text.StringBuilder();

			// number of bytes returned by the last read
			int bytes					= 0;

			// read the whole length of the stream at once
			byte[] temp					= new byte[stream.Length];

			// message looks for a message start of 0x0b
			bool messageBegan			= false;

			// and ends with 0x1c
			bool messageEnded			= false;

			try
			{
				// The loop repeats only while a start byte has been seen and no end byte yet. A
				// file with no 0x0B leaves after the first read, and a read of 0 bytes always ends
				// it.
				do
				{
					// The buffer is as long as the file, so one read normally takes all of it and
					// the next read returns 0.
					bytes = stream.Read( temp, 0, temp.Length );

					// if we've hit the end of the file, there's nothing more to read, done
					if( bytes == 0 )
					{
						break;
					}

					if(messageBegan == false)
					{
						// Array.Find returns 0, the default byte, when nothing matches. So the
						// result equals 0x0B only if a start byte is somewhere in the buffer. Once
						// seen, the flag is never reset.
						messageBegan = Array.Find<byte>(temp, delegate(byte b) {return b == 0x0B;} )==0x0B;
					}

					messageEnded = Array.Find<byte>(temp, delegate(byte b) {return b == 0x1C;})== 0x1C;

					// The decoded text goes in as a format argument, so braces in the file are not
					// read as format items.
					allData.AppendFormat( "{0}", System.Text.Encoding.UTF8.GetString( temp, 0, bytes ) );
				}
				while ( ( messageBegan == true) && ( messageEnded == false) );
				
			}
			catch ( System.IO.IOException ex )
			{
				LocalAgentTrace.WriteLine("File IO Error Occured - Error was:{0}", ex.ToString()); 
				MonitoringAgent outMonAgent = new MonitoringAgent("Communications", m_authenticationProfile);
				outMonAgent.LogError( new Guid(), "GenericFileSystemReceiveEndpoint::" + String.Format("File IO Error Occured. Error was:{0}", ex.ToString()) ); 

				// the data read so far may not be the whole message, so the file goes to ARCHIVE_ERRORS
				throw;
			}
			catch( InvalidMessageException ime )
			{
				LocalAgentTrace.WriteLine("The message was invalid. Could be caused by the absense of a start block. Error was:{0}", ime.ToString()); 
				MonitoringAgent outMonAgent = new MonitoringAgent("Communications", m_authenticationProfile);
				outMonAgent.LogError( new Guid(), "GenericFileSystemReceiveEndpoint::" + String.Format("The message was invalid. Could be caused by the absense of a start block. Error was:{0}", ime.ToString()) ); 

			}

			// now that I've got a buffer of all characters in the file, convert
			// that into a string that the Message subclasses can use to
			// parse a real message

			// convert all data to a string, trim any whitespace 
			// from the beginning or end of the message
			string messageData						= allData.ToString().Trim();
			
			if( LocalAgentTrace.TraceSwitch.TraceInfo )
			{
				LocalAgentTrace.WriteLine( "Received message: {0}", messageData );
			}

			// if there is no data, we're not going to try and create a message
			// out of the data
			if( messageData.Length == 0 ) 
			{
				if ( LocalAgentTrace.TraceSwitch.TraceInfo )
				{
					LocalAgentTrace.WriteLine( "Received message contains no data. Skipping." );
				}

				// Log the error
				MonitoringAgent outMonAgent = new MonitoringAgent("Communications", m_authenticationProfile);
				outMonAgent.LogError( new Guid(), "GenericFileSystemReceiveEndpoint::Received message contains no data. Skipping." ); 
				// An empty or whitespace-only file yields null rather than a message, after the
				// error is logged.
				return ( null );
			}

			Message m;
			
			try
			{
				m = this.ParseMessage( messageData );
			}
			catch ( Exception e )
			{
				// A parse failure is kept as an InvalidMessage instead of being thrown, so the
				// file still produces a message object.
				m = new InvalidMessage( e, this );
			}

			return ( m );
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
	}
}
