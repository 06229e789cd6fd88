/*
 * Carries the raw bytes an endpoint sends back. InvalidMessageResponse fills them with the invalid
 * message's text encoded as ASCII, where characters outside ASCII become question marks.
 */
using System.Text;

namespace RENBEBEX.Integration.LocalAgent.Common
{
	public class MessageResponse : IMessageResponse
	{
		private byte[] m_response;

		public MessageResponse(byte[] response)
		{
			m_response = response;
		}

		public byte[] Response { get { return m_response; } }
	}

	public class InvalidMessageResponse : MessageResponse
	{
		public InvalidMessageResponse(InvalidMessage message)
			: base(System.Text.Encoding.ASCII.GetBytes(message.Message))
		{
		}
	}
}
