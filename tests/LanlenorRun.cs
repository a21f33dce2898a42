using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Siemens.Automation.Setup.Lanlenor.Engine;

namespace Lanlenor.Tests
{
    /// <summary>
    /// Runs LANLENOR.exe as a user runs it (mono, MONO_IOMAP=all, the stand-ins schtasks.exe and regedit.exe on PATH) in a folder
    /// of its own: its own registry (MONO_REGISTRY_PATH), Windows and Common Files folders, HOME and log folders, on a copy of the sample bundle.
    /// </summary>
    public sealed class LanlenorRun
    {
        /// <summary>
        /// Numbers the runs so each Run logs to logs/&lt;n&gt;/LANLENOR.log, starting at 1, and
        /// earlier logs stay readable.
        /// </summary>
        private int m_Runs;

        public LanlenorRun()
        {
            // A fresh folder per instance keeps the registry, folders and logs of parallel tests
            // apart.
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lanlenor-test-" + Guid.NewGuid().ToString("N"))).FullName;
            // Created up front because windir points at it.
            Directory.CreateDirectory(Path.Combine(Root, "windows"));
        }

        public string Root { get; private set; }

        public string LogFile { get; private set; }

        public string Log { get; private set; }

        public string Output { get; private set; }

        /// <summary>The repository's folder of the given relative path.</summary>
        public static string RepositoryPath(string relative)
        {
            // Walks up from the test binaries; the first folder holding stubs/SampleBundle is
            // taken as the repository root.
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs", "SampleBundle")))
                    return Path.Combine(dir.FullName, relative);
            }
            throw new DirectoryNotFoundException(relative);
        }

        /// <summary>Copies the sample bundle into this run's folder, lets <paramref name="change"/> change the copy, and builds its .msi files there.</summary>
        public string CopySampleBundle(Action<string> change = null)
        {
            string bundle = Path.Combine(Root, "bundle");
            string source = RepositoryPath(Path.Combine("stubs", "SampleBundle"));
            // The .msi files are not copied: build-msi.sh builds them in the copy after change has
            // run, so edits reach the packages.
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".msi")))
            {
                // The +1 drops the separator after source.
                string target = Path.Combine(bundle, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            if (change != null)
                change(bundle);
            Assert(Execute("sh", Path.Combine(bundle, "build-msi.sh") + " " + bundle, null) == 0, "build-msi.sh failed: " + Output);
            return bundle;
        }

        /// <summary>Runs LANLENOR.exe with the arguments and a log file of its own (a /logfile= of the arguments wins); returns the exit code.</summary>
        public int Run(params string[] args)
        {
            LogFile = Path.Combine(Root, "logs", (++m_Runs).ToString(), "LANLENOR.log");
            string exe = Path.Combine(Path.GetDirectoryName(typeof(Installer).Assembly.Location), "LANLENOR.exe");
            // Mono splits the arguments as a shell does: '\' escapes, so each one is quoted with its '\' doubled
            string arguments = "/logfile=" + LogFile + " " + string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\") + "\""));
            // MONO_REGISTRY_PATH puts the registry under Root/registry, where RegistryValue and
            // RegistryKeyExists read it.
            int exitCode = Execute("mono", "\"" + exe + "\" " + arguments, p =>
            {
                p.EnvironmentVariables["MONO_IOMAP"] = "all";
                p.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
                p.EnvironmentVariables["windir"] = Path.Combine(Root, "windows");
                p.EnvironmentVariables["CommonProgramFiles"] = Path.Combine(Root, "common");
                p.EnvironmentVariables["HOME"] = Path.Combine(Root, "home");
                // The stub folders come first on PATH, so their schtasks and regedit are found
                // before any others.
                p.EnvironmentVariables["PATH"] = RepositoryPath(Path.Combine("stubs", "schtasks")) + Path.PathSeparator
                    + RepositoryPath(Path.Combine("stubs", "regedit")) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            });
            // A run that ends before writing its log leaves Log empty instead of throwing.
            Log = File.Exists(LogFile) ? File.ReadAllText(LogFile) : string.Empty;
            return exitCode;
        }

        /// <summary>A value of a key of HKEY_LOCAL_MACHINE in this run's registry, null if it is not there.</summary>
        public string RegistryValue(string key, string name)
        {
            // One lower-cased folder per key part, ending in values.xml: SOFTWARE\A becomes
            // Root/registry/LocalMachine/software/a/values.xml. Value names compare
            // case-insensitively.
            string file = Path.Combine(new[] { Root, "registry", "LocalMachine" }.Concat(key.ToLowerInvariant().Split('\\')).Concat(new[] { "values.xml" }).ToArray());
            if (!File.Exists(file))
                return null;
            XElement value = XDocument.Load(file).Root.Elements("value").FirstOrDefault(v => string.Equals((string)v.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
            return value == null ? null : value.Value;
        }

        /// <summary>True if the key of HKEY_LOCAL_MACHINE is in this run's registry.</summary>
        public bool RegistryKeyExists(string key)
        {
            // A key counts as present when its folder exists, even with no values.
            return Directory.Exists(Path.Combine(new[] { Root, "registry", "LocalMachine" }.Concat(key.ToLowerInvariant().Split('\\')).ToArray()));
        }

        private int Execute(string program, string arguments, Action<ProcessStartInfo> setup)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            if (setup != null)
                setup(info);
            using (Process p = Process.Start(info))
            {
                // Both streams are read before WaitForExit; Output holds all of stdout followed by
                // all of stderr, not interleaved.
                Output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException rather than an xunit assertion; either fails the
        /// calling test.
        /// </summary>
        private static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }
    }
}
