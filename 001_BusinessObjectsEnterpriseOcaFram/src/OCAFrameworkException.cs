namespace BusinessObjects.Enterprise.OcaFramework
{

    using System;

    /// <summary>
    /// A failure of the framework: a session that must log on again, a server that cannot be
    /// reached, or a service that a server does not have.
    /// </summary>
    public class OCAFrameworkException : ApplicationException
    {
        public OCAFrameworkException(string message, Exception cause) : base(message, cause)
        {
        }

        public class LogonFailoverException : OCAFrameworkException
        {
            public LogonFailoverException(string aps, Exception cause)
                : base("The session through APS " + aps + " must log on again", cause)
            {
            }
        }

        public class CommunicationErrorException : OCAFrameworkException
        {
            public CommunicationErrorException(string server, Exception cause)
                : base("Unable to communicate with server " + server, cause)
            {
            }
        }

        public class ServiceNotFoundException : OCAFrameworkException
        {
            public ServiceNotFoundException(string svc, string server)
                : base("Service " + svc + " not found on server " + server, null)
            {
            }
        }
    }

}
