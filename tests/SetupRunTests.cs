using Xunit;

namespace Lanlenor.Tests
{
    public class SetupRunTests
    {
        private const string s_ArpKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string s_MainProductCode = "{A88E1487-0831-4D3D-A9BF-81BF64FF33D5}";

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
    }
}
