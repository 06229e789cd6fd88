/*
 * Fixed set of partners exposed as static instances; the private constructor keeps any other
 * Partner from being created outside the class.
 */
namespace RENBEBEX.Integration.LocalAgent.Common
{
	public sealed class Partner
	{
		public static readonly Partner Meditech = new Partner(124, "Meditech");

		private long m_id;
		private string m_description;

		private Partner(long id, string description)
		{
			m_id = id;
			m_description = description;
		}

		public long ID { get { return m_id; } }
		public string Description { get { return m_description; } }
	}
}
