using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NativePrintingConfigConsole;
using Xunit;

// One registry per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NativePrintingConfigTests
{
    /// <summary>
    /// Points Mono's machine hives at a temporary folder before the first registry call, runs the
    /// console as a user would, and deletes every key that a test or a job made.
    /// </summary>
    public abstract class RegistryTest : IDisposable
    {
        protected const string OpenCommand = "\"C:\\Program Files\\IrfanView\\i_view64.exe\" \"%1\"";
        protected const string PrintCommand = OpenCommand + " /print";
        protected const string JpgFileExts = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.jpg";
        protected static readonly string[] FixedProgIds = { "giffile", "jpegfile", "Paint.Picture", "pngfile", "TIFImage.Document" };
        protected static readonly string[] TestProgIds = { "Test.ProgA", "Test.ProgB", "Test.ProgC" };

        protected static readonly string Store = Path.Combine(Path.GetTempPath(), "npc-registry-" + Guid.NewGuid().ToString("N"));
        private static readonly List<KeyValuePair<RegistryKey, string>> touched;
        private readonly List<KeyValuePair<RegistryKey, string>> made = new List<KeyValuePair<RegistryKey, string>>();

        static RegistryTest()
        {
            Directory.CreateDirectory(Store);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Store);
            AppDomain.CurrentDomain.DomainUnload += delegate { Directory.Delete(Store, true); };
            // Main reads log4net.config from the working folder; the test assembly itself runs from a shadow copy.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            touched = new List<KeyValuePair<RegistryKey, string>>();
            foreach (string path in new[] { JpgFileExts, @"Software\Microsoft\NotePad", @"Software\Microsoft\Internet Explorer\PageSetup" })
            {
                touched.Add(new KeyValuePair<RegistryKey, string>(Registry.CurrentUser, path));
            }
            foreach (string path in new[] { @"SOFTWARE\Classes\IrfanView", @"SOFTWARE\Classes\.png", @"SOFTWARE\Policies" })
            {
                touched.Add(new KeyValuePair<RegistryKey, string>(Registry.LocalMachine, path));
            }
            foreach (string progId in FixedProgIds.Concat(TestProgIds))
            {
                touched.Add(new KeyValuePair<RegistryKey, string>(Registry.ClassesRoot, progId));
            }
            touched.Add(new KeyValuePair<RegistryKey, string>(Registry.Users, ".DEFAULT"));
        }

        protected RegistryTest()
        {
            foreach (var key in touched)
            {
                string missing = FirstMissing(key.Key, key.Value);
                if (missing != null)
                {
                    made.Add(new KeyValuePair<RegistryKey, string>(key.Key, missing));
                }
            }
        }

        public void Dispose()
        {
            foreach (var key in made)
            {
                key.Key.DeleteSubKeyTree(key.Value, false);
            }
        }

        private static string FirstMissing(RegistryKey hive, string path)
        {
            string prefix = null;
            foreach (string part in path.Split('\\'))
            {
                prefix = prefix == null ? part : prefix + "\\" + part;
                using (RegistryKey key = hive.OpenSubKey(prefix))
                {
                    if (key == null)
                    {
                        return prefix;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs NativePrintingConfigConsole.exe's Main with the given arguments and returns what it
        /// printed, log lines included.
        /// </summary>
        protected static string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                typeof(AddConfigType).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        protected static void Write(RegistryKey hive, string path, string name, object value)
        {
            using (RegistryKey key = hive.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        protected static object Read(RegistryKey hive, string path, string name)
        {
            using (RegistryKey key = hive.OpenSubKey(path))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// The keys of a machine with IrfanView installed: its open command, a per-user .jpg
        /// association naming Test.ProgA and Test.ProgB, and a machine .png association naming
        /// Test.ProgC.
        /// </summary>
        protected static void InstallIrfanView()
        {
            Write(Registry.LocalMachine, @"SOFTWARE\Classes\IrfanView\shell\open\command", "", OpenCommand);
            Write(Registry.CurrentUser, JpgFileExts, "ProgID", "Test.ProgA");
            Write(Registry.CurrentUser, JpgFileExts + @"\OpenWithProgids", "Test.ProgB", "");
            Write(Registry.LocalMachine, @"SOFTWARE\Classes\.png", "", "Test.ProgC");
            foreach (string progId in TestProgIds)
            {
                Write(Registry.ClassesRoot, progId, "", "Test image");
            }
        }
    }
}
