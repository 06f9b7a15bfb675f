namespace BusinessObjects.Enterprise.OcaFramework
{

    using System;

    /// <summary>
    /// Names a server: its name, its kind ("aps" for an APS), the APS it is reached through and
    /// its cluster. Specs are compared by reference.
    /// </summary>
    public class ServerSpec
    {
        private string m_name;
        private string m_kind;
        private string m_aps;
        private string m_cluster;
        private int m_group;
        private int m_groupMode;

        public ServerSpec(string name, string kind, string aps, string cluster)
        {
            m_name = name;
            m_kind = kind;
            m_aps = aps;
            m_cluster = cluster;
        }

        public ServerSpec(ServerSpec spec)
        {
            m_name = spec.m_name;
            m_kind = spec.m_kind;
            m_aps = spec.m_aps;
            m_cluster = spec.m_cluster;
            m_group = spec.m_group;
            m_groupMode = spec.m_groupMode;
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Kind
        {
            get { return m_kind; }
        }

        public string APS
        {
            get { return m_aps; }
            set { m_aps = value; }
        }

        public string Cluster
        {
            get { return m_cluster; }
        }

        public int Group
        {
            get { return m_group; }
        }

        public int GroupMode
        {
            get { return m_groupMode; }
        }

        /// <summary>
        /// True when another server of its cluster may take its place, so a server in no cluster
        /// cannot be replaced.
        /// </summary>
        public bool isReplaceable()
        {
            return !String.IsNullOrEmpty(m_cluster);
        }

        override public string ToString()
        {
            return "ServerSpec(" + m_name + "," + m_kind + "," + m_aps + "," + m_cluster + ")";
        }
    }

}
