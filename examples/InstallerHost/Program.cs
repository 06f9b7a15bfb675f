using System.Collections;
using System.Configuration.Install;
using WindowsApplication8;

namespace InstallerHost
{
    /// <summary>
    /// Does the setup host's part for Installer1 and no more: an InstallContext whose parameters
    /// hold INSTPLACE (the first argument), Install, Commit, and the Committed event, which the
    /// host raises on Commit and Mono's Commit does not.
    /// </summary>
    public class Program
    {
        static void Main(string[] args)
        {
            Commit(args[0]);
        }

        public static void Commit(string installPlace)
        {
            HostedInstaller installer = new HostedInstaller();
            installer.Context = new InstallContext();
            installer.Context.Parameters["INSTPLACE"] = installPlace;
            IDictionary savedState = new Hashtable();
            installer.Install(savedState);
            installer.Commit(savedState);
            installer.RaiseCommitted(savedState);
        }

        private class HostedInstaller : Installer1
        {
            public void RaiseCommitted(IDictionary savedState)
            {
                OnCommitted(savedState);
            }
        }
    }
}
