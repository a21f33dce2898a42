/*
 * These tests build MSI test data on the fly with msibuild and run LANLENOR on the sample bundle
 * and then on update bundles built beside it. They check the results in the Products and Uninstall
 * registry keys of the run, in the patch states recorded under Products and in the package cache.
 * BuildMsp turns an msibuild database into a patch. WritePatchUnit wraps such a patch in a PATCH
 * setup unit. WriteUpdateProduct and WriteUpdateIni turn a folder of such units into an update
 * bundle of the edition SAMPLE_SUITE. WriteUpdateIni reads the ini of the run's sample bundle
 * copy, so CopySampleBundle must come first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Lanlenor.Tests
{
    /// <summary>The MSI steps of a LANLENOR run: setup packages (AdsWorkerSetupPackage), patches (AdsWorkerPatch), HSP/MSP updates.</summary>
    public class MsiStepTests
    {
        private const string s_Products = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\StandIn\Products\";
        private const string s_Arp = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// The product codes of the sample packages SampleMain, SampleCore and SampleTools, as the
        /// tests look them up under s_Products and s_Arp.
        /// </summary>
        private const string s_Main = "{A88E1487-0831-4D3D-A9BF-81BF64FF33D5}", s_Core = "{4A727C75-51B1-4E84-BE23-C15673D89BF2}", s_Tools = "{1DBBC260-EE4F-4228-A5B2-6A696D045031}";

        #region test data

        private static string NewCode()
        {
            // Braced and upper-case, the form the codes take in registry key names.
            return Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        /// <summary>An .msp: an msibuild database (patch code in the revision number, targets in the template) with the patch storage CLSID.</summary>
        private static void BuildMsp(string path, string patchCode, string target)
        {
            string dir = TestData.NewDir("msp");
            string msi = Path.Combine(dir, "p.msi");
            // In the summary information, the template holds the target product code and the
            // revision number holds the patch code.
            Run("msibuild", "\"" + msi + "\" -s Update Test \"" + target + "\" \"" + patchCode + "\"");
            byte[] b = File.ReadAllBytes(msi);
            // In the compound file header, 0x1E holds the sector shift and 0x30 the first
            // directory sector; the header takes one sector, hence + 1. With 512-byte sectors
            // (shift 9) and directory sector 3, (4 << 9) + 0x50 = 2128, the root entry's CLSID
            // field.
            int root = ((BitConverter.ToInt32(b, 0x30) + 1) << BitConverter.ToUInt16(b, 0x1E)) + 0x50; // root entry of the first directory sector
            new byte[] { 0x86, 0x10, 0x0C, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 }.CopyTo(b, root); // {000C1086-...}: MSI patch
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, b);
        }

        /// <summary>A patch setup unit (spf SetupType PATCH, version.ini PATCH_HOTFIX) with its .msp.</summary>
        private static void WritePatchUnit(string bundle, string unit, string patchCode, string target)
        {
            // The spf marks the unit as SetupType PATCH and names its .msp as the MSI file the
            // engine applies.
            TestData.Write(bundle, unit + "/" + unit + ".spf", "[GENERAL]\nSPFVersion=1.0.0.0\nSPFCode=" + unit + "\nSetupShortName=" + unit
                + "\nSetupType=PATCH\n\n[MSI]\nMSIFile=" + unit + ".msp\n");
            TestData.Write(bundle, unit + "/version.ini", "[Identification]\nRegKey=" + unit + "\nNameDispl=" + unit
                + "\nSetupClass=PATCH_HOTFIX\nRelease=1.0.1.0\nMsiFile=" + unit + ".msp\nSetup64=0\n");
            BuildMsp(Path.Combine(bundle, unit, unit + ".msp"), patchCode, target);
        }

        /// <summary>A product of the edition SAMPLE_SUITE whose one feature holds the units (an update product with a ProductUpdate row); its code.</summary>
        private static string WriteUpdateProduct(string bundle, bool isUpdate, params string[] units)
        {
            string code = NewCode();
            // Name and value pairs in order; the Select below turns each pair i at 2i and 2i + 1
            // into one Property element.
            string[] properties = { "ProductCode", code, "ProductName", "Sample Update", "ProductVersion", "1.0.1.0", "Release", "1.0.1.0",
                "Company", "Sample Company", "DisplayVersion", "V1.0 Upd1", "ProductGroup", "SampleSuite", "TechnVersion", "1.0.1",
                "EditionMain", "SAMPLE_SUITE", "EditionRegKey", @"SOFTWARE\Siemens\Automation\_InstalledSW\SAMPLE_SUITE", "ProductLanguages", "1033" };
            // Each unit gets its own component in the one feature F_Update, with 1-based indexes.
            // The ProductUpdate row names the product code that WriteUpdateIni replaces in the
            // copied ini, so it refers to the sample suite.
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><ProductDs>"
                + string.Concat(Enumerable.Range(0, properties.Length / 2).Select(i => "<Property><Property>" + properties[2 * i] + "</Property><Value>" + properties[2 * i + 1] + "</Value></Property>"))
                + "<Language><LCID>1033</LCID><NameEn>English</NameEn><NameNative>English</NameNative></Language>"
                + "<Feature><Feature>F_Update</Feature><Title>Update</Title><Level>1</Level><Display>1</Display><Version>1</Version><Attributes>0</Attributes></Feature>"
                + string.Concat(units.Select((u, i) => "<SetupUnit><SpfCode>" + u + "</SpfCode><Index>" + (i + 1) + "</Index></SetupUnit>"
                    + "<Component><Component>C_" + u + "</Component><SetupUnit_>" + u + "</SetupUnit_><Version>1</Version><Attributes>0</Attributes></Component>"
                    + "<FeatureComponent><Feature_>F_Update</Feature_><Component_>C_" + u + "</Component_><Attributes>0</Attributes></FeatureComponent>"))
                + (isUpdate ? "<ProductUpdate><ProductUpdateKey>U1</ProductUpdateKey><ProductCode>{7D0851C1-F6EC-4BD8-83E7-77BDCF5218A7}</ProductCode><NewRelease>1.0.1.0</NewRelease></ProductUpdate>" : "")
                + "</ProductDs>";
            TestData.Write(bundle, "Resources/Product_SampleUpdate.xml", xml);
            return code;
        }

        /// <summary>The update bundle's LANLENOR2.ini: the run's sample bundle copy's, titled SampleUpdate, with the update product.</summary>
        private static void WriteUpdateIni(LanlenorRun run, string update, string product)
        {
            // The copy at run.Root/bundle must exist, so CopySampleBundle has to be called first.
            // Swapping the title and the product code makes this ini describe the update product
            // returned by WriteUpdateProduct.
            TestData.Write(update, "Resources/LANLENOR2.ini", File.ReadAllText(Path.Combine(run.Root, "bundle", "Resources", "LANLENOR2.ini"))
                .Replace("BundleTitleShort=SampleSuite", "BundleTitleShort=SampleUpdate").Replace("{7D0851C1-F6EC-4BD8-83E7-77BDCF5218A7}", product));
        }

        private static void Run(string program, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                // stderr is read to its end before WaitForExit, so a child that fills the pipe
                // cannot block both processes.
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, program + " " + arguments + ": " + error);
            }
        }

        private static bool PatchRecorded(LanlenorRun run, string product, string patchCode)
        {
            // A patch counts as applied only when its entry under the product's Patches key has
            // State "1"; a missing key gives false.
            return run.RegistryValue(s_Products + product + @"\Patches\" + patchCode, "State") == "1";
        }

        #endregion

        [Fact]
        public void SetupPackagesAreRepairedAndRemovedOnLaterRuns()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = "/bundlepath=" + run.CopySampleBundle();
            // A plain install leaves SampleTools out, so F_Tools is not selected by default.
            Assert.True(run.Run("/qn", "/nooscheck", bundle) == 0, run.Output + run.Log);
            Assert.Null(run.RegistryValue(s_Arp + s_Tools, "DisplayName"));

            Assert.True(run.Run("/qn", "/nooscheck", bundle, "REINSTALL=ALL") == 0, run.Log);
            // Two repair lines, one each for the two installed packages, both passed REINSTALL=ALL
            // with REINSTALLMODE vemus.
            Assert.Equal(2, run.Log.Split('\n').Count(l => l.Contains("REINSTALL=\"ALL\" REINSTALLMODE=\"vemus\"")));

            Assert.True(run.Run("/qn", "/nooscheck", bundle, "REMOVE=ALL") == 0, run.Log);
            Assert.Contains("END executing step SetupUnit (SampleMain), Complete", run.Log);
            // After REMOVE=ALL no package may keep its product key or its Uninstall entry,
            // including SampleTools, which was never installed.
            Assert.False(new[] { s_Main, s_Core, s_Tools }.Any(c => run.RegistryKeyExists(s_Products + c) || run.RegistryKeyExists(s_Arp + c)));
        }

        [Fact]
        public void ResultFileMessageAndConsistencyCheckFailTheirSteps()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            // SampleMain fails a launch condition; SampleCore succeeds without installing anything (its features are disabled)
            TestData.Write(bundle, "SampleMain/idt/InstallExecuteSequence.idt", TestData.Idt("Action|Condition|Sequence", "s72|S255|I2", "InstallExecuteSequence|Action", "LaunchConditions||100"));
            TestData.Write(bundle, "SampleMain/idt/LaunchCondition.idt", TestData.Idt("Condition|Description", "s255|l255", "LaunchCondition|Condition", "MAIN_ALLOWED|Base needs MAIN_ALLOWED."));
            // Level 0 for both features when the condition 1 is true, so SampleCore installs
            // nothing.
            TestData.Write(bundle, "SampleCore/idt/Condition.idt", TestData.Idt("Feature_|Level|Condition", "s38|i2|S255", "Condition|Feature_|Level", "Core|0|1", "CoreDocs|0|1"));
            // The tables were changed, so the packages are rebuilt from them before the run.
            Run("sh", Path.Combine(bundle, "build-msi.sh") + " " + bundle);

            // 1603 & 0xFF = 67, the part of the exit code the process keeps.
            Assert.Equal(1603 & 0xFF, run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle)); // Linux keeps the low byte of the exit code

            Assert.Contains("Setup package error: Base needs MAIN_ALLOWED.", run.Log);
            Assert.Contains("END executing step SetupUnit (SampleMain), Failed", run.Log);
            // SampleCore returned success but is not found as installed afterwards, so this check
            // fails its step although the package itself did not.
            Assert.Contains("Windows installer cannot find the product although it should be in installed state", run.Log);
            Assert.Contains("END executing step SetupUnit (SampleCore), Failed", run.Log);
        }

        [Fact]
        public void UpdateBundlePatchesInstalledProductsAndCachesTheOthersForTheirInstall()
        {
            // The package cache is a machine-wide folder outside run.Root, so the finally block
            // below has to remove what the test leaves there.
            string cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Siemens", "Automation", "PackageCache", "SAMPLE_SUITE");
            LanlenorRun run = new LanlenorRun();
            string bundle = "/bundlepath=" + run.CopySampleBundle();
            string update = Path.Combine(run.Root, "update"), corePatch = NewCode(), toolsPatch = NewCode();
            WritePatchUnit(update, "CorePatch", corePatch, s_Core);
            WritePatchUnit(update, "ToolsPatch", toolsPatch, s_Tools);
            // true adds the ProductUpdate row, so this bundle is run as an update of the installed
            // suite.
            string product = WriteUpdateProduct(update, true, "CorePatch", "ToolsPatch");
            WriteUpdateIni(run, update, product);
            try
            {
                // The first run installs SampleMain and SampleCore but not SampleTools; only
                // CorePatch then has an installed target.
                Assert.True(run.Run("/qn", "/nooscheck", bundle) == 0, run.Log);

                Assert.True(run.Run("/qn", "/nooscheck", "/bundlepath=" + update) == 0, run.Output + run.Log);
                Assert.Contains("END executing step SetupUnit (CorePatch), Complete", run.Log); // AdsWorkerPatch
                Assert.True(PatchRecorded(run, s_Core, corePatch));
                Assert.True(File.Exists(Path.Combine(cache, "ToolsPatch.msp"))); // MspInstall: its target is not installed

                // Installing F_Tools later picks up the cached ToolsPatch.msp for its now
                // installed target.
                Assert.True(run.Run("/qn", "/nooscheck", bundle, "ADDLOCAL=F_Tools") == 0, run.Log);
                Assert.True(PatchRecorded(run, s_Tools, toolsPatch)); // HspInstall from the package cache
                // The cached patch is removed once it has been applied.
                Assert.False(File.Exists(Path.Combine(cache, "ToolsPatch.msp")));
            }
            finally
            {
                if (File.Exists(Path.Combine(cache, "ToolsPatch.msp")))
                    File.Delete(Path.Combine(cache, "ToolsPatch.msp"));
            }
        }

        [Fact]
        public void PatchIsNotAppliedWhileAProcessThatBlocksItsTargetRuns()
        {
            LanlenorRun run = new LanlenorRun();
            string blocker = Path.Combine(run.Root, "blockpatch"), update = Path.Combine(run.Root, "update"), corePatch = NewCode();
            // A copy of sleep named blockpatch, so its process name matches the Name in the
            // FileProcessInUse row.
            File.Copy("/bin/sleep", blocker);
            // Row 1 with Type 1 lists blockpatch as a process that blocks SampleCore.
            string bundle = run.CopySampleBundle(dir => TestData.Write(dir, "SampleCore/idt/ADS_LANLENOR_FileProcessInUse.idt",
                TestData.Idt("Index|Name|Type|Path|AppName", "i2|s255|i2|S255|S255", "ADS_LANLENOR_FileProcessInUse|Index", "1|blockpatch|1||Blocker")));
            // the update's foreign unit Starter starts the blocker after the run's first check of running processes
            TestData.Write(update, "Starter/Starter.spf", "[GENERAL]\nSPFVersion=1.0.0.0\nSPFCode=Starter\nSetupShortName=Starter\nSetupType=PRODUCTFOREIGN\n\n[1033]\nSetupFile=starter.sh\nReturnOk=0\n");
            // starter.sh starts blockpatch for 60 s in the background and returns at once, so
            // Starter succeeds and CorePatch, the next unit, finds the process running.
            Run("chmod", "+x " + blocker + " " + TestData.Write(update, "Starter/starter.sh", "#!/bin/sh\n" + blocker + " 60 >/dev/null 2>&1 &\n"));
            WritePatchUnit(update, "CorePatch", corePatch, s_Core);
            string product = WriteUpdateProduct(update, true, "Starter", "CorePatch");
            WriteUpdateIni(run, update, product);
            try
            {
                Assert.True(run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle) == 0, run.Log);

                // The blocked patch fails the update run with 1603, of which only the low byte is
                // seen.
                Assert.Equal(1603 & 0xFF, run.Run("/qn", "/nooscheck", "/bundlepath=" + update));
                Assert.Contains("CorePatch is blocked by: 1: Type: Process; Name: blockpatch", run.Log);
                Assert.False(PatchRecorded(run, s_Core, corePatch));
            }
            finally
            {
                // The blocker may still be running for up to 60 s, so it is killed even when an
                // assert failed.
                foreach (Process p in Process.GetProcessesByName("blockpatch"))
                    p.Kill();
            }
        }

        [Fact]
        public void PatchesInTheBundleGoWithTheFirstInstallOfTheirTarget()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle(), unitPatch = NewCode(), updatesPatch = NewCode();
            WritePatchUnit(bundle, "CorePatch", unitPatch, s_Core);
            // false leaves out the ProductUpdate row: the patch unit goes into the sample bundle
            // itself, not into a separate update.
            WriteUpdateProduct(bundle, false, "CorePatch");
            // A second patch for SampleCore in the bundle's Updates folder, which is applied
            // through a different path from the unit's patch.
            BuildMsp(Path.Combine(bundle, "Updates", "CoreUpd.msp"), updatesPatch, s_Core);

            Assert.True(run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle) == 0, run.Output + run.Log);

            // The unit's patch is passed as PATCH on SampleCore's install command line, since
            // SampleCore is not installed before this run.
            Assert.Contains("PATCH=\"" + Path.Combine(bundle, "CorePatch") + "\\CorePatch.msp\"", run.Log); // with SampleCore's install
            Assert.True(PatchRecorded(run, s_Core, unitPatch));
            Assert.True(PatchRecorded(run, s_Core, updatesPatch)); // HspInstall: <bundle>\Updates
        }
    }
}
