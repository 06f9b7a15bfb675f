// Stand-in for the report engine's shared types: only the members that ReportForm uses.
// It is not the real engine; see README.md.
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
    /// <summary>
    /// Where a table logs on: server, database, user and password.
    /// </summary>
    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }

    public class TableLogOnInfo
    {
        private ConnectionInfo m_connectionInfo = new ConnectionInfo();

        public ConnectionInfo ConnectionInfo
        {
            get { return m_connectionInfo; }
            set { m_connectionInfo = value; }
        }
    }

    public enum ParameterType
    {
        ReportParameter,
        StoreProcedureParameter
    }

    public enum ParameterValueKind
    {
        BooleanParameter,
        CurrencyParameter,
        DateParameter,
        DateTimeParameter,
        NumberParameter,
        StringParameter,
        TimeParameter
    }

    public class ParameterValue
    {
        public bool IsRange { get; set; }
    }

    public class ParameterDiscreteValue : ParameterValue
    {
        public object Value { get; set; }
    }

    public class ParameterValues : List<ParameterValue>
    {
    }

    /// <summary>
    /// A parameter as the document holds it, with the values it runs with.
    /// </summary>
    public class ParameterField
    {
        private readonly ParameterValues m_currentValues = new ParameterValues();

        public string Name { get; set; }

        public ParameterValues CurrentValues
        {
            get { return m_currentValues; }
        }
    }

    public class ParameterFields : List<ParameterField>
    {
        /// <summary>
        /// The parameter of that name, or null when the report has none.
        /// </summary>
        public ParameterField this[string name]
        {
            get { return Find(field => field.Name == name); }
        }
    }
}
