using System.IO;
using System.Threading;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Xunit;

namespace Lanlenor.Tests
{
    /// <summary>
    /// The steps that run programs: foreign executables and StartAppl entries, classic products and global
    /// components, SeCon, the compatibility check and the licence transfer, on the sample bundle's product
    /// "Sample Extras" (stubs/SampleBundle/Resources/Product_SampleExtras.xml).
    /// </summary>
    public class ExeStepTests
    {
        /// <summary>
        /// Code of Sample Extras; the global component records it as a client (see the Clients
        /// check).
        /// </summary>
        private const string s_ExtrasProductCode = "{5649CC98-80D4-48D1-9723-42609B7BAD5C}";

        // Installs the given features of Sample Extras; COMMONDIR (where the sample programs write) is the run's own.
        private static int Install(LanlenorRun run, string features)
        {
            return Change(run, "ADDLOCAL=" + features);
        }

        // Runs with the property (ADDLOCAL=..., REMOVE=...) on the run's copy of the sample bundle, made by its first run.
        private static int Change(LanlenorRun run, string property)
        {
            // A later call reuses the bundle copied by the first one, so the second run sees the
            // installed state of the same bundle.
            string bundle = Path.Combine(run.Root, "bundle");
            // COMMONDIR is the run's own, so what the sample programs write is never shared
            // between tests.
            return run.Run("/qn", "/nooscheck", "/bundlepath=" + (Directory.Exists(bundle) ? bundle : run.CopySampleBundle()), property,
                "COMMONDIR=" + Path.Combine(run.Root, "common"));
        }

        [Fact]
        public void ForeignUnitAndStartApplEntriesRunTheirProgramsAroundThePackage()
        {
            LanlenorRun run = new LanlenorRun();

            int exitCode = Install(run, "F_Foreign,F_ExtrasMain");

            // The message makes a failure print the run's output and log.
            Assert.True(exitCode == 0, run.Output + run.Log);
            Assert.True(File.Exists(Path.Combine(run.Root, "common", "SampleForeignTool", "ForeignTool.txt")), run.Log);
            Assert.Contains("0: ExitCode is in the list of known OK-values", run.Log);
            // the entry before the package ran first, the one after it second
            Assert.Equal(new[] { "before 0", "after 1" }, File.ReadAllLines(Path.Combine(run.Root, "common", "SampleExtras", "StartAppl.log")));
            Assert.Contains("END executing step SetupUnit (ExtrasForeign), Complete", run.Log);
            // the installed units are recognised: the same selection again runs no setup unit
            Assert.True(Install(run, "F_Foreign,F_ExtrasMain") == 0, run.Output + run.Log);
            // This holds only if run.Log is the log of the latest run, since the first run did
            // execute SetupUnit steps.
            Assert.DoesNotContain("START executing step SetupUnit", run.Log);
            // the removal reaches the foreign unit's worker, which leaves the product installed
            Assert.True(Change(run, "REMOVE=F_Foreign") == 0, run.Output + run.Log);
            Assert.Contains("Uninstall of the foreign product won't be executed", run.Log);
        }

        [Fact]
        public void ClassicProductInstallsItsGlobalComponentForTheProduct()
        {
            LanlenorRun run = new LanlenorRun();

            int exitCode = Install(run, "F_Classic");

            Assert.True(exitCode == 0, run.Output + run.Log);
            // The global component keeps one value per client product under Clients, named by the
            // product code.
            Assert.NotNull(run.RegistryValue(@"SOFTWARE\Siemens\AUTSW\ExtrasGlobal\Clients", s_ExtrasProductCode));
            Assert.Contains("END executing step SetupUnit (ExtrasGlobal), Complete", run.Log);
            Assert.Contains("END executing step SetupUnit (ExtrasClassic), Complete", run.Log);
            // the removal leaves the classic product; the global component, used by no client now, goes through its uninstall string
            Assert.True(Change(run, "REMOVE=F_Classic") == 0, run.Output + run.Log);
            Assert.Contains("Prepared worker for ExtrasClassic (Remove): Skip", run.Log);
            Assert.Contains("END executing step SetupUnit (ExtrasGlobal), Complete", run.Log);
            // With its last client gone, the global component's whole key is removed.
            Assert.False(run.RegistryKeyExists(@"SOFTWARE\Siemens\AUTSW\ExtrasGlobal"), run.Log);
        }

        [Fact]
        public void SeconIsCalledBeforeAndAfterTheInstall()
        {
            LanlenorRun run = new LanlenorRun();

            int exitCode = Install(run, "F_ExtrasMain");

            Assert.True(exitCode == 0, run.Output + run.Log);
            Assert.Contains("END executing step SecurityControlFeature (ReturnFeatures), Complete", run.Log);
            Assert.Contains("Call Secon in mode: Before Install", run.Log);
            Assert.Contains("Call Secon in mode: After Install", run.Log);
        }

