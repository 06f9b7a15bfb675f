/*
 * Loads a Crystal Reports file, fills in its database logon details and its parameter values, and
 * shows it in a viewer window. The constructor does all the work in a fixed order: it shows a wait
 * form, loads the report (its InitReport handler closes the wait form), applies one connection to
 * every table, converts each supplied text parameter to the kind the report declares, sets the
 * viewer's toolbar options and binds the document last. writeLog adds timestamped lines to a log
 * file in the Temp directory; a static flag limits writing to the instance that first opened it.
 * Dispose releases the Crystal objects step by step, and the class also holds the program's Main
 * entry point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;

namespace WindowsApplication8
{
    public class ReportForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds designer components; Dispose releases it after the Crystal objects.
        /// </summary>
        private System.ComponentModel.Container components;
        /// <summary>
        /// Shown before the report loads. It is closed by Report_InitEvent when loading succeeds,
        /// or by the catch block in the constructor when Load throws.
        /// </summary>
        private System.Windows.Forms.Form pleaseWaitForm;

        private CrystalDecisions.Windows.Forms.CrystalReportViewer crystalReportViewer1;

        /// <summary>
        /// Logging switch: set true in the constructor and set false when the log file cannot be
        /// opened. Once it is false, writeLog writes nothing more for this instance.
        /// </summary>
        private bool diag;
        System.IO.StreamWriter logFileStream;
        private CrystalDecisions.CrystalReports.Engine.Database crDatabase;
        private CrystalDecisions.CrystalReports.Engine.Tables crTables;
        private CrystalDecisions.Shared.TableLogOnInfo crTableLogOnInfo;
        private CrystalDecisions.Shared.ConnectionInfo crConnectionInfo;
        /// <summary>
        /// The loaded report. The constructor binds it to the viewer, and Dispose takes it apart.
        /// </summary>
        private CrystalDecisions.CrystalReports.Engine.ReportDocument crReportDocument;
        private CrystalDecisions.CrystalReports.Engine.ParameterFieldDefinitions paramFields;
        private CrystalDecisions.Windows.Forms.PageView pageview;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;

        /// <summary>
        /// When true, Dispose skips releasing every Crystal object and goes straight to the base
        /// class.
        /// </summary>
        private bool exceptionCaught;
        /// <summary>
        /// Static, so it is shared by every ReportForm in the process. It becomes true as soon as
        /// any instance opens the log file.
        /// </summary>
        private static bool logsetup = false;
        /// <summary>
        /// Per instance: true only in the instance that opened the log. Together with logsetup, it
        /// lets that instance keep logging while later instances write nothing.
        /// </summary>
        bool IOwnLog = false;
               
        /// <summary>
        /// A name/value pair supplied by the caller. The name must match a report parameter name
        /// exactly, and the value text is parsed according to that parameter's declared kind.
        /// </summary>
        public struct ReportParameters
        {
            public string value;
            public string name;
        }


        /// <summary>
        /// Passes an empty array to the main constructor, so the parameter-matching loop finds
        /// nothing to set.
        /// </summary>
        public ReportForm(string reportFileName, string reportDatabase, string reportServerName, string reportUserName, string reportPassword, bool runAs, string runAsUser, string runAsDomain, string runAsPassword, bool AllowDrillDown, bool DisplayGroupTree, bool ShowExportButton, bool ShowGotoPageButton, bool ShowGroupTreeButton, bool ShowPrintButton, bool ShowRefreshButton, bool ShowTextSearchButton, bool ShowZoomButton, bool ShowPageNavigateButtons) : this(reportFileName, reportDatabase, reportServerName, reportUserName, reportPassword, runAs, runAsUser, runAsDomain, runAsPassword, AllowDrillDown, DisplayGroupTree, ShowExportButton, ShowGotoPageButton, ShowGroupTreeButton, ShowPrintButton, ShowRefreshButton, ShowTextSearchButton, ShowZoomButton, ShowPageNavigateButtons, new  ReportParameters[0] { } )
        {
        }

        /// <summary>
        /// Builds and fills the whole report view. An exception from Load reaches the caller after
        /// the wait form is closed; parse failures only show a message and skip that parameter.
        /// </summary>
        public ReportForm(string reportFileName, string reportDatabase, string reportServerName, string reportUserName, string reportPassword, bool runAs, string runAsUser, string runAsDomain, string runAsPassword, bool AllowDrillDown, bool DisplayGroupTree, bool ShowExportButton, bool ShowGotoPageButton, bool ShowGroupTreeButton, bool ShowPrintButton, bool ShowRefreshButton, bool ShowTextSearchButton, bool ShowZoomButton, bool ShowPageNavigateButtons, ReportForm.ReportParameters[] ReportParams)
        {
            toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel("");
            // Logging must be on before the first writeLog call below, or the log file is never
            // opened.
            diag = true;
            logFileStream = null;

            // Must run before any writeLog call, because writeLog may write failure text to
            // toolStripStatusLabel1. It must also run before the viewer properties are set further
            // down.
            InitializeComponent();

            writeLog("Beginning Report Generation");
            writeLog("");
            writeLog("Report File Name: " + reportFileName);
            writeLog("Report Database: " + reportDatabase);
            writeLog("Report Server Name: " + reportServerName);
            writeLog("Report User Name: " + reportUserName);
            
            //Report viewer init routine
            writeLog("Begin Report Run Routine");

            writeLog("Open Please Wait Form");
            // Show is non-modal, so the constructor keeps running while the wait form is visible.
            pleaseWaitForm = new PleaseWaitForm();
            pleaseWaitForm.Show();
            writeLog("Please Wait Form Opened");

            writeLog("Begin Display Init");

            writeLog("End Display Init");

            writeLog("Begin Report Init");

            // A missing file is only logged. Construction still goes on to the Load call.
            if (!System.IO.File.Exists(reportFileName))
                writeLog("File Does Not Exist! " + reportFileName);
            
            crReportDocument = new ReportDocument();

            // Bound before Load so the handler is in place when the report raises the event.
            crReportDocument.InitReport += new EventHandler(this.Report_InitEvent);
            writeLog("InitReport Event Bound");

            exceptionCaught = false;

            writeLog("Begin Load Report");
            try
            {
                crReportDocument.Load(reportFileName);
            }
            catch
            {
                // A failed Load never raises InitReport, so the wait form is closed here.
                pleaseWaitForm.Close();
                // A bare throw passes the original exception and stack trace to whoever
                // constructed the form.
                throw;
            }
            writeLog("Report Loaded Finished");

            if (exceptionCaught == false)
            {
                writeLog("Report Load Successful");
                
                //database connection info

                crConnectionInfo = new CrystalDecisions.Shared.ConnectionInfo();

                // This one ConnectionInfo object is applied to every table in the loop below.
                crConnectionInfo.ServerName = reportServerName;
                crConnectionInfo.DatabaseName = reportDatabase;
                crConnectionInfo.UserID = reportUserName;
                crConnectionInfo.Password = reportPassword;


                crDatabase = crReportDocument.Database;
                crTables = crDatabase.Tables;
                
                //null server name is for if the report doesn't have any actual ODBC/OLEDB data connections
                if ((reportServerName == null) || (reportServerName == ""))
                {
                    //if username is null as well, there's no connection info, don't bother trying to set this
                    if ((reportUserName != null) && (reportUserName != ""))
                    {
                        // With no server name, only the credentials are set. For example, server
                        // "" and user "sa" reach this call, while server "" and user "" skip logon
                        // entirely.
                        crReportDocument.SetDatabaseLogon(reportUserName, reportPassword);

                    }
                }
                else
                {
                    // A named server uses the overload that also carries the server and database
                    // names.
                    crReportDocument.SetDatabaseLogon(reportUserName, reportPassword, reportServerName, reportDatabase, true);

                }

                writeLog("Report Database Set");

                //logon info for report objects
                foreach (CrystalDecisions.CrystalReports.Engine.Table table in crTables)
                {
                    // Runs for every table whatever branch ran above. When the server name is
                    // empty, each table therefore gets an empty server name along with the given
                    // credentials.
                    crTableLogOnInfo = table.LogOnInfo;
                    crTableLogOnInfo.ConnectionInfo = crConnectionInfo;
                    table.ApplyLogOnInfo(crTableLogOnInfo);
                }

                writeLog("Logon info applied to report objects");

                // These are the parameter definitions declared by the report. Values are matched
                // to them by name below.
                paramFields = crReportDocument.DataDefinition.ParameterFields;
                object value;
                
                bool parsedBoolean;
                DateTime parsedDateTime;
                decimal parsedNumber;
                bool skipParam;
                // For each report parameter, every supplied pair is checked. A name given twice
                // adds two discrete values: for example, "Region"="East" and "Region"="West" both
                // end up in CurrentValues.
                foreach (ParameterFieldDefinition pfd in paramFields)
                {
                    // Only parameters of type ReportParameter are filled; parameters of other
                    // types are ignored even when a name matches.
                    if (pfd.ParameterType == CrystalDecisions.Shared.ParameterType.ReportParameter)
                    {
                        foreach (ReportParameters parm in ReportParams)
                        {
                            // String == compares ordinally and case-sensitively, so "region" does
                            // not match "Region".
                            if (parm.name == pfd.Name)
                            {
                                // When parsing fails a message is shown and the parameter is
                                // skipped, as it is for an unknown kind.
                                value = "";
                                skipParam = false;
                                if (pfd.ParameterValueKind == CrystalDecisions.Shared.ParameterValueKind.BooleanParameter)
                                {
                                    // Boolean.TryParse accepts "true" or "False" in any letter
                                    // case, but rejects "1" or "yes".
                                    if (!Boolean.TryParse(parm.value, out parsedBoolean))
                                    {
                                        System.Windows.Forms.MessageBox.Show("Unable to Parse \"" + parm.value + "\" as a Boolean Parameter");                                        
                                        skipParam = true;
                                    }
                                    else
                                    {
                                        value = parsedBoolean;
                                    }
                                }
                                else if (pfd.ParameterValueKind == CrystalDecisions.Shared.ParameterValueKind.CurrencyParameter)
                                {
                                    // Both Currency and Number kinds become decimal, parsed with
                                    // the current culture. Under a culture that uses '.' as the
                                    // decimal separator, "12.50" gives 12.50m.
                                    if (!Decimal.TryParse(parm.value, out parsedNumber))
                                    {
                                        System.Windows.Forms.MessageBox.Show("Unable to Parse \"" + parm.value + "\" as a Decimal Parameter");
                                        skipParam = true;
                                    }
                                    else
                                    {
                                        value = parsedNumber;
                                    }
                                }
                                else if (pfd.ParameterValueKind == CrystalDecisions.Shared.ParameterValueKind.DateParameter)
                                {
                                    if (!DateTime.TryParse(parm.value, out parsedDateTime))
                                    {
                                        System.Windows.Forms.MessageBox.Show("Unable to Parse \"" + parm.value + "\" as a Date Parameter");
                                        skipParam = true;
                                    }
                                    else
                                    {
                                        value = parsedDateTime;
                                    }
                                }
                                else if (pfd.ParameterValueKind == CrystalDecisions.Shared.ParameterValueKind.DateTimeParameter)
                                {
                                    // Date, DateTime and Time kinds all become a DateTime.
                                    // Time-only text such as "14:30" parses to today's date at
                                    // 14:30.
                                    if (!DateTime.TryParse(parm.value, out parsedDateTime))
                                    {
                                        System.Windows.Forms.MessageBox.Show("Unable to Parse \"" + parm.value + "\" as a DateTime Parameter");
                                        skipParam = true;
                                    }
                                    else
                                    {
                                        value = parsedDateTime;
                                    }
                                }
                                else if (pfd.ParameterValueKind == CrystalDecisions.Shared.ParameterValueKind.NumberParameter)
                                {
                                    if (!Decimal.TryParse(parm.value, out parsedNumber))
                                    {
                                        System.Windows.Forms.MessageBox.Show("Unable to Parse \"" + parm.value + "\" as a Number Parameter");
                                        skipParam = true;
                                    }
                                    else
                                    {
                                        value = parsedNumber;
                                    }
                                }
                                else if (pfd.ParameterValueKind == CrystalDecisions.Shared.ParameterValueKind.StringParameter)
                                {
                                    // Text is passed through unchanged, so an empty string is set
                                    // as an empty value.
                                    value = parm.value;
                                }
                                else if (pfd.ParameterValueKind == CrystalDecisions.Shared.ParameterValueKind.TimeParameter)
                                {
                                    if (!DateTime.TryParse(parm.value, out parsedDateTime))
                                    {
                                        System.Windows.Forms.MessageBox.Show("Unable to Parse \"" + parm.value + "\" as a Time Parameter");
                                        skipParam = true;
                                    }
                                    else
                                    {
                                        value = parsedDateTime;
                                    }
                                }
                                else
                                {
                                    // A kind that no branch handles is reported and skipped, just
                                    // like a parse failure.
                                    System.Windows.Forms.MessageBox.Show("Unable to determine type for parameter: " + pfd.Name);
                                    skipParam = true;
                                }

                                if (!skipParam)
                                {
                                    // Each accepted value is a single discrete value, not a range.
                                    // It is added both to the definition and to the document's
                                    // parameter field of the same name.
                                    CrystalDecisions.Shared.ParameterDiscreteValue pdv = new CrystalDecisions.Shared.ParameterDiscreteValue();
                                    pdv.Value = value;
                                    pdv.IsRange = false;
                                    pfd.CurrentValues.Add(pdv);
                                    crReportDocument.ParameterFields[pfd.Name].CurrentValues.Add(pdv);
                                }
                            }
                        }
                    }
                }

                // Toolbar options come straight from the constructor arguments. The toolbar itself
                // is always shown.
                crystalReportViewer1.DisplayGroupTree = DisplayGroupTree;
                crystalReportViewer1.ShowRefreshButton = ShowRefreshButton;
                crystalReportViewer1.ShowGotoPageButton = ShowGotoPageButton;
                crystalReportViewer1.DisplayToolbar = true;
                crystalReportViewer1.ShowTextSearchButton = ShowTextSearchButton;
                crystalReportViewer1.ShowZoomButton = ShowZoomButton;
                crystalReportViewer1.ShowPrintButton = ShowPrintButton;
                crystalReportViewer1.ShowPageNavigateButtons = ShowPageNavigateButtons;
                crystalReportViewer1.ShowGroupTreeButton = ShowGroupTreeButton;
                crystalReportViewer1.ShowExportButton = ShowExportButton;
                crystalReportViewer1.EnableDrillDown = AllowDrillDown;

                writeLog("Report Attributes Set");

    
                // This instance only supplies a type to compare against, and Dispose releases it.
                pageview = new CrystalDecisions.Windows.Forms.PageView();
                
                //this whole 30 lines or so of code is just to get the titlebar to appear on the window - it's a kind of an undocumented thing involving the crystalreportviewer having an internal pageview that needs to have autoscroll set on it.  You'd think the CrystalReportViewer.AutoScroll = true would do this.. Why not??

                foreach (Control ctl in crystalReportViewer1.Controls)
                {
                    // The comparison is an exact type match, so a subclass of PageView would not
                    // match. Every matching child gets AutoScroll set and a layout pass.
                    if (ctl.GetType() == pageview.GetType())
                    {
                        //found it, pageview control
                        writeLog("Found PageView, setting autoscroll on");
                        ((CrystalDecisions.Windows.Forms.PageView)ctl).AutoScroll = true;
                        CrystalDecisions.Windows.Forms.PageView pgview = (CrystalDecisions.Windows.Forms.PageView)ctl;
                        pgview.PerformLayout();
                    }                    
                }


                
                // Logon and parameter values are in place before this point, so the viewer
                // receives the document with them already applied.
                writeLog("Binding Report Viewer to Report Doc");
                //
                //I don't know why but apparently, we have to bind the report document to the viewer AFTER the form has displayed, otherwise the 
                //titlebar and border don't display right.  Putting it here seems to fix it.  Go figure.
                //
                crystalReportViewer1.ReportSource = crReportDocument;     
                writeLog("Report Viewer Bound");
            }
        }


        /// <summary>
        /// Raised from inside crReportDocument.Load, so the wait form closes before Load returns to
        /// the constructor.
        /// </summary>
        private void Report_InitEvent(System.Object sender, EventArgs e)
        {
            //*** Called after Report.Load completes

            writeLog("Report Init fired, closing Please Wait box");

            pleaseWaitForm.Close();

            writeLog("Please Wait box closed");

        }

        /// <summary>
        /// Releases the Crystal objects one at a time and updates stage before each step. If a
        /// NullReferenceException occurs, the message names the step it came from. Other exception
        /// types are not caught here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !exceptionCaught)
            {
                string stage = "";
                try
                {
                    stage = "ConnectionInfo";
                    crConnectionInfo = null;

                    stage = "cdDatabase";
                    if (crDatabase != null) crDatabase.Dispose();

                    stage = "crTables";
                    if (crTables != null) crTables.Dispose();

                    stage = "crTableLogOnInfo";
                    crTableLogOnInfo = null;

                    stage = "crReportDocument";
                    if (crReportDocument != null)
                    {
                        // Database, DataSourceConnections and Rows are read through the document
                        // again, apart from the cached crDatabase and crTables released above.
                        if (crReportDocument.Database != null)
                            crReportDocument.Database.Dispose();

                        if (crReportDocument.DataSourceConnections != null)
                        {
                            // Dereference all DataSourceConnections
                            crReportDocument.DataSourceConnections.Clear();
                        }

                        if (crReportDocument.Rows != null)
                        {
                            // Dereference all other SCC objects
                            crReportDocument.Rows.Dispose();
                        }

                        crReportDocument.Dispose();
                    }


                    stage = "parmFields";
                    if (paramFields != null) paramFields.Dispose();

                    stage = "pageView";
                    if (pageview != null) pageview.Dispose();

                    stage = "crystalReportViewer";
                    if (this.crystalReportViewer1 != null) crystalReportViewer1.Dispose();

                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                catch (System.NullReferenceException)
                {
                    System.Windows.Forms.MessageBox.Show("An error occured closing the report viewer during stage: " + stage);
                }
            }
            // Reached whenever the block above finishes or its NullReferenceException is caught,
            // so the base form is always disposed in those cases.
            base.Dispose(disposing);

        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportForm));
            this.crystalReportViewer1 = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // crystalReportViewer1
            // 
            this.crystalReportViewer1.ActiveViewIndex = -1;
            this.crystalReportViewer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.crystalReportViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crystalReportViewer1.Location = new System.Drawing.Point(0, 0);
            this.crystalReportViewer1.Name = "crystalReportViewer1";
            this.crystalReportViewer1.Size = new System.Drawing.Size(496, 476);
            this.crystalReportViewer1.TabIndex = 0;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 454);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(496, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            this.toolStripStatusLabel1.Click += new System.EventHandler(this.toolStripStatusLabel1_Click);
            // 
            // ReportForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(496, 476);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.crystalReportViewer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ReportForm";
            this.Text = "unnamed Report";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.ReportForm_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The entry point lives in this class. Windows Forms requires a single-threaded apartment
        /// for the main UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With no arguments MainForm starts bare; otherwise the arguments are passed to it
            // unchanged.
            if (args.Length == 0)
            {
                Application.Run(new MainForm()); 
            }
            else
            {
                Application.Run(new MainForm(args));
            }
        }

        /// <summary>
        /// Writes one timestamped line per call. It opens the file, writes and closes it again, so
        /// no stream stays open between calls.
        /// </summary>
        private void writeLog(string instring)
        {
            // The path is rebuilt on every call. For example, a Temp value of C:\Temp gives
            // C:\Temp\reportmgr.log.
            string logfilepath = Environment.GetEnvironmentVariable("Temp");
            logfilepath += "\\reportmgr.log";
            System.IO.StreamWriter s = null;

            // Later instances are shut out once another instance has set logsetup, because their
            // own IOwnLog is still false.
            if (IOwnLog || !logsetup)
            {
                // An existing log is appended to, and a missing one is created by the branch
                // below.
                if ((diag) && (System.IO.File.Exists(logfilepath)))
                {

                    try
                    {
                        s = System.IO.File.AppendText(logfilepath);
                        logsetup = true;
                        IOwnLog = true;
                    }
                    catch (System.IO.IOException)
                    {

                        toolStripStatusLabel1.Text = "Diagnostic Logging was enabled, but unable to access the log file.  Log file may be in use by another session.";
                        toolStripStatusLabel1.Available = true;
                        // Turning logging off means this call and every later call write nothing,
                        // while the status bar keeps the message.
                        diag = false;
                    }
                    catch (Exception e)
                    {
                        toolStripStatusLabel1.Text = "Error during diagnostic logging: " + e.Message;
                        diag = false;
                    }
                }
                else if ((diag) && (!System.IO.File.Exists(logfilepath)))
                {
                    s = System.IO.File.CreateText(logfilepath);
                    logsetup = true;
                    IOwnLog = true;
                }

                string logtext;
                // Short date plus short time gives minute resolution, so entries within the same
                // minute carry the same stamp.
                logtext = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                if (diag)
                {
                    // s is always open here: diag can only still be true if one of the two
                    // branches above opened the file.
                    s.WriteLine(logtext + " " + instring);                    
                    s.Close();
                }
            }
        }

        /// <summary>
        /// Wired to Load in InitializeComponent. All set-up already happens in the constructor, so
        /// this does nothing.
        /// </summary>
        private void ReportForm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Wired to the status label's Click event; clicking it has no effect.
        /// </summary>
        private void toolStripStatusLabel1_Click(object sender, EventArgs e) {}
    }
}
