namespace BusinessObjects.Enterprise.OcaFramework
{

    using System;

    /// <summary>
    /// Thrown by invoke when the service could not be recovered; the cause is why it died.
    /// </summary>
    public class ManagedServiceFatalException : ApplicationException
    {
        public ManagedServiceFatalException(Exception cause)
            : base("The service is dead", cause)
        {
        }
    }

}
