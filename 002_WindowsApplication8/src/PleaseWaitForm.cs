using System.Windows.Forms;

namespace WindowsApplication8
{
    /// <summary>
    /// Small form that asks the user to wait while a report loads. ReportForm shows it and closes
    /// it when the report fires InitReport.
    /// </summary>
    public class PleaseWaitForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;

        public PleaseWaitForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Name = "label1";
            this.label1.Text = "Please wait while the report loads...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PleaseWaitForm
            // 
            this.ClientSize = new System.Drawing.Size(260, 80);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "PleaseWaitForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Please Wait";
            this.ResumeLayout(false);
        }
    }
}
