namespace BusinessObjects.Enterprise.OcaFramework
{

    using System;

    /// <summary>
    /// Thrown by invoke when the session has expired or was logged off.
    /// </summary>
    public class ManagedExpiredException : ApplicationException
    {
        public ManagedExpiredException(Exception cause)
            : base("The session has expired or was logged off", cause)
        {
        }
    }

}
