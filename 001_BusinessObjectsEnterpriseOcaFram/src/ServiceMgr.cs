namespace BusinessObjects.Enterprise.OcaFramework
{

    using System;
    using System.Collections;

    /// <summary>
    /// Knows the servers of the cluster and which of them have failed: it validates a server,
    /// finds another of the same kind and cluster in its place, and balances load by handing
    /// them out in turn.
    /// </summary>
    internal class ServiceMgr
    {
        private ServerSpec[] m_servers;
        private Hashtable m_failed = new Hashtable();
        /// <summary>
        /// Where the next redirect starts looking, so servers are handed out in turn.
        /// </summary>
        private int m_next;
        private DateTime m_lastPulse;

        internal ServiceMgr(params ServerSpec[] servers)
        {
            m_servers = servers;
        }

        /// <summary>
        /// Records that a service is in use.
        /// </summary>
        internal void pulse()
        {
            m_lastPulse = DateTime.Now;
        }

        internal void invalidateServer(ServerSpec spec, string uri)
        {
            lock (this)
            {
                m_failed[spec.Name] = spec;
            }
        }

        internal bool isServerValid(ServerSpec spec)
        {
            lock (this)
            {
                return !m_failed.ContainsKey(spec.Name);
            }
        }

        internal void verifyServerStatus(ServerSpec spec, string uri)
        {
            if (!isServerValid(spec))
            {
                throw new OCAFrameworkException.CommunicationErrorException(spec.Name, null);
            }
        }

        /// <summary>
        /// The spec's own server while it is valid, else another valid server of its kind and
        /// cluster.
        /// </summary>
        internal string validateServer(ServerSpec spec, string uri)
        {
            lock (this)
            {
                if (isServerValid(spec))
                {
                    return spec.Name;
                }
                return m_servers[findServer(spec, 0)].Name;
            }
        }

        /// <summary>
        /// Moves the spec to the next valid server of its kind and cluster in turn.
        /// </summary>
        internal void redirectServer(ServerSpec spec, string uri)
        {
            lock (this)
            {
                int index = findServer(spec, m_next);
                m_next = index + 1;
                spec.Name = m_servers[index].Name;
            }
        }

        // ASSUME LOCKED
        private int findServer(ServerSpec spec, int start)
        {
            for (int i = 0; i < m_servers.Length; i++)
            {
                int index = (start + i) % m_servers.Length;
                ServerSpec server = m_servers[index];
                if (server.Kind == spec.Kind && server.Cluster == spec.Cluster && isServerValid(server))
                {
                    return index;
                }
            }
            throw new OCAFrameworkException.CommunicationErrorException(spec.Name, null);
        }
    }

}
