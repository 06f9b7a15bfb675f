// Stand-in for the sign-in service that logs a session on again at another APS with its logon
// token. It signs no one in: it answers a session on the new APS, with a uri that names that APS
// and the token kept. See README.md.
namespace BusinessObjects.Enterprise.OcaFramework
{

    using BusinessObjects.Enterprise.Lib.Holder;

    internal class FailoverLogonService
    {
        public void logonWithToken(string aps, string token, StringHolder uri, StringHolder newToken)
        {
            uri.set("aps://" + aps);
        }
    }

}
