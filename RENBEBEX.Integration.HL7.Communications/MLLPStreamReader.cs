using System;
using System.IO;
using System.Text;
using System.Net.Sockets;

using RENBEBEX.Integration.LocalAgent.Common;

namespace RENBEBEX.Integration.HL7.Communications
{
	/// <summary>
	/// Represents an MLLP Stream Reader. Accepts any stream that implements the standard .NET Stream class.
	/// Provides functionality for sending a message and receiving a response.
	/// </summary>
	public sealed class MLLPStreamReader : IDisposable
	{
		/// <summary>
		/// The values are the Winsock error numbers, so SocketException.ErrorCode can be cast
		/// straight to this type. A number with no member here still casts, and ToString then gives
		/// the number itself.
		/// </summary>
		public enum SocketErrorCodes
		{
			/// <summary>
			/// A blocking operation was interrupted by a call to WSACancelBlockingCall.
			/// </summary>
			InterruptedFunctionCall					= 10004,
			/// <summary>
			/// An attempt was made to access a Socket in a way forbidden by its Access Permissions.
			/// </summary>
			PermissionDenied						= 10013,
			/// <summary>
			/// The system detected an invalid pointer address in attempting to use a pointer argument of a call. This error occurs if an application passes an invalid pointer value, or if the length of the buffer is too small. For instance, if the length of an argument, which is a sockaddr structure, is smaller than the sizeof(sockaddr).
			/// </summary>
			BadAddress								= 10014,
			/// <summary>
			/// Some invalid argument was supplied (for example, specifying an invalid level to the Setsockopt function).
			/// </summary>
			InvalidArgument							= 10022,
			/// <summary>
			/// Too many open Sockets. Each implementation may have a maximum number of Socket handles available, either globally, per process or per thread.
			/// </summary>
			TooManyOpenFiles						= 10024,
			/// <summary>
			/// This error is returned from operations on nonblocking Sockets that cannot be completed immediately, for example Recv when no data is queued to be read from the Socket. It is a nonfatal error, and the operation should be retried later. It is normal for WSAEWOULDBLOCK to be reported as the result from calling Connect on a nonblocking Socket, since some time is required to establish the connection.
			/// </summary>
			ResourceTemporarilyUnavailable			= 10035,
			/// <summary>
			/// A blocking operation is currently executing.
			/// </summary>
			OperationNowInProgress					= 10036,
			/// <summary>
			/// An operation was attempted on a nonblocking Socket that already had an operation in progress-i.e. calling Connect a second time on a nonblocking Socket that is already connecting, or canceling an Asynchronous request (WSAAsyncGetXbyY) that has already been canceled or completed.
			/// </summary>
			OperationAlreadyInProgress				= 10037,
			/// <summary>
			/// An operation was attempted on something that is not a Socket. Either the Socket handle parameter did not reference a valid Socket, or for Select, a member of an fd_set was not valid.
			/// </summary>
			SocketOperationOnNonSocket				= 10038,
			/// <summary>
			/// A required address was omitted from an operation on a Socket.
			/// </summary>
			DestinationAddressRequired				= 10039,
			/// <summary>
			/// A message sent on a datagram Socket was larger than the internal message buffer or some other network limit, or the buffer used to receive a datagram into was smaller than the datagram itself.
			/// </summary>
			MessgeTooLong							= 10040,
			/// <summary>
			/// A protocol was specified in the Socket function call that does not support the semantics of the Socket type requested. For example, the ARPA Internet UDP protocol cannot be specified with a Socket type of SOCK_STREAM.
			/// </summary>
			WrongProtocolType						= 10041,
			/// <summary>
			/// An unknown, invalid or unsupported option or level was specified in a getsockopt or setsockopt call.
			/// </summary>
			BadProtocolOption						= 10042,
			/// <summary>
			/// The requested protocol has not been configured into the system, or no implementation for it exists. For example, a Socket call requests a SOCK_DGRAM Socket, but specifies a stream protocol.
			/// </summary>
			ProtocolNotSupported					= 10043,
			/// <summary>
			/// The support for the specified Socket type does not exist in this address family. For example, the optional type SOCK_RAW might be selected in a Socket call, and the implementation does not support SOCK_RAW Sockets at all.
			/// </summary>
			SocketTypeNotSupported					= 10044,
			/// <summary>
			/// The attempted operation is not supported for the type of object referenced. Usually this occurs when a Socket descriptor to a Socket that cannot support this operation is trying to accept a connection on a datagram Socket.
			/// </summary>
			OperationNotSupported					= 10045,
			/// <summary>
			/// The protocol family has not been configured into the system or no implementation for it exists. This message has a slightly different meaning from WSAEAFNOSUPPORT. However, it is interchangeable in most cases, and all WinSock error codes are in the WSABASEERR range.
			/// </summary>
			ProtocolFamilyNotSupported				= 10046,
			/// <summary>
			/// An address incompatible with the requested protocol was used. All Sockets are created with an associated address family (that is, AF_INET for Internet Protocols) and a generic protocol type (that is, SOCK_STREAM). This error is returned if an incorrect protocol is explicitly requested in the Socket call, or if an address of the wrong family is used for a Socket, for example, in SendTo.
			/// </summary>
			AddressFamilyNotSupported				= 10047,
			/// <summary>
			/// Only one usage of each Socket address (protocol/network address/port) is normally permitted. This error occurs if an application attempts to bind a Socket to an IP address/port that has already been used for an existing Socket, or a Socket that wasn't closed properly, or one that is still in the process of closing. For server applications that need to bind multiple Sockets to the same port number, consider using something like: Setsockopt(s, SOL_SOCKET, SO_REUSEADDR, (const char *)&bOptVal, sizeof(BOOL)); The Setsockopt and Bind calls are guaranteed not to block, so it does not need to be placed in async mode before the call. It is also possible to change this behavior on a global basis by changing the following Registry value to 1: HKEY_LOCAL_MACHINE/SYSTEM/CurrentControlSet/Services/AFD/Parameters/DefaultReceiveIrpStackSize (DWORD). Changing this Registry value globally increases the number of stack locations allocated for each buffer (for example, receive, send) submitted by applications for all Sockets. ***It is strongly recommended that application developers not change this Registry value without thorough testing as it will be a system-wide change.***
			/// </summary>
			AddressInUse							= 10048,
			/// <summary>
			/// The requested address is not valid in its context. Normally results from an attempt to bind to an address that is not valid for the local machine.
			/// </summary>
			AddressNotAvailable						= 10049,
			/// <summary>
			/// A Socket operation encountered a dead network.
			/// </summary>
			NetworkIsDown							= 10050,
			/// <summary>
			/// A Socket operation was attempted to an unreachable network.
			/// </summary>
			NetworkIsUnreachable					= 10051,
			/// <summary>
			/// The connection has been broken due to keep-alive activity detecting a failure while the operation was in progress.
			/// </summary>
			NetworkReset							= 10052,
			/// <summary>
			/// An established connection was aborted by the software in your host machine.
			/// </summary>
			ConnectionAborted						= 10053,
			/// <summary>
			/// An existing connection was forcibly closed by the remote host.
			/// </summary>
			ConnectionResetByPeer					= 10054,
			/// <summary>
			/// An operation on a Socket could not be performed because the system lacked sufficient buffer space or because a queue was full.
			/// </summary>
			NoBufferSpaceAvailable					= 10055,
			/// <summary>
			/// A Connect request was made on an already connected Socket. Some implementations also return this error if Sendto is called on a connected Socket.
			/// </summary>
			AlreadyConnected						= 10056,
			/// <summary>
			/// An attempt to send or receive was attempted on an unconnected Socket.
			/// </summary>
			NotConnected							= 10057,
			/// <summary>
			/// After the Shutdown function has been called on a Socket, further sends or receives may generate this error.
			/// </summary>
			CannotSendAfterShutdown					= 10058,
			/// <summary>
			/// A connection attempt failed because the connected party did not properly respond after a period of time, or the established connection failed because the connected host has failed to respond.
			/// </summary>
			ConnectionTimedOut						= 10060,
			/// <summary>
			/// No connection could be made because the target machine actively refused it. This usually results from trying to connect to a service that is inactive on the foreign host. Often, attempting a connection with a destination that has a local loopback address, 127.0.0.1, will return this error if there isn't a service up and running locally to service the connection request. Users should insure the remote server is up and running and check their local loopback configuration.
			/// </summary>
			ConnectionRefused						= 10061,
			/// <summary>
			/// A socket operation failed because the destination host was down. A Socket operation encountered a dead host. Networking activity on the local host has not been initiated. These conditions are more likely to be indicated by the error WSAETIMEDOUT.
			/// </summary>
			HostIsDown								= 10064,
			/// <summary>
			/// A Socket operation was attempted to an unreachable host. See WSAENETUNREACH.
			/// </summary>
			HostUnreachable							= 10065,
			/// <summary>
			/// A Windows Sockets implementation may have a limit on the number of applications that may use it simultaneously. WSAStartup may fail with this error if the limit has been reached.
			/// </summary>
			TooManyProcesses						= 10067,
			/// <summary>
			/// This error is returned by WSAStartup if the Windows Sockets implementation cannot function at this time because the underlying system it uses to provide network services is currently unavailable. Users should check:
			/// That the appropriate Windows Sockets DLL file is in the current path.
			/// That they are not trying to use more than one Windows Sockets implementation simultaneously. If there is more than one Winsock DLL on your system, be sure the first one in the path is appropriate for the network subsystem currently loaded.
			/// The Windows Sockets implementation documentation to be sure all necessary components are currently installed and configured correctly.
			/// </summary>
			NetworkSubsystemIsUnavailable			= 10091,
			/// <summary>
			/// The current Windows Sockets implementation does not support the Windows Sockets specification version requested by the application. Check that no old Windows Sockets DLL files are being accessed.
			/// </summary>
			UnsupportedVersion						= 10092,
			/// <summary>
			/// Either the application has not called WSAStartup or WSAStartup failed. The application may be accessing a Socket that the current active task does not own (that is, trying to share a Socket between tasks), or WSACleanup has been called too many times.
			/// </summary>
			NotInitialized							= 10093,
			/// <summary>
			/// A Socket operation failed because the application had already issued a WSACleanup call, and its task reference count went to zero, causing WinSock to clean itself up.
			/// </summary>
			ShutdownInProgress						= 10101,
			/// <summary>
			/// The specified class was not found.
			/// </summary>
			ClassTypeNotFound						= 10109,
			/// <summary>
			/// No such host is known. The name is not an official host name or alias, or it cannot be found in the database(s) being queried. This error may also be returned for protocol and service queries, and means that the specified name could not be found in the relevant database.
			/// </summary>
			HostNotFound							= 11001,
			/// <summary>
			/// This is usually a temporary error during host name resolution and means that the local server did not receive a response from an authoritative server. A retry at some time later may be successful.
			/// </summary>
			HostNotFoundTryAgain					= 11002,
			/// <summary>
			/// This indicates that some sort of nonrecoverable error occurred during a database lookup. This may be because the database files (for example, BSD-compatible HOSTS, SERVICES, or PROTOCOLS files) were not found, or a DNS request was returned by the server with a severe error.
			/// </summary>
			NonRecoverableError						= 11003,
			/// <summary>
			/// The requested name is valid and was found in the database, but it does not have the correct associated data being resolved for. The usual example for this is a host name-to-address translation attempt (using gethostbyname or WSAAsyncGetHostByName) which uses the DNS (Domain Name Server). An MX record is returned but no A record-indicating the host itself exists, but is not directly reachable.
			/// </summary>
			NoDataOfRequestedType					= 11004,
		}

