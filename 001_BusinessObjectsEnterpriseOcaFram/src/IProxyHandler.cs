namespace BusinessObjects.Enterprise.OcaFramework
{

    /// <summary>
    /// What a proxy of a service passes on with its calls: the APS, and the session's uri and token.
    /// </summary>
    public interface IProxyHandler
    {
        string APS { get; }

        string Uri { get; }

        string Token { get; }
    }

}
