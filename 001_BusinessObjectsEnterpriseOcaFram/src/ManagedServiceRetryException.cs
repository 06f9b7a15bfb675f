namespace BusinessObjects.Enterprise.OcaFramework
{

    using System;

    /// <summary>
    /// Thrown by invoke when a call failed, the service was recovered, and the context's
    /// SERVICE_NO_RETRIES forbids calling again.
    /// </summary>
    public class ManagedServiceRetryException : ApplicationException
    {
        public ManagedServiceRetryException()
            : base("The call failed and retries are not allowed")
        {
        }
    }

}
