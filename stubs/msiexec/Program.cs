// Stand-in for the Windows Installer program msiexec: it installs nothing. It prints its command
// line, quoting each argument that is not an option, and writes it to msiexec.txt in the temp
// folder for a test to read. See README.md.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Msiexec
{
    class Program
    {
        static void Main(string[] args)
        {
            string commandLine = String.Join(" ", args.Select(arg => Regex.IsMatch(arg, "^/[A-Za-z]+$") ? arg : "\"" + arg + "\""));
            Console.WriteLine(commandLine);
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "msiexec.txt"), commandLine);
        }
    }
}
