/*
 * Start and Stop control receiving. Each received Message goes to MessageReceived, whose returned
 * response the endpoint may send back, and failures go to ErrorOccured.
 */
namespace RENBEBEX.Integration.LocalAgent.Common
{
	public delegate IMessageResponse MessageReceievedHandler(Message message);

	public interface IReceiveEndpoint
	{
		event MessageReceievedHandler MessageReceived;
		event System.IO.ErrorEventHandler ErrorOccured;

		void Start();
		void Stop();
	}
}
