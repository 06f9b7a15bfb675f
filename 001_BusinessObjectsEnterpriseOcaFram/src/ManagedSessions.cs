namespace BusinessObjects.Enterprise.OcaFramework
{

    using System.Collections;

    /// <summary>
    /// The sessions of a client: which of them are invalid, whether a server was redirected,
    /// and failed servers passed on to the ServiceMgr.
    /// </summary>
    internal class ManagedSessions
    {
        private ServiceMgr m_mgr;
        private ArrayList m_invalid = new ArrayList();
        private bool m_serverRedirected;

        internal ManagedSessions(ServiceMgr mgr)
        {
            m_mgr = mgr;
        }

        /// <summary>
        /// False only for the APS that the session is connected through.
        /// </summary>
        internal bool canRedirectServer(ServerSpec spec)
        {
            return !("aps".Equals(spec.Kind) && spec.Name.Equals(spec.APS));
        }

        internal void setServerRedirected(bool redirected)
        {
            m_serverRedirected = redirected;
        }

        /// <summary>
        /// Reports the failed server to the ServiceMgr, so the next validation picks another.
        /// </summary>
        internal void invalidate(ServerSpec spec, ManagedSession session)
        {
            m_mgr.invalidateServer(spec, session.Uri);
            lock (m_invalid)
            {
                if (!m_invalid.Contains(session))
                {
                    m_invalid.Add(session);
                }
            }
        }

        internal void validate(ManagedSession session)
        {
            lock (m_invalid)
            {
                m_invalid.Remove(session);
            }
        }
    }

}
