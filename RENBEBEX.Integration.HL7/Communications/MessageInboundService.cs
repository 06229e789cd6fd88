using RENBEBEX.Integration.LocalAgent.Common;
using RENBEBEX.Integration.HL7.PassthroughAdapter.BizTalkInboundService;
using System;
using System.Net;

namespace RENBEBEX.Integration.HL7.Communications
{
    // This override of the WebClient call is to Add the SC auth token for this vendor to the header for each of the web service that is is invoking
    public sealed class MessageInboundService : InboundADTBizTalkWebService
    {
        public MessageInboundService(AuthenticationProfile profile)
        {
            m_profile = profile;
        }

        protected override System.Net.WebRequest GetWebRequest(System.Uri uri)
        {
            WebRequest webRequest;

            // The password is written as asterisks so the trace shows the user name and account
            // but not the password.
            if (LocalAgentTrace.TraceSwitch.TraceVerbose)
                LocalAgentTrace.WriteLine("Adding HTTP Headers {0}, {1}, {2:D} to webservice call at endpoint: {3}", 
                    m_profile.UserName, "********", m_profile.AccountID, Url);

            // The base request is created first so that the URL and client settings apply, then
            // the vendor headers are added. This runs for every call, so each request carries the
            // headers.
            webRequest = base.GetWebRequest(uri);
            webRequest.Headers.Add("SC_USERNAME", m_profile.UserName);
            webRequest.Headers.Add("SC_PSWD", m_profile.Password);
            webRequest.Headers.Add("SC_ACCOUNTID", m_profile.AccountID.ToString());


            return webRequest;
        }

        private AuthenticationProfile m_profile;
    }
}