		/// <summary>
		/// Method signature expected for delegates that handle the MessageAvailable event.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="stream">The stream.</param>
		/// <returns></returns>
		public delegate object MessageAvailableEventHandler( string message, Stream stream );

		/// <summary>
		/// Occurs when [message available].
		/// </summary>
		public event MessageAvailableEventHandler MessageAvailable;

		/// <summary>
		/// Set to null by Dispose, so MonitorStream and Read must not be called after it.
		/// </summary>
		private Stream m_stream;
		private TimeSpan m_timeout;
		/// <summary>
		/// Dispose closes the stream only when this is true.
		/// </summary>
		private bool m_closeStream;
		/// <summary>
		/// Bytes per read in MonitorStream, 102400 by default from the shorter constructors. Read
		/// always uses its own 102400-byte buffer.
		/// </summary>
		private int m_bufferSize;

		/// <summary>
		/// Creates a new instance of an MLLPStreamReader with the given stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="timeout">The timeout.</param>
		public MLLPStreamReader(Stream stream, TimeSpan timeout) : this(stream, timeout, false)
		{
		}

		/// <summary>
		/// Creates a new instance of an MLLPStreamReader with the given stream and determines if the 
		/// given stream should be closed when the same stream is disposed.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="closeStream">If set to <c>true</c> [close stream].</param>
		public MLLPStreamReader(Stream stream, TimeSpan timeout, bool closeStream) : this(stream, timeout, closeStream, 102400)
		{
		}

