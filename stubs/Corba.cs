// Stand-in for the CORBA types that the session library names: the types alone, with no ORB
// behind them. See README.md.
namespace BusinessObjects.ThirdParty.OMG.CORBA
{

    /// <summary>
    /// A remote object as a service lookup returns it, before narrowing.
    /// </summary>
    public interface Object
    {
    }

    /// <summary>
    /// A failure of the transport or of the remote side.
    /// </summary>
    public class SystemException : System.Exception
    {
        public SystemException(string message) : base(message)
        {
        }
    }

    public class UNKNOWN : SystemException
    {
        public UNKNOWN() : base("unknown failure")
        {
        }
    }

}
