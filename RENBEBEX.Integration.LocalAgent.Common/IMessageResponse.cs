namespace RENBEBEX.Integration.LocalAgent.Common
{
	/// <summary>
	/// A response that an endpoint sends back for a message; MessageResponse holds its bytes.
	/// </summary>
	public interface IMessageResponse
	{
	}
}
