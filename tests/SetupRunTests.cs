using System.IO;
using System.Threading;
using Xunit;

namespace Lanlenor.Tests
{
    public class SetupRunTests
    {
        private const string s_ArpKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string s_MainProductCode = "{A88E1487-0831-4D3D-A9BF-81BF64FF33D5}";
        private const string s_ToolsProductCode = "{1DBBC260-EE4F-4228-A5B2-6A696D045031}";
        private const string s_EditionKey = @"EditionKey=HKEY_LOCAL_MACHINE\SOFTWARE\Siemens\Automation\_InstalledSW\SAMPLE_SUITE";

        [Fact]
        public void FirstInstallInstallsTheSelectedSetupUnits()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();

            int exitCode = run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle);

            Assert.True(exitCode == 0, run.Output + run.Log);
            Assert.NotNull(run.RegistryValue(s_ArpKey + s_MainProductCode, "DisplayName"));
            Assert.Contains("END executing step SetupUnit (SampleCore), Complete", run.Log);
        }
    
        [Fact]
        public void SecondRunModifiesAndArpModeUninstalls()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle));
            Assert.Null(run.RegistryValue(s_ArpKey + s_ToolsProductCode, "DisplayName"));

            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle, "ADDLOCAL=F_Tools"));
            Assert.Contains("INSTALLMODE = Modify", run.Log);
            Assert.DoesNotContain("START executing step SetupUnit (SampleMain)", run.Log);
            Assert.NotNull(run.RegistryValue(s_ArpKey + s_ToolsProductCode, "DisplayName"));

            Assert.Equal(0, run.Run("/qn", "/arpmode", s_EditionKey, "REMOVE=ALL"));
            Assert.Null(run.RegistryValue(s_ArpKey + s_MainProductCode, "DisplayName"));
            Assert.Null(run.RegistryValue(s_ArpKey + s_ToolsProductCode, "DisplayName"));
        }
    
        [Fact]
        public void RecordedSelectionIsPlayedBack()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            Assert.Equal(0, run.Run("/record", "/bundlepath=" + bundle, "ADDLOCAL=F_Main,F_Core,F_Tools"));
            string record = Path.Combine(Path.GetDirectoryName(run.LogFile), "LANLENOR.rec");
            Assert.True(File.Exists(record));
            Assert.Null(run.RegistryValue(s_ArpKey + s_MainProductCode, "DisplayName"));

            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/play=" + record, "/bundlepath=" + bundle));
            Assert.NotNull(run.RegistryValue(s_ArpKey + s_ToolsProductCode, "DisplayName"));
        }

        [Fact]
        public void DeleteOnFinishListIsHandedToGalneVik()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            string folder = Directory.CreateDirectory(Path.Combine(run.Root, "siwa")).FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "x");
            string list = Path.Combine(run.Root, "siwa.lst");
            File.WriteAllText(list, "f=" + Path.Combine(folder, "a.txt") + "\nd=" + folder + "\n");

            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle, "/deleteonfinish=" + list));

            for (int i = 0; i < 50 && Directory.Exists(folder); i++)
                Thread.Sleep(100); // GalneVik waits for LANLENOR's end
            Assert.False(Directory.Exists(folder));
            Assert.Contains("Directory deleted: " + folder, File.ReadAllText(Path.Combine(Path.GetDirectoryName(run.LogFile), "GalneVik.log")));
        }
    }
}