		/// <summary>
		/// Creates a new instance of an MLLPStreamReader with the given stream, timeout 
		/// and closeStream properties.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="closeStream">If set to <c>true</c> [close stream].</param>
		/// <param name="bufferSize">Size of the buffer.</param>
		public MLLPStreamReader(Stream stream, TimeSpan timeout, bool closeStream, int bufferSize)
		{
			m_stream		= stream;
			m_timeout		= timeout;
			m_closeStream	= closeStream;
			m_bufferSize	= bufferSize;
		}

		/// <summary>
		/// Monitors the open stream for messages and invokes all listener delegates for each message found.
		/// </summary>
		public void MonitorStream()
		{
			// set the stream timeout, -1 allows us to block forever
			if( (int) m_timeout.TotalMilliseconds == 0 )
			{
				// -1 is an infinite read timeout. The cast truncates, so any timeout under 1 ms,
				// such as 0.5 ms, also blocks forever. Setting ReadTimeout on a stream without
				// timeout support throws InvalidOperationException here, before the try, so it is
				// not wrapped.
				m_stream.ReadTimeout = -1;
			}
			else
			{
				m_stream.ReadTimeout = (int) m_timeout.TotalMilliseconds;
			}

			// string data is appended with each read and searched for the presence of a message
			string data = String.Empty;

			// we only read bufferSize bytes at a time
			byte[] temp = new byte[m_bufferSize];

			// the decoder keeps the bytes of a character that is split between two reads
			Decoder decoder = Encoding.UTF8.GetDecoder();
			// Sized with GetMaxCharCount so the characters decoded from one full buffer always
			// fit.
			char[] chars = new char[Encoding.UTF8.GetMaxCharCount( m_bufferSize )];

			try
			{
				// there must be a better way to do this
				// the only problem is we don't know what stream 
				// type will be passed in, the very reason we 
				// check for stream.CanRead
				do
				{
					// start the message search process again
					data = FindMessages( data );

					// read the message
					int bytesRead = m_stream.Read( temp, 0, temp.Length );

					// A 0-byte read means the stream has ended. The loop stops without error, and
					// any unfinished message held in data is dropped.
					if( bytesRead == 0 )
					{
						// we're done, either the stream has closed or 
						// we have timed out
						break;
					}

					// add the new data to the comparison string and then search for messages
					data = FindMessages( data + new string( chars, 0, decoder.GetChars( temp, 0, bytesRead, chars, 0 ) ) );
					Array.Clear( temp, 0, temp.Length );
				}
				while( m_stream.CanRead );
			}
			catch( ObjectDisposedException ode )
			{
				// the stream has been closed by whatever created it, 
				// this has happened and it's eternally annoying.  If we 
				// get this exception it's generally best to just close 
				// this stream and handle the connection failure where it
				// is being created
				throw new MLLPReadException( "Object " + ode.ObjectName + " was disposed.", ode );
			}
			catch( IOException ioe )
			{
				// it appears that all exceptions thrown while accessing
				// streams are of type System.IO.IOException.  Usually they're 
				// because a stream was forcibly closed in the middle of a read.
				// unfortunately there's no access to the codes so we get to
				// decipher them from an internal exception
				if( ioe.InnerException != null && ioe.InnerException.GetType() == typeof(SocketException) )
				{
					int errorCode = ( (SocketException)ioe.InnerException ).ErrorCode;
					SocketErrorCodes code = (SocketErrorCodes)errorCode;

					// Only 10060 becomes a timeout; a ReadTimeout expiry on a NetworkStream is
					// reported with this code. Any other code gives a message such as "Socket
					// Exception: ConnectionResetByPeer - 10054".
					if( code == SocketErrorCodes.ConnectionTimedOut )
					{
						// The configured timeout goes into the text, so 60000 ms gives "MLLP
						// Timeout (60000 ms) expired."
						throw new MLLPReadTimeoutException( m_timeout, ioe );
					}
					else
					{
						throw new MLLPReadException( "Socket Exception: " + code + " - " + errorCode, ioe.InnerException );
					}
				}
				else
				{
					// Only the inner exception is attached, and it may be null; the IOException
					// itself is not.
					throw new MLLPReadException( "Other Read Exception.", ioe.InnerException );
				}
			}
		}

