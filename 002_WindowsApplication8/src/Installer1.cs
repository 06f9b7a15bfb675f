using System.ComponentModel;
using System.Configuration.Install;

namespace WindowsApplication8
{
    /// <summary>
    /// Picked up by the setup's custom-action step because of RunInstaller(true).
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public Installer1()
        {
            // This call is required by the Designer.
            InitializeComponent();
            // Runs after the install transaction has been committed, so the files are already in
            // place when the settings package is started.
            this.Committed += new System.Configuration.Install.InstallEventHandler(this.AfterCommitEventHandler);
        }
        /// <summary>
        /// Starts msiexec on configsec.msi and does not wait for it, so a failure inside that
        /// package is never seen here. Only a failure to start it reaches the message box.
        /// </summary>
        private void AfterCommitEventHandler(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            try
            {
                // INSTPLACE is passed in by the setup as a custom-action parameter. It is joined
                // to the file name with no separator, so it must end with a backslash.
                string strdir = Context.Parameters["INSTPLACE"];
                // msiexec is taken from the system directory rather than found through PATH.
                string sysdir = System.Environment.SystemDirectory.Trim();
                using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(sysdir + "\\msiexec.exe", "/i \"" + strdir + "configsec.msi\""))
                {
                }
            }
            catch (System.Exception exc)
            {
                System.Windows.Forms.MessageBox.Show("An error occured when applying security settings to allow report manager to run with full trust in .Net security.  You should do this manually by running the configsec.msi file in the installation directory.  Please see the readme file or help for more information.  The error was:\n\n" + exc.Message + "\n\n" + exc.Source + "\n\n" + exc.StackTrace, "Error Applying Security");
            }
        }

        private void BeforeInstallEventHandler(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            try
            {
                string strdir = Context.Parameters["INSTPLACE"];
                string sysdir = System.Environment.SystemDirectory.Trim();
                System.Diagnostics.Process.Start(sysdir + "\\msiexec.exe", "/i \"" + strdir + "configsec.msi\"");
            }
            catch (System.Exception)
            {
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// Performs the installation.
        /// </summary>
        /// <param name="savedState">
        /// An <see cref="T:System.Collections.IDictionary"/> that contains the state of the computer after all the installers in the collection have run.
        /// </param>
        /// <exception cref="T:System.Configuration.Install.InstallException">
        /// The <paramref name="savedState"/> parameter is null.
        /// </exception>
        public override void Install(System.Collections.IDictionary savedState)
        {
            base.Install(savedState);
        }

        /// <summary>
        /// Completes the install transaction and removes the backup files made during the installation.
        /// </summary>
        /// <param name="savedState">
        /// An <see cref="T:System.Collections.IDictionary"/> object that contains the state of the computer after all of the installers in the collection have run.
        /// </param>
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
        }

        /// <summary>
        /// Undoes the installation instructed by the installation installers.
        /// </summary>
        /// <param name="savedState">
        /// An <see cref="T:System.Collections.IDictionary"/> object that contains the state of the computer after all of the installers in the collection have run.
        /// </param>
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
