using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CrystalDecisions.Windows.Forms;
using WindowsApplication8;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The first ReportForm of the process: only that one writes the log, so it is made once,
    /// before any other test of the collection makes another.
    /// </summary>
    public class FirstReportRun : IDisposable
    {
        /// <summary>
        /// Concatenating a null Temp variable gives "", so with Temp unset the log path becomes
        /// "/reportmgr.log" at the root.
        /// </summary>
        public readonly string LogFile = Environment.GetEnvironmentVariable("Temp") + "/reportmgr.log";
        public readonly ReportForm Form;

        public FirstReportRun()
        {
            // Deleting the old log first lets the log assertions see only this run.
            File.Delete(LogFile);
            // Region is given twice to make a multi-value parameter. CustomerFilter is defined but
            // left empty, and NoSuchParameter matches no definition, so the form must skip both
            // without failing.
            Form = new ReportForm(ReportManagerTests.Sales, "sales", "dbhost", "reader", "secret", false, "", "", "",
                                  true, true, true, true, true, true, true, true, true, true, new[]
                                  {
                                      Parameter("Region", "North"), Parameter("Region", "South"),
                                      Parameter("From", "2026-01-31"), Parameter("MinimumTotal", "250"),
                                      Parameter("ShowDetails", "true"), Parameter("CustomerFilter", "ignored"),
                                      Parameter("NoSuchParameter", "ignored")
                                  });
        }

        public static ReportForm.ReportParameters Parameter(string name, string value)
        {
            ReportForm.ReportParameters parameter = new ReportForm.ReportParameters();
            parameter.name = name;
            parameter.value = value;
            return parameter;
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    /// <summary>
    /// Ties FirstReportRun to the collection, so xUnit builds it once before the collection's first
    /// test and disposes it after the last.
    /// </summary>
    [CollectionDefinition("Report manager")]
    public class ReportManagerCollection : ICollectionFixture<FirstReportRun>
    {
    }

    [Collection("Report manager")]
    public class ReportManagerTests
    {
        /// <summary>
        /// Resolved beside the test assembly, so a reports folder holding Sales.xml must be there
        /// at run time.
        /// </summary>
        public static readonly string Sales = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports", "Sales.xml");

        private readonly FirstReportRun m_run;

        public ReportManagerTests(FirstReportRun run)
        {
            m_run = run;
        }

        private static ReportDocument Document(Form form)
        {
            // Single throws unless the form holds exactly one viewer. The cast fails if the
            // viewer's source is anything but a ReportDocument.
            return (ReportDocument)form.Controls.OfType<CrystalReportViewer>().Single().ReportSource;
        }

        private static object[] Values(ParameterValues values)
        {
            // Flattens discrete values to plain objects so that whole arrays can be compared. A
            // value of any other kind makes Cast throw.
            return values.Cast<ParameterDiscreteValue>().Select(value => value.Value).ToArray();
        }

        [Fact]
        public void ReportFormParsesParametersByKindAppliesTheLogonAndLogsTheRun()
        {
            ReportDocument document = Document(m_run.Form);

            // Each definition's current values must match the same-named field's, so the form has
            // to fill both places alike.
            foreach (ParameterFieldDefinition definition in document.DataDefinition.ParameterFields)
                Assert.Equal(Values(definition.CurrentValues), Values(document.ParameterFields[definition.Name].CurrentValues));
            Assert.Equal(new object[] { "North", "South" }, Values(document.ParameterFields["Region"].CurrentValues));
            // The text "2026-01-31" must come back as a DateTime and "250" as the decimal 250, so
            // each value is converted by its definition's kind.
            Assert.Equal(new object[] { new DateTime(2026, 1, 31) }, Values(document.ParameterFields["From"].CurrentValues));
            Assert.Equal(new object[] { 250m }, Values(document.ParameterFields["MinimumTotal"].CurrentValues));
            Assert.Equal(new object[] { true }, Values(document.ParameterFields["ShowDetails"].CurrentValues));
            // Only report parameters are filled.
            Assert.Empty(document.ParameterFields["CustomerFilter"].CurrentValues);

            // Sales.xml has to define two tables. Each must carry the server, database, user and
            // password given to the constructor.
            Assert.Equal(2, document.Database.Tables.Count);
            foreach (Table table in document.Database.Tables)
            {
                ConnectionInfo logon = table.LogOnInfo.ConnectionInfo;
                Assert.Equal(new[] { "dbhost", "sales", "reader", "secret" },
                             new[] { logon.ServerName, logon.DatabaseName, logon.UserID, logon.Password });
            }

            // The log is readable here only because the fixture's form is the first of the
            // process.
            string log = File.ReadAllText(m_run.LogFile);
            Assert.Contains("Report File Name: " + Sales, log);
            Assert.Contains("Report Server Name: dbhost", log);
            Assert.Contains("Report Viewer Bound", log);
        }

        [Fact]
        public void PopulateBuildsTheNestedTreeInRowOrder()
        {
            DataTable table = new DataTable();
            table.Columns.Add("parent", typeof(int));
            table.Columns.Add("key", typeof(int));
            table.Columns.Add("text", typeof(string));
            // Row order is mixed on purpose: child b comes before its parent, top a. A parent of
            // -1 marks a top row, and grandchild (key 4) hangs under child a (key 2).
            table.Rows.Add(1, 3, "child b");
            table.Rows.Add(-1, 1, "top a");
            table.Rows.Add(1, 2, "child a");
            table.Rows.Add(2, 4, "grandchild");
            table.Rows.Add(-1, 5, "top b");

            TreeView tree = new TreeView();
            IndexedTreeNode root = new IndexedTreeNode("root", 7, false);
            tree.Nodes.Add(root);
            PopulateTreeFromDataset.Populate(tree, root, table, "parent", "key", "text");

            // Top rows keep table order, and so do children: child b stays ahead of child a,
            // although its key, 3, is higher.
            Assert.Equal(new[] { "top a", "top b" }, root.Nodes.Cast<TreeNode>().Select(node => node.Text));
            IndexedTreeNode topA = (IndexedTreeNode)root.Nodes[0];
            Assert.Equal(new[] { "child b", "child a" }, topA.Nodes.Cast<TreeNode>().Select(node => node.Text));
            IndexedTreeNode grandchild = (IndexedTreeNode)topA.Nodes[1].Nodes[0];
            // A node made from a row stores the row's key, not its row index (3), as tableIndex,
            // and has isDBItem set, unlike the hand-made root.
            Assert.Equal(new object[] { "grandchild", 4, true }, new object[] { grandchild.Text, grandchild.tableIndex, grandchild.isDBItem });
            Assert.Empty(grandchild.Nodes);

            // This overload builds a detached node named after its first argument, with the top
            // rows beneath it, and returns a holder whose only child is that node.
            TreeNode built = PopulateTreeFromDataset.Populate("catalog", table, "parent", "key", "text").Nodes.Cast<TreeNode>().Single();
            Assert.Equal(new[] { "catalog", "top a", "top b" }, new[] { built.Text, built.Nodes[0].Text, built.Nodes[1].Text });
        }

        [Fact]
        public void MainFormFillsItsTreeFromTheShippedCatalog()
        {
            using (MainForm main = new MainForm())
            {
                TreeView tree = main.Controls.OfType<TreeView>().Single();
                // The shipped catalog must give the top node exactly one folder, holding these two
                // reports in this order.
                TreeNode folder = tree.Nodes[0].Nodes.Cast<TreeNode>().Single();
                Assert.Equal(new[] { "Orders by region", "Stock list" }, folder.Nodes.Cast<TreeNode>().Select(node => node.Text));
            }
        }

        [Fact]
        public void MainFormOpensTheReportOfItsArgumentsWithTheirParameters()
        {
            // The arguments are the report path followed by name=value pairs; each pair here sets
            // one value.
            using (MainForm main = new MainForm(new[] { Sales, "Region=West", "ShowDetails=false" }))
            {
                main.Show();
                ReportForm report = main.OwnedForms.OfType<ReportForm>().Single();
                ReportDocument document = Document(report);
                Assert.Equal(new object[] { "West" }, Values(document.ParameterFields["Region"].CurrentValues));
                Assert.Equal(new object[] { false }, Values(document.ParameterFields["ShowDetails"].CurrentValues));
                // No server is given on the command line, so the tables are left with an empty
                // server name.
                Assert.Equal("", document.Database.Tables[0].LogOnInfo.ConnectionInfo.ServerName);
                report.Dispose();
            }
        }
    }
}
