using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace WindowsApplication8
{
    /// <summary>
    /// Main window of the report manager: the reports of the catalog as a tree. Double-clicking a
    /// report opens it in a ReportForm with the catalog's logon. Started with arguments, it also
    /// opens the report file of args[0], with each further "name=value" as one parameter.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TreeView treeView1;
        private DataTable reportTable;
        private string[] commandArgs;

        public MainForm() : this(new string[0])
        {
        }

        public MainForm(string[] args)
        {
            commandArgs = args;
            InitializeComponent();

            // The catalog beside the program: a key, its parent (-1 at the top), the text, and for
            // a report its file, relative to the program's folder, and its logon.
            reportTable = new DataTable("report");
            reportTable.Columns.Add("key", typeof(int));
            reportTable.Columns.Add("parent", typeof(int));
            reportTable.Columns.Add("text", typeof(string));
            reportTable.Columns.Add("file", typeof(string));
            reportTable.Columns.Add("database", typeof(string));
            reportTable.Columns.Add("server", typeof(string));
            reportTable.Columns.Add("user", typeof(string));
            reportTable.Columns.Add("password", typeof(string));
            reportTable.PrimaryKey = new DataColumn[] { reportTable.Columns["key"] };
            DataSet catalog = new DataSet("catalog");
            catalog.Tables.Add(reportTable);
            catalog.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports.xml"));

            IndexedTreeNode rootNode = new IndexedTreeNode("Reports", -1, false);
            treeView1.Nodes.Add(rootNode);
            PopulateTreeFromDataset.Populate(treeView1, rootNode, reportTable, "parent", "key", "text");
            treeView1.ExpandAll();
        }

        private void InitializeComponent()
        {
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Name = "treeView1";
            this.treeView1.TabIndex = 0;
            this.treeView1.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseDoubleClick);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(320, 420);
            this.Controls.Add(this.treeView1);
            this.Name = "MainForm";
            this.Text = "Report Manager";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            if (commandArgs.Length == 0)
                return;

            ReportForm.ReportParameters[] reportParams = new ReportForm.ReportParameters[commandArgs.Length - 1];
            for (int i = 1; i < commandArgs.Length; i++)
            {
                int equals = commandArgs[i].IndexOf('=');
                reportParams[i - 1].name = commandArgs[i].Substring(0, equals);
                reportParams[i - 1].value = commandArgs[i].Substring(equals + 1);
            }
            OpenReport(commandArgs[0], "", "", "", "", reportParams);
        }

        private void treeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Folders and the root have no file, so only a report opens.
            DataRow row = reportTable.Rows.Find(((IndexedTreeNode)e.Node).tableIndex);
            if (row == null || row.IsNull("file"))
                return;

            OpenReport(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)row["file"]), row["database"] as string,
                       row["server"] as string, row["user"] as string, row["password"] as string, new ReportForm.ReportParameters[0]);
        }

        /// <summary>
        /// Opens the report in a ReportForm owned by this window, with every viewer button on. The
        /// form does its work in its constructor, so a failure is shown here.
        /// </summary>
        private void OpenReport(string file, string database, string server, string user, string password, ReportForm.ReportParameters[] reportParams)
        {
            try
            {
                ReportForm reportForm = new ReportForm(file, database, server, user, password, false, "", "", "",
                                                       true, true, true, true, true, true, true, true, true, true, reportParams);
                AddOwnedForm(reportForm);
                reportForm.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to open the report " + file + ": " + ex.Message, "Report Manager");
            }
        }
    }
}
