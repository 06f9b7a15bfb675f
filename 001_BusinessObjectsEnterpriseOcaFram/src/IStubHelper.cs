namespace BusinessObjects.Enterprise.OcaFramework
{

    using System;

    /// <summary>
    /// Handed in by the caller through its IHelperFactory: looks a service up on a server and
    /// narrows it to the stub whose methods invoke calls, and tells which failures a new stub
    /// may recover from.
    /// </summary>
    public interface IStubHelper
    {
        bool isStateful();

        bool isRecoverable(Exception e);

        void release(object stub);

        BusinessObjects.ThirdParty.OMG.CORBA.Object getService(string svc, ServerSpec spec, string uri, string token);

        object narrow(BusinessObjects.ThirdParty.OMG.CORBA.Object obj);
    }

}
