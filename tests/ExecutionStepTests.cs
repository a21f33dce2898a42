/*
 * Each test sets up a LanlenorRun, runs LANLENOR on a copy of the sample bundle with /qn and
 * /nooscheck, and then checks the exit code, the log, the registry values and the files the run
 * leaves behind. Some tests instead drive a single worker through RunWorker, or call a static
 * helper of the engine directly. Scope changes PATH, the current folder and optionally %windir%
 * for a block of code and restores them on Dispose. The add-on tests put the signed probe assembly
 * into the bundle's Resources. Only TrustTheAddOnRoot makes its signature chain build, by copying
 * the root into the run's certificate store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Xunit;

namespace Lanlenor.Tests
{
    /// <summary>
    /// The engine's own execution steps (product registration, checkpoint, immediate reboot, setup complete, inventory,
    /// setup report, progress) and add-on notifications, in LANLENOR runs with the stand-ins of stubs/schtasks and stubs/regedit on PATH.
    /// </summary>
    public class ExecutionStepTests
    {
        /// <summary>
        /// The Uninstall key that product registration writes for the edition SAMPLE_SUITE; the
        /// tests look it up to find the entry and to check that it is gone again.
        /// </summary>
        private const string s_ArpKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Siemens Installer Assistant - SAMPLE_SUITE";

        #region product registration, inventory

        [Fact]
        public void ProductRegistrationWritesTheArpEntryWhoseUninstallStringRemovesIt()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            // The edition's main package registers the edition's folder (here one with 12 KiB of files) and its release.
            string suite = Directory.CreateDirectory(Path.Combine(run.Root, "suite", "bin")).Parent.FullName;
            // 10240 + 2048 bytes = 12288 bytes, which is 12 KiB, the EstimatedSize asserted below;
            // one of the files sits in a subfolder, so the size has to cover nested files.
            File.WriteAllBytes(Path.Combine(suite, "bin", "a.dll"), new byte[10240]);
            File.WriteAllBytes(Path.Combine(suite, "b.txt"), new byte[2048]);
            string registry = Path.Combine(bundle, "SampleMain", "idt", "Registry.idt");
            // Points the Registry table's [INSTALLDIR] at the folder just built, then rebuilds the
            // package from that table so the edition's folder is this one.
            File.WriteAllText(registry, File.ReadAllText(registry).Replace("[INSTALLDIR]", suite));
            MsiBuild(Path.Combine(bundle, "SampleMain", "SampleMain.msi"), "-i \"" + registry + "\"");

            string[] uninstall;
            {
                Assert.True(run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle) == 0, run.Output + run.Log);
                Assert.Equal("Sample Automation Suite V1.0", run.RegistryValue(s_ArpKey, "DisplayName"));
                Assert.Equal("12", run.RegistryValue(s_ArpKey, "EstimatedSize")); // KiB of the edition's folder
                // the UninstallString starts LANLENOR in ARP mode for the edition
                string uninstallString = run.RegistryValue(s_ArpKey, "UninstallString");
                // The uninstall string has to end in these switches, with EditionKey quoted; the
                // groups are reused as the command line of the removal run below.
                Match m = Regex.Match(uninstallString, @" (/arpmode) (/afterreboot) (EditionKey)=""([^""]+)""$");
                Assert.True(m.Success, uninstallString);
                // Recreates what Add/Remove Programs would start, plus REMOVE=ALL, so the second
                // run removes the edition it registered.
                uninstall = new[] { "/qn", "/nooscheck", m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value + "=" + m.Groups[4].Value, "REMOVE=ALL" };
                Assert.Equal(@"HKEY_LOCAL_MACHINE\SOFTWARE\SIEMENS\AUTOMATION\_INSTALLEDSW\SAMPLE_SUITE", m.Groups[4].Value);

                Assert.True(run.Run(uninstall) == 0, run.Output + run.Log);
            }
            Assert.False(run.RegistryKeyExists(s_ArpKey), run.Log);
        }

        [Fact]
        public void InventoryBeforeAndAfterListTheProductsInstalledThen()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            // SampleCore's package is a 64-bit one (platform x64 in its summary information)
            MsiBuild(Path.Combine(bundle, "SampleCore", "SampleCore.msi"), "-s SampleCore \"Sample Company\" \"x64;1033\" {4F1E0C2A-6B7D-4E55-9C1B-2D3A4B5C6D7E}");

            // A single install run writes both inventories, A before execution and Z after it,
            // into the log folder.
            Assert.True(run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle) == 0, run.Output + run.Log);

            string logDir = Path.GetDirectoryName(run.LogFile);
            // Single() fails if a context has no inventory file or more than one.
            Func<string, XElement> inventory = context => XDocument.Load(Directory.GetFiles(logDir, "Inventory_*_" + context + ".xml").Single()).Root;
            Assert.Empty(inventory("A").Elements("Product"));
            Assert.Equal(new[] { "Sample Automation Suite" }, inventory("Z").Elements("Product").Select(p => (string)p.Element("DisplayName")));
            // Sorted, because the order of setup units in the inventory is not asserted; True for
            // SampleCore comes from the x64 platform set above.
            Assert.Equal(new[] { "SampleCore True", "SampleMain False" }, inventory("Z").Elements("SetupUnit").Select(u => u.Element("Name").Value + " " + u.Element("Is64Bit").Value).OrderBy(u => u));
        }

        #endregion

        #region checkpoint, immediate reboot, setup complete

        [Fact]
        public void CheckpointLooksForRebootsAndErrorsAsItsModeSays()
        {
            // One step that succeeded but asks for a reboot and one that failed, so each
            // checkpoint mode can be told apart by which of the two it reports.
            ExecutionStep reboot = new ExecutionStep(StepArt.SetupUnit, "A") { Result = new InstallResultClass("A", ResultCodeType.Success) { RebootRequest = RebootFlag.RebootRequired } };
            ExecutionStep failed = new ExecutionStep(StepArt.SetupUnit, "B") { Result = new InstallResultClass("B", ResultCodeType.Error) };
            List<ExecutionStep> steps = new List<ExecutionStep> { reboot, failed };

            // Mode "e" reports only errors and "R" only reboots, so the letter's case does not
            // choose the mode.
            CheckpointWorker onlyErrors = new CheckpointWorker(steps, "e");
            CheckpointWorker onlyReboots = new CheckpointWorker(steps, "R");
            CheckpointWorker unknownMode = new CheckpointWorker(steps, "X"); // falls back to both
            foreach (CheckpointWorker worker in new[] { onlyErrors, onlyReboots, unknownMode })
                RunWorker(worker);

            Assert.True(onlyErrors.ErrorsFound && !onlyErrors.RebootNecessary);
            Assert.True(!onlyReboots.ErrorsFound && onlyReboots.RebootNecessary);
            Assert.True(unknownMode.ErrorsFound && unknownMode.RebootNecessary);
        }

        [Fact]
        public void ExitCodeIsTheFailureBelowARebootResult()
        {
            InstallerResult execution = new InstallerResult(InstallerAction.Execution, InstallerError.SuccessRebootRequired);
            execution.ChildResults.Add(new InstallerResult(InstallerAction.Execution, InstallerError.InstallFailure));

            // The child's InstallFailure wins over the parent's SuccessRebootRequired, so a
            // failure below a reboot result is not hidden by it.
            Assert.Equal((int)InstallerError.InstallFailure, InstallerResult.GetExitCode(execution));
        }

        [Fact]
        public void ImmediateRebootWithRebootReallySuppressedRegistersNoRestartTask()
        {
            LanlenorRun run = new LanlenorRun();
            // Passing "windir" as the name makes %windir% point to run.Root/windows, where a
            // registered restart task would leave a Tasks folder.
            using (new Scope(run, "windir"))
            {
                // InitInstaller reads the command line into the static Installer state that the
                // worker and Installer.Result use; REBOOT=ReallySuppress is the case under test.
                Installer.InitInstaller(new[] { "/qn", "/bundlepath=" + LanlenorRun.RepositoryPath(Path.Combine("stubs", "SampleBundle")),
                    "/logfile=" + Path.Combine(run.Root, "LANLENOR.log"), "REBOOT=ReallySuppress" });
                RunWorker(new ImmediateRebootWorker(new List<ExecutionStep>()));
            }
            // No Tasks folder means the schtasks on PATH registered no restart task.
            Assert.False(Directory.Exists(Path.Combine(run.Root, "windows", "System32", "Tasks")));
            // The reboot is still recorded as pending, as NotCompleteRebootRequired, rather than
            // dropped.
            Assert.Contains(Installer.Result.ChildResults, r => r.Action == InstallerAction.ImmediateReboot && r.Result == InstallerError.NotCompleteRebootRequired);
        }

        #endregion

        #region setup report, progress and add-ons

        [Fact]
        public void SetupReportPacksTheLogsBundleFilesAndRegistryExportIntoTheCab()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            Assert.True(run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle) == 0, run.Output + run.Log);

            Assert.Contains("END executing step SetupReport (), Complete", run.Log);
            string logDir = Path.GetDirectoryName(run.LogFile);
            string export = Directory.GetFiles(logDir, "HKLM_Siemens32@*.txt").Single();
            // gcab -l lists the cabinet one file a line; the first space-separated word of each
            // line is taken as the file name.
            ProcessStartInfo list = new ProcessStartInfo("gcab", "-l \"" + Path.Combine(logDir, "Reports", "Setup_report.cab") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            string[] files;
            using (Process gcab = Process.Start(list))
                files = gcab.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Split(' ')[0]).ToArray();
            // Subset checks that every named file is in the listing; the cabinet may hold more
            // files, such as the registry export whose name is only known from the log folder.
            Assert.Subset(new HashSet<string>(files), new HashSet<string> { "LANLENOR.log", "Summary.log", "SampleMain.log", "LANLENOR2.ini", "SampleCore.spf", Path.GetFileName(export) });
        }

        [Fact]
        public void AddOnInTheResourcesIsNotifiedOfEachStepAndTheProgress()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = CopySampleBundleWithAddOn(run);
            TrustTheAddOnRoot(run);

            Assert.True(run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle) == 0, run.Output + run.Log);

            Assert.Contains("AddOn has a valid signature", run.Log);
            Assert.Contains("ProbeAddOn notified: ExecutionStep Start SetupUnit (SampleMain)", run.Log);
            Assert.Contains("ProbeAddOn notified: ExecutionStep Finish SetupUnit (SampleMain), Complete", run.Log);
            Assert.Contains("ProbeAddOn notified: Execution Finish", run.Log);
            // ExecutionTime: one progress event a step, rising to 100 %, with the remaining minutes
            int[] progress = Regex.Matches(run.Log, @"ExecutionStep Progress progress=(\d+) minutes=\d").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            // Exactly one progress event for each finished step, counted by the END lines.
            Assert.Equal(Regex.Matches(run.Log, "END executing step ").Count, progress.Length);
            // Sorting leaves the sequence unchanged only if the progress never goes down.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void AddOnWithoutAValidSignatureIsNotLoaded()
        {
            LanlenorRun run = new LanlenorRun();
            // Without TrustTheAddOnRoot the certificate chain cannot be built, so IsTrusted is
            // false although the file is signed.
            string bundle = CopySampleBundleWithAddOn(run); // signed, but this run does not trust the root

            Assert.True(run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle) == 0, run.Output + run.Log);

            Assert.Contains("AddOn won't be loaded due invalid files's signature", run.Log);
            Assert.DoesNotContain("ProbeAddOn", run.Log);

            // a trusted signature of the add-on, but one of its strings is changed after signing
            TrustTheAddOnRoot(run);
            string addOn = Path.Combine(bundle, "Resources", "Lanlenor.AddOn.Probe.dll");
            // ISO-8859-1 maps each byte to one char and back, so the string Replace below edits
            // raw bytes; Encoding.Unicode gives the UTF-16 form in which the assembly holds its
            // strings.
            Encoding bytes = Encoding.GetEncoding("ISO-8859-1");
            // Both names are 14 chars long, so the file keeps its size and layout and only its
            // content hash changes; the signature no longer matches what is now in the file.
            File.WriteAllText(addOn, bytes.GetString(File.ReadAllBytes(addOn)).Replace(bytes.GetString(Encoding.Unicode.GetBytes("Lanlenor.Tests")),
                bytes.GetString(Encoding.Unicode.GetBytes("Lanlenor.Other"))), bytes);
            Assert.True(run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle) == 0, run.Output + run.Log);
            Assert.Contains("AddOn won't be loaded due invalid files's signature", run.Log);
            Assert.DoesNotContain("ProbeAddOn", run.Log);
        }

        [Fact]
        public void ResumedProgressStartsAtTheStoredPercentage()
        {
            // the weight added to the total weight T so that a resumed run starts at p % is p * T / (100 - p) (plus 1)
            Assert.Equal(101f, ExecutionTime.CalculateProgressPercentage(300, 25));
            // With a total weight T = 300 and a stored 25 %, 25 * 300 / 75 = 100 and 100 + 1 =
            // 101; at 0 % only the 1 remains.
            Assert.Equal(1f, ExecutionTime.CalculateProgressPercentage(300, 0));
            // At 100 % the test expects 0 instead of dividing by 100 - 100.
            Assert.Equal(0f, ExecutionTime.CalculateProgressPercentage(300, 100));
        }

        #endregion

        #region helpers

        /// <summary>
        /// Runs a worker to completion on its own thread and returns its completion arguments,
        /// failing the test if it takes more than 60 s or reports an error.
        /// </summary>
        private static OperationCompletedEventArgs<int> RunWorker(InstallWorkerTemplate worker)
        {
            OperationCompletedEventArgs<int> completed = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // The handler is added before StartAsync, so a worker that completes at once still
                // sets the event.
                worker.Completed += (s, e) => { completed = e; done.Set(); };
                worker.StartAsync();
                Assert.True(done.WaitOne(60000));
            }
            // The wait above must finish first, because completed is only set when the Completed
            // event fires.
            Assert.Null(completed.Error);
            return completed;
        }

        // the run trusts the root of the add-on's signature (and its revocation list) in the Mono certificate store of its HOME
        private static void TrustTheAddOnRoot(LanlenorRun run)
        {
            string trust = Directory.CreateDirectory(Path.Combine(run.Root, "home", ".config", ".mono", "certs", "Trust")).FullName;
            // IsTrusted checks revocation online for the entire chain, so the root's revocation
            // list is copied as well as the root.
            foreach (string file in new[] { "root.cer", "root.crl" })
                File.Copy(LanlenorRun.RepositoryPath(Path.Combine("tests", "AddOn", "bin", "Debug", "net48", file)), Path.Combine(trust, file));
        }

        private static string CopySampleBundleWithAddOn(LanlenorRun run)
        {
            string bundle = run.CopySampleBundle();
            // The probe assembly is taken from the test add-on's build output, so that project has
            // to be built first.
            File.Copy(LanlenorRun.RepositoryPath(Path.Combine("tests", "AddOn", "bin", "Debug", "net48", "Lanlenor.AddOn.Probe.dll")), Path.Combine(bundle, "Resources", "Lanlenor.AddOn.Probe.dll"));
            return bundle;
        }

        private static void MsiBuild(string msi, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo("msibuild", "\"" + msi + "\" " + arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                // A failed msibuild stops the test here rather than in a later LANLENOR run.
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// For the scope: the stand-ins of stubs/schtasks and stubs/regedit first on PATH, the run's folder as the current
        /// folder (the ARP folder is relative where Mono has no common program files folder) and, if asked, its Windows folder as %windir%.
        /// </summary>
        private sealed class Scope : IDisposable
        {
            /// <summary>
            /// Field initializers run before the constructor body changes anything, so these hold
            /// the values Dispose restores.
            /// </summary>
            private readonly string m_Path = Environment.GetEnvironmentVariable("PATH");
            private readonly string m_Windir = Environment.GetEnvironmentVariable("windir");
            private readonly string m_CurrentDirectory = Environment.CurrentDirectory;

            public Scope(LanlenorRun run, string windir)
            {
                // The scripts in stubs/schtasks and stubs/regedit come before the rest of PATH, so
                // they are found ahead of any other program with the same name.
                Environment.SetEnvironmentVariable("PATH", LanlenorRun.RepositoryPath(Path.Combine("stubs", "schtasks")) + Path.PathSeparator
                    + LanlenorRun.RepositoryPath(Path.Combine("stubs", "regedit")) + Path.PathSeparator + m_Path);
                // The parameter is the name of the variable to set, and null skips it.
                if (windir != null)
                    Environment.SetEnvironmentVariable(windir, Path.Combine(run.Root, "windows"));
                Environment.CurrentDirectory = run.Root;
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("PATH", m_Path);
                // windir is restored even when the constructor did not set it; a null value
                // captured at the start removes the variable again.
                Environment.SetEnvironmentVariable("windir", m_Windir);
                Environment.CurrentDirectory = m_CurrentDirectory;
            }
        }

        #endregion
    }
}
