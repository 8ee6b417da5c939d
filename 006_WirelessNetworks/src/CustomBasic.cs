global using CustomAuthentication;  // the drivers name CustomBasic unqualified from namespace WirelessNetworks
using System;
using System.Net;
using System.Text;

namespace CustomAuthentication
{
    /// <summary>
    /// HTTP Basic authentication as a module for AuthenticationManager. For a "Basic" challenge it
    /// answers with the header "Basic " + Base64("user:pass") of the credential given for the
    /// request's URI; a credential with a domain sends "domain\user:pass". It also pre-authenticates
    /// requests that ask for it.
    /// </summary>
    public class CustomBasic : IAuthenticationModule
    {
        public string AuthenticationType
        {
            get { return "Basic"; }
        }

        public bool CanPreAuthenticate
        {
            get { return true; }
        }

        public Authorization Authenticate(string challenge, WebRequest request, ICredentials credentials)
        {
            if (challenge.IndexOf(AuthenticationType, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return null;
            }
            return PreAuthenticate(request, credentials);
        }

        public Authorization PreAuthenticate(WebRequest request, ICredentials credentials)
        {
            NetworkCredential credential = credentials.GetCredential(request.RequestUri, AuthenticationType);
            string user = credential.UserName;
            if (!string.IsNullOrEmpty(credential.Domain))
            {
                user = credential.Domain + "\\" + user;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(user + ":" + credential.Password);
            return new Authorization(AuthenticationType + " " + Convert.ToBase64String(bytes));
        }
    }
}