        [Fact]
        public void IncompatibleSelectionStopsTheSetupBeforeAnyStep()
        {
            LanlenorRun run = new LanlenorRun();

            int exitCode = Install(run, "F_Foreign,F_Classic");

            // Process exit codes are 0..255, so the expected code is the error value modulo 256.
            Assert.True(exitCode == (int)InstallerError.ProductIncompatibility % 256, run.Output + run.Log);
            Assert.Contains("INCOMPATIBLE product selection", run.Log);
            Assert.DoesNotContain("START executing step", run.Log);
            // Nothing was installed, so the global component has no Release value.
            Assert.Null(run.RegistryValue(@"SOFTWARE\Siemens\AUTSW\ExtrasGlobal", "Release"));
        }

        [Fact]
        public void LicenceTransferIsRefusedAndReportedWithoutFailingTheSetup()
        {
            LanlenorRun run = new LanlenorRun();
            Directory.CreateDirectory(Path.Combine(run.Root, "common", "sws"));
            // Only the file's presence is needed; its content stays empty.
            File.WriteAllText(Path.Combine(run.Root, "common", "sws", "almesxapix.dll"), string.Empty); // ALM is installed

            int exitCode = Install(run, "F_ExtrasMain");

            Assert.True(exitCode == 0, run.Output + run.Log);
            Assert.Contains("License transfer function returned: NoLicensesTransferred", run.Log);
            Assert.Contains("Licence stand-in: licence transfer refused", run.Log);
            // The step is Failed, yet the exit code checked above is 0: a refused licence transfer
            // does not fail the setup.
            Assert.Contains("END executing step LicenseTransfer (True), Failed", run.Log);
        }

        /// <summary>A foreign program whose exit code is judged by the given lists.</summary>
        private sealed class ListedProgram : AdsWorkerForeignExe
        {
            private readonly string m_Ok, m_Error, m_Reboot;
            private readonly bool m_Critical;

            public ListedProgram(string ok, string error, string reboot, bool critical)
            {
                m_Ok = ok; m_Error = error; m_Reboot = reboot; m_Critical = critical;
            }

            protected override OperationResult<WorkerPrepareResult> OnWorkerPrepare(IInstallWorker baseWorker, AdsWorkerArguments args)
            {
                OperationResult<WorkerPrepareResult> result = base.OnWorkerPrepare(baseWorker, args);
                // These are set after the base call, so they decide the judgement whatever the
                // base prepare assigns.
                ReturnOk = m_Ok; ReturnError = m_Error; ReturnReboot = m_Reboot; Critical = m_Critical;
                return result;
            }
        }

        /// <summary>
        /// As the rows show, a plain reboot entry gives RebootAfterAll, "42*" gives
        /// CallNextAfterReboot and "*42" gives CallCurrentAfterReboot. An error from a non-critical
        /// program counts as Success.
        /// </summary>
        [Theory]
        // (exit codes of programs on Linux are 0..255: 42 plays 3010, 43 plays 1603)
        [InlineData("exit 42", "0;42", "43", "42;41", true, ResultCodeType.Success, RebootFlag.RebootAfterAll)]
        [InlineData("exit 42", "0", "", "42*", true, ResultCodeType.Error, RebootFlag.CallNextAfterReboot)] // only OK values listed
        [InlineData("exit 42", "", "", "*42", false, ResultCodeType.Success, RebootFlag.CallCurrentAfterReboot)]
        [InlineData("exit 5", "", "43", "", true, ResultCodeType.Success, RebootFlag.None)]                  // only ERROR values listed
        [InlineData("exit 43", "0", "43", "", true, ResultCodeType.Error, RebootFlag.None)]
        [InlineData("exit 7", "", "", "", true, ResultCodeType.Error, RebootFlag.None)]                        // no lists: only 0 is OK
        [InlineData("exit 7", "", "", "", false, ResultCodeType.Success, RebootFlag.None)]                     // not critical
        [InlineData(null, "0", "", "", true, ResultCodeType.Error, RebootFlag.None)]                           // program not found
        public void ExitCodeIsJudgedByTheOkErrorAndRebootLists(string script, string ok, string error, string reboot, bool critical,
            ResultCodeType expected, RebootFlag expectedReboot)
        {
            ListedProgram worker = new ListedProgram(ok, error, reboot, critical);
            AdsWorkerArgumentsExe args = new AdsWorkerArgumentsExe("Tool", SelectionAction.AddLocal);
            // A path that does not exist must still pass PrepareWorker (asserted below) and end as
            // Error.
            args.ExePath = script == null ? "/nonexistent/Tool.exe" : "sh";
            // The script is quoted as one argument for sh -c.
            args.Arguments = "-c \"" + script + "\"";
            Assert.Equal(WorkerPrepareResult.Success, worker.PrepareWorker(args).Result);
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler is attached before StartAsync, so the completion cannot be missed.
            worker.Completed += (s, e) => done.Set();

            worker.StartAsync();

            // The wait is bounded, so a hung program fails the test instead of blocking it.
            Assert.True(done.WaitOne(30000));
            Assert.Equal(expected, worker.InstallResult.ResultCode);
            Assert.Equal(expectedReboot, worker.InstallResult.RebootRequest);
        }
    }
}
