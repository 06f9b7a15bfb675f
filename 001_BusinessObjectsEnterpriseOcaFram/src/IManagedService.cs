namespace BusinessObjects.Enterprise.OcaFramework
{

    using System.Collections;
    using System.Reflection;

    /// <summary>
    /// A service of a session on a server, whose remote methods are called through invoke.
    /// </summary>
    public interface IManagedService
    {
        string getSvc();

        ServerSpec getSvr();

        object invoke(MethodInfo method, object[] args, IDictionary context);
    }

}
