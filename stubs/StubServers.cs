// Stand-in for the callers' side of the session library: in-process servers that can be marked
// down, and the IHelperFactory/IStubHelper over them that a caller hands to GetService. A lookup
// on a server that is down throws the CORBA SystemException; the remote service answers with the
// name of the server that ran it. Compiled into the example and the tests. See README.md.
namespace Stubs
{

    using System;
    using System.Collections;
    using BusinessObjects.Enterprise.OcaFramework;
    using CORBA = BusinessObjects.ThirdParty.OMG.CORBA;

    public class StubServers : IHelperFactory
    {
        private Hashtable m_down = new Hashtable();
        private bool m_stateful;

        /// <summary>
        /// Remote calls made on any server, failed ones included.
        /// </summary>
        public int Calls;

        public StubServers(bool stateful)
        {
            m_stateful = stateful;
        }

        public void SetDown(string server, bool down)
        {
            m_down[server] = down;
        }

        internal void Check(string server)
        {
            if (m_down.ContainsKey(server) && (bool)m_down[server])
                throw new CORBA.UNKNOWN();
        }

        public IStubHelper makeHelper()
        {
            return new StubHelper(this);
        }

        private class StubHelper : IStubHelper
        {
            private StubServers m_servers;

            internal StubHelper(StubServers servers)
            {
                m_servers = servers;
            }

            public bool isStateful()
            {
                return m_servers.m_stateful;
            }

            public bool isRecoverable(Exception e)
            {
                return e is CORBA.SystemException;
            }

            public void release(object stub)
            {
            }

            public CORBA.Object getService(string svc, ServerSpec spec, string uri, string token)
            {
                m_servers.Check(spec.Name);
                return new RemoteService(m_servers, spec.Name);
            }

            public object narrow(CORBA.Object obj)
            {
                return obj;
            }
        }
    }

    /// <summary>
    /// A service on one stand-in server; its methods fail while that server is down.
    /// </summary>
    public class RemoteService : CORBA.Object
    {
        private StubServers m_servers;
        private string m_server;

        internal RemoteService(StubServers servers, string server)
        {
            m_servers = servers;
            m_server = server;
        }

        public string Answer(string[] words)
        {
            m_servers.Calls++;
            m_servers.Check(m_server);
            return String.Join(" ", words) + " (answered by " + m_server + ")";
        }

        public void Throw(Exception e)
        {
            m_servers.Calls++;
            throw e;
        }
    }

}
