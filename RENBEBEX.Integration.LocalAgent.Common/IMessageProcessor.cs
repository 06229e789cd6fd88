/*
 * Contract for a processor that is started with its initialization data and later stopped.
 */
namespace RENBEBEX.Integration.LocalAgent.Common
{
	public interface IMessageProcessor
	{
		void Start(ProcessorInitializationInfo info);
		void Stop();
	}
}
