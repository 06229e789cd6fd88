/*
 * Result of processing a message, which MessageProcessor turns into the response handed back to
 * the endpoint.
 */
namespace RENBEBEX.Integration.LocalAgent.Common
{
	public interface IMessageProcessingResult
	{
		IMessageResponse CreateResponse();
	}
}
