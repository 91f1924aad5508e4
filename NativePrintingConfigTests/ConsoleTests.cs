using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace NativePrintingConfigTests
{
    public class ConsoleTests : RegistryTest
    {
        [Fact]
        public void HelpAndUnknownOptionsPrintUsageAndProcessNothing()
        {
            foreach (string[] args in new[] { new[] { "--help" }, new string[0], new[] { "-i", "--Excel" } })
            {
                string output = Run(args);
                Assert.StartsWith("Usage: NativePrintingConfigConsole [OPTION]", output);
                Assert.Contains("-ma,\t--miscapp,\tonly add those registry values for miscellaneous applications", output);
                Assert.DoesNotContain("IrfanView has not been installed.", output);
            }
        }

        [Fact]
        public void IrfanViewWritesPrintCommandsOnlyWhenInstalled()
        {
            Assert.Contains("IrfanView has not been installed.", Run("-i"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("giffile"));

            InstallIrfanView();
            Run("--irfanview");

            foreach (string progId in FixedProgIds.Concat(TestProgIds))
            {
                Assert.Equal(PrintCommand, Read(Registry.ClassesRoot, progId + @"\shell\print\command", ""));
            }

            // A user without rights may not make HKCR in a store that holds only the machine hive.
            // That hive and the console are copied to a folder that the user can read.
            string folder = Store + "-nobody";
            foreach (string file in Directory.GetFiles(Path.Combine(Store, "LocalMachine"), "*", SearchOption.AllDirectories))
            {
                string copy = folder + file.Substring(Store.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string bin = Directory.GetCurrentDirectory();
            foreach (string file in Directory.GetFiles(bin, "NativePrintingConfig*").Concat(Directory.GetFiles(bin, "log4net*")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            ProcessStartInfo start = new ProcessStartInfo("runuser", "-u nobody -- env MONO_REGISTRY_PATH=" + folder + " mono NativePrintingConfigConsole.exe -i");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = folder;
            using (Process process = Process.Start(start))
            {
                Assert.Contains("ERROR NativePrintingConfigLib.IrfanViewUtils - No access to the given key", process.StandardOutput.ReadToEnd());
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MiscAppWritesEmptyHeadersAndExplorerPolicy()
        {
            Registry.Users.CreateSubKey(@".DEFAULT\Software").Close();

            Run("-ma");

            foreach (RegistryKey software in new[] { Registry.CurrentUser.OpenSubKey("Software"), Registry.Users.OpenSubKey(@".DEFAULT\Software") })
            {
                Assert.Equal("", Read(software, @"Microsoft\NotePad", "szHeader"));
                Assert.Equal("", Read(software, @"Microsoft\NotePad", "szTrailer"));
                Assert.Equal("", Read(software, @"Microsoft\Internet Explorer\PageSetup", "header"));
                Assert.Equal("", Read(software, @"Microsoft\Internet Explorer\PageSetup", "footer"));
            }
            Assert.Equal(1, Read(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\Explorer", "NoNewAppAlert"));
        }

        [Fact]
        public void AllRunsEveryApplicationAndLogsEachFailure()
        {
            InstallIrfanView();

            string output = Run("--all");

            Assert.Equal(PrintCommand, Read(Registry.ClassesRoot, @"Test.ProgA\shell\print\command", ""));
            Assert.Equal("", Read(Registry.CurrentUser, @"Software\Microsoft\NotePad", "szHeader"));
            // Excel and Acrobat stop at their COM check on Mono; each failure is logged on its own.
            Assert.Equal(2, output.Split(new[] { "ERROR NativePrintingConfigConsole.Program - Unmanaged activation is not supported" }, System.StringSplitOptions.None).Length - 1);
        }
    }
}
