/*
 * Acts as a value key: two instances built from the same seven parts are equal and hash alike, so
 * a dictionary lookup finds the entry an earlier lookup stored. Equals and GetHashCode must stay
 * in step, so a field added to one must be added to the other.
 */
namespace BusinessObjects.Enterprise.OcaFramework
{

    using System;

    /// <summary>
    /// Key of a session's service map: equal when all seven parts are equal. The two qualifiers
    /// are empty in every caller.
    /// </summary>
    internal class ServiceKey
    {
        private string m_id;
        private string m_svc;
        private string m_server;
        private string m_qualifier;
        private string m_subQualifier;
        private int m_group;
        private int m_groupMode;

        internal ServiceKey(string id, string svc, string server, string qualifier, string subQualifier,
                            int group, int groupMode)
        {
            m_id = id;
            m_svc = svc;
            m_server = server;
            m_qualifier = qualifier;
            m_subQualifier = subQualifier;
            m_group = group;
            m_groupMode = groupMode;
        }

        public override Boolean Equals(Object obj)
        {
            ServiceKey key = obj as ServiceKey;
            return (key != null) && (m_id == key.m_id) && (m_svc == key.m_svc) && (m_server == key.m_server) &&
                   (m_qualifier == key.m_qualifier) && (m_subQualifier == key.m_subQualifier) &&
                   (m_group == key.m_group) && (m_groupMode == key.m_groupMode);
        }

        override public Int32 GetHashCode()
        {
            // Joins the strings with "|", so id "a|b" with svc "c" hashes like id "a" with svc
            // "b|c", and a null part hashes like an empty one. Equals still tells them apart.
            // Group 2 with mode 1 adds 63.
            return (m_id + "|" + m_svc + "|" + m_server + "|" + m_qualifier + "|" + m_subQualifier).GetHashCode() +
                   m_group * 31 + m_groupMode;
        }
    }

}
