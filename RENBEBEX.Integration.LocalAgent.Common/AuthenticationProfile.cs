/*
 * Immutable holder for an account ID, facility ID, user name and password. All four are set once
 * through the constructor and read through public readonly fields.
 */
namespace RENBEBEX.Integration.LocalAgent.Common
{
	public sealed class AuthenticationProfile
	{
		public readonly long AccountID;
		public readonly long FacilityID;
		public readonly string UserName;
		public readonly string Password;

		public AuthenticationProfile(long accountID, long facilityID, string userName, string password)
		{
			AccountID = accountID;
			FacilityID = facilityID;
			UserName = userName;
			Password = password;
		}
	}
}
