// Stand-in for the report engine: loads the stand-in's own plain report definition (XML) and keeps
// each table's logon and each parameter's values. It runs no query and renders nothing; see
// README.md for the format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>
    /// A report definition:
    /// &lt;report&gt;&lt;table name="..."/&gt;
    /// &lt;parameter name="..." kind="StringParameter" type="ReportParameter"/&gt;&lt;/report&gt;
    /// </summary>
    public class ReportDocument : IDisposable
    {
        private readonly Database m_database = new Database();
        private readonly DataDefinition m_dataDefinition = new DataDefinition();
        private readonly ParameterFields m_parameterFields = new ParameterFields();
        private readonly ArrayList m_dataSourceConnections = new ArrayList();

        public event EventHandler InitReport;

        /// <summary>
        /// Reads the definition, then raises InitReport; throws when the file is missing.
        /// </summary>
        public void Load(string fileName)
        {
            XElement report = XDocument.Load(fileName).Root;
            foreach (XElement table in report.Elements("table"))
                m_database.Tables.Add(new Table((string)table.Attribute("name")));

            foreach (XElement parameter in report.Elements("parameter"))
            {
                ParameterFieldDefinition definition = new ParameterFieldDefinition(
                    (string)parameter.Attribute("name"),
                    (ParameterValueKind)Enum.Parse(typeof(ParameterValueKind), (string)parameter.Attribute("kind")),
                    (ParameterType)Enum.Parse(typeof(ParameterType), (string)parameter.Attribute("type")));
                m_dataDefinition.ParameterFields.Add(definition);
                m_parameterFields.Add(new ParameterField { Name = definition.Name });
            }

            if (InitReport != null)
                InitReport(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets user and password for every table.
        /// </summary>
        public void SetDatabaseLogon(string user, string password)
        {
            foreach (Table table in m_database.Tables)
            {
                table.LogOnInfo.ConnectionInfo.UserID = user;
                table.LogOnInfo.ConnectionInfo.Password = password;
            }
        }

        /// <summary>
        /// Sets user and password, and server and database too, for every table.
        /// </summary>
        public void SetDatabaseLogon(string user, string password, string server, string database, bool ignoreCase)
        {
            SetDatabaseLogon(user, password);
            foreach (Table table in m_database.Tables)
            {
                table.LogOnInfo.ConnectionInfo.ServerName = server;
                table.LogOnInfo.ConnectionInfo.DatabaseName = database;
            }
        }

        public Database Database
        {
            get { return m_database; }
        }

        public DataDefinition DataDefinition
        {
            get { return m_dataDefinition; }
        }

        public ParameterFields ParameterFields
        {
            get { return m_parameterFields; }
        }

        public ArrayList DataSourceConnections
        {
            get { return m_dataSourceConnections; }
        }

        /// <summary>
        /// The stand-in reads no rows, so there are none to release.
        /// </summary>
        public IDisposable Rows
        {
            get { return null; }
        }

        /// <summary>
        /// Releases nothing in this stub, unlike the engine's ReportDocument, which closes the
        /// loaded report and frees its resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Database : IDisposable
    {
        private readonly Tables m_tables = new Tables();

        public Tables Tables
        {
            get { return m_tables; }
        }

        public void Dispose()
        {
        }
    }

    public class Tables : List<Table>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Table
    {
        private TableLogOnInfo m_logOnInfo = new TableLogOnInfo();

        public Table(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public TableLogOnInfo LogOnInfo
        {
            get { return m_logOnInfo; }
        }

        public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
        {
            m_logOnInfo = logOnInfo;
        }
    }

    public class DataDefinition
    {
        private readonly ParameterFieldDefinitions m_parameterFields = new ParameterFieldDefinitions();

        public ParameterFieldDefinitions ParameterFields
        {
            get { return m_parameterFields; }
        }
    }

    public class ParameterFieldDefinitions : List<ParameterFieldDefinition>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ParameterFieldDefinition
    {
        private readonly ParameterValues m_currentValues = new ParameterValues();

        public ParameterFieldDefinition(string name, ParameterValueKind kind, ParameterType type)
        {
            Name = name;
            ParameterValueKind = kind;
            ParameterType = type;
        }

        public string Name { get; private set; }
        public ParameterValueKind ParameterValueKind { get; private set; }
        public ParameterType ParameterType { get; private set; }

        public ParameterValues CurrentValues
        {
            get { return m_currentValues; }
        }
    }
}