		/// <summary>
		/// Predicates for Array.FindIndex in Read. 0x0B is the MLLP start block byte and 0x1C the
		/// end block byte.
		/// </summary>
		private bool begin( byte b )
		{
			return( b == 0x0B );
		}

		private bool end( byte b )
		{
			return( b == 0x1C );
		}

		/// <summary>
		/// Reads data from the open stream until an MLLP message is received.
		/// Throws a MLLPStreamReader.MLLPReadTimeoutException if we read for longer than
		/// the timeout property without receiving a message, any other (Socket, null, Read) 
		/// port error generates a MLLPReadException.
		/// </summary>
		/// <returns>The message.</returns>
		public string Read()
		{
			// set the stream timeout, -1 (for a zero timeout) allows us to block forever
			m_stream.ReadTimeout = (int) m_timeout.TotalMilliseconds == 0 ? -1 : (int) m_timeout.TotalMilliseconds;

			MemoryStream allData	= new MemoryStream();
			int bytes				= 0;
			int numBytes			= 0;
			// Fixed size, independent of the bufferSize given to the constructor.
			byte[] temp 			= new byte[102400];

			byte bBegin				= 0x0B;
			byte bEnd				= 0x1C;

			bool messageBegan		= false;
			bool messageEnded		= false;
			bool messageReceived	= false;

			int startPosition		= 0;
			int endPosition			= 0;


			try
			{
				// there must be a better way to do this
				// the only problem is we don't know what stream 
				// type will be passed in
				do
				{
					// read the message
					bytes = m_stream.Read( temp, 0, temp.Length );

					// Unlike MonitorStream, an end of stream here is an error, even after part of
					// a message arrived.
					if( bytes == 0 )
					{
						// the stream has closed before a whole message arrived
						throw new MLLPReadException( "The stream closed before a complete message was read.", null );
					}

					// summing total size of data
					numBytes = numBytes + bytes;

					// if we haven't began the message yet then look for 
					// the presence of the mllp start byte among the bytes just read
					if( messageBegan == false )
					{
						// The search is limited to the bytes just read. temp is not cleared
						// between reads, so bytes past that count are left over from an earlier,
						// longer read.
						messageBegan = Array.FindIndex<byte>( temp, 0, bytes, begin ) != -1;

						// if true we want the index of that byte in all the data read
						if( messageBegan )
						{
							// Offset within all data read so far. After reads of 100 and 50 bytes,
							// numBytes is 150, so a start at index 10 of the second read is at 150
							// - 50 + 10 = 110.
							startPosition = numBytes - bytes + Array.IndexOf<byte>( temp, bBegin, 0, bytes );
						}
					}

					// once the start has been found looking for the EndBlock is sufficient 
					// to determine the message end
					messageEnded = Array.FindIndex<byte>( temp, 0, bytes, end ) != -1;
					// Same offset scheme as the start. Each read that holds a 0x1C overwrites this
					// with that read's first 0x1C.
					if( messageEnded )
					{
						endPosition = numBytes - bytes + Array.IndexOf<byte>( temp, bEnd, 0, bytes );
					}

					if( LocalAgentTrace.TraceSwitch.TraceVerbose )
					{
						LocalAgentTrace.WriteLine( String.Format( "Begin:{0} End:{1}", messageBegan.ToString(), messageEnded.ToString() ) );
					}

					// A message counts as received only when a start has been seen in some read
					// and the current read holds an end byte.
					if( messageBegan )
					{
						if( messageEnded )
						{
							messageReceived = true;
						}
					}

					// Every byte is kept, including any before the start, because the positions
					// index into this stream.
					allData.Write( temp, 0, bytes );
					
				}
				// while we haven't determined a verified message is available 
				// keepon truckin (or keepon readin')
				while ( messageReceived != true );
			}
			catch( ObjectDisposedException ode )
			{
				// the stream has been closed by whatever created it, 
				// this has happened and it's eternally annoying.  If we 
				// get this exception it's generally best to just close 
				// this stream and handle the connection failure where it
				// is being created
				throw new MLLPReadException( "Object " + ode.ObjectName + " was disposed.", ode );
			}
			catch( IOException ioe )
			{
				// it appears that all exceptions thrown while accessing
				// streams are of type System.IO.IOException.  Usually they're 
				// because a stream was forcibly closed in the middle of a read.
				// unfortunately there's no access to the codes so we get to
				// decipher them from an internal exception
				if( ioe.InnerException != null && ioe.InnerException.GetType() == typeof( SocketException ) )
				{
					int errorCode = ( (SocketException) ioe.InnerException ).ErrorCode;
					SocketErrorCodes code = (SocketErrorCodes) errorCode;

					if( code == SocketErrorCodes.ConnectionTimedOut )
					{
						throw new MLLPReadTimeoutException( m_timeout, ioe );
					}
					else
					{
						throw new MLLPReadException( "Socket Exception: " + code + " - " + errorCode, ioe.InnerException );
					}
				}
				else
				{
					throw new MLLPReadException( "Other Read Exception.", ioe.InnerException );
				}
			}

			// use the start and end positions captured above to isolate 
			// the entire message and return the message to the caller
			byte[] everything						= allData.ToArray();
			// The byte range runs from the start byte up to, but not including, the end byte. A
			// start of 110 and an end of 140 decode 30 bytes, the first being 0x0B.
			string message							= Encoding.UTF8.GetString( everything, startPosition, endPosition - startPosition );

			// Trim also removes the leading 0x0B, as vertical tab is a whitespace character.
			return ( message.Trim() );
		}

