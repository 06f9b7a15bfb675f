// Stand-in for the report viewer: it shows no rendered pages, only, as text, each table's logon and
// each parameter's current values of the report it is given. See README.md.
using System.Text;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Windows.Forms
{
    /// <summary>
    /// The viewer's page area; it shows the report's text.
    /// </summary>
    public class PageView : Panel
    {
        private readonly Label m_page = new Label();

        public PageView()
        {
            m_page.AutoSize = true;
            Controls.Add(m_page);
        }

        public override string Text
        {
            get { return m_page.Text; }
            set { m_page.Text = value; }
        }
    }

    public class CrystalReportViewer : UserControl
    {
        private readonly PageView m_pageView = new PageView();
        private object m_reportSource;

        public CrystalReportViewer()
        {
            m_pageView.Dock = DockStyle.Fill;
            Controls.Add(m_pageView);
        }

        public int ActiveViewIndex { get; set; }
        public bool DisplayGroupTree { get; set; }
        public bool DisplayToolbar { get; set; }
        public bool ShowRefreshButton { get; set; }
        public bool ShowGotoPageButton { get; set; }
        public bool ShowTextSearchButton { get; set; }
        public bool ShowZoomButton { get; set; }
        public bool ShowPrintButton { get; set; }
        public bool ShowPageNavigateButtons { get; set; }
        public bool ShowGroupTreeButton { get; set; }
        public bool ShowExportButton { get; set; }
        public bool EnableDrillDown { get; set; }

        /// <summary>
        /// The ReportDocument shown; setting it writes the report's text into the page view.
        /// </summary>
        public object ReportSource
        {
            get { return m_reportSource; }
            set
            {
                m_reportSource = value;
                ReportDocument report = (ReportDocument)value;
                StringBuilder text = new StringBuilder();
                foreach (Table table in report.Database.Tables)
                {
                    ConnectionInfo logon = table.LogOnInfo.ConnectionInfo;
                    text.AppendLine("Table " + table.Name + ": server " + logon.ServerName +
                                    ", database " + logon.DatabaseName + ", user " + logon.UserID);
                }
                foreach (ParameterField field in report.ParameterFields)
                {
                    text.Append("Parameter " + field.Name + ":");
                    foreach (ParameterDiscreteValue current in field.CurrentValues)
                        text.Append(" " + current.Value);
                    text.AppendLine();
                }
                m_pageView.Text = text.ToString();
            }
        }
    }
}
