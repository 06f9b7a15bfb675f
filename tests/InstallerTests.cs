using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        [Fact]
        public void CommittingStartsMsiexecOnTheSettingsPackageOfTheInstallPlace()
        {
            // Without the stand-in in place Installer1 shows a message box, which would block.
            Assert.True(File.Exists("/msiexec.exe"), "copy the msiexec stand-in to /msiexec.exe, as README.md says");
            string commandLine = Path.Combine(Path.GetTempPath(), "msiexec.txt");
            // Removing an earlier run's file keeps a stale command line from passing the test.
            File.Delete(commandLine);

            InstallerHost.Program.Commit("/opt/report manager/");

            // Polls at most 300 times, 100 ms apart (about 30 seconds), until the file exists and
            // is not empty.
            for (int i = 0; i < 300 && !(File.Exists(commandLine) && new FileInfo(commandLine).Length > 0); i++)
                Thread.Sleep(100);
            Assert.Equal("/i \"/opt/report manager/configsec.msi\"", File.ReadAllText(commandLine));
        }
    }
}