		/// <summary>
		/// Finds the messages in the stream.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		private string FindMessages( string data )
		{
			// Each framed message found is processed in order. The return value is non-empty only
			// when a start block has no end block yet, and then it is all of the remaining data.
			// Data with no start block returns String.Empty, so such text is discarded.
			bool foundone = false;

			// what remains after all the message data is found
			string remaining = String.Empty;

			// while we have messages keep lookin
			do
			{
				// look for the start block, may be preceded 
				// or followed by other data so not as easy as a split,
				int startBlock = data.IndexOf( (char) 0x0B );
				if( startBlock != -1 )
				{
					// look for the end block found after the start block
					// the message could be missing the end block (due to a failed transmission)
					int endBlock = data.IndexOf( (char) 0x1c, startBlock );
					// The end is searched from the start block on, so a 0x1C before the start does
					// not close a message.
					if( endBlock != -1 )
					{
						// build the assumed message and process it
						string message = data.Substring( startBlock, endBlock - startBlock + 1 );
						// The substring keeps both framing characters, which ProcessMessage
						// requires at the first and last positions.
						ProcessMessage( message );

						// remove the message and keep looking for more
						data = data.Remove( startBlock, endBlock - startBlock );
						foundone = true;
					}
					else
					{
						// whatever remains (or doesn't) gets returned so
						// any data that was started and not finished
						// can be appended until the next data chunk arrives
						remaining = data;

						// we're done looking for messages
						foundone = false;
					}
				}
				else
				{
					// there's no start block we're definitely done
					foundone = false;
				}

			}
			while ( foundone );

			// return what bits and pieces of broken messages or other data remains
			return remaining;
		}

