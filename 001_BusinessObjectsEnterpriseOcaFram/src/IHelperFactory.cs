namespace BusinessObjects.Enterprise.OcaFramework
{

    /// <summary>
    /// Handed to ManagedSession.GetService by the caller; makes the helper of a new service.
    /// </summary>
    public interface IHelperFactory
    {
        IStubHelper makeHelper();
    }

}