		// we have an apparently complete message, lets raise the events and 
		// see what folks think about it
		private void ProcessMessage( string message )
		{
			int beginningPosition = message.IndexOf( ( (char) 0x0B ).ToString() );
			int endPositionStart = message.IndexOf( (char) 0x1c );
			// Index of the last character; the first 0x1C must sit there, so no 0x1C may appear
			// earlier.
			int endPositionEnd = message.Length - 1;
			
			// we should always have a leading 11 0x0B and a trailing 28 0x1C, if not something is very wrong
			if( beginningPosition == 0 &&
				endPositionStart == endPositionEnd )
			{
				// if the message carries another begin at the end, we split it. Otherwise, we'd have a message that doesn't parse because it has 2 begin's
				int posBegin2 = message.LastIndexOf( (char) 0x0B );
				// A position above 0 means a second start block lies inside this message. The
				// recursive call gets the text from the last 0x0B, which begins at 0 and ends with
				// the same 0x1C, so it stops after one step. Everything before the last start is
				// discarded: 0x0B A 0x0B B 0x1C yields 0x0B B 0x1C.
				if( posBegin2 > 0 )
				{
					// take the 2nd message and parse that
					message = message.Substring( posBegin2 );
					this.ProcessMessage( message );

					// don't continue with this message we just took the 2nd out for the above call
					return;
				}

				// At least one handler must be attached before monitoring, as the event is raised
				// without a null check. The handler's return value is ignored. Trim removes the
				// leading 0x0B, since vertical tab counts as whitespace.
				MessageAvailable( message.Trim(), m_stream );
				return;
			}
			else
			{
				// message would not be accepted by a HL7 listener since
				// it is an invalid message structure
				LocalAgentTrace.WriteLine( "Invalid Message Structure, start and end not in correct position" );
			}
		}

		/// <summary>
		/// Releases resources used by the MLLPStreamReader.
		/// </summary>
		public void Dispose()
		{
			// only close the stream if the close stream value is true
			if( m_closeStream )
			{
				m_stream.Close();
			}
			// kill the reference to the stream anyway
			m_stream = null;
		}
	}
}
