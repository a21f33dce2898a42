using System.IO;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Param.Translation;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Xunit;

namespace Lanlenor.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// This section alone lacks the required sections, so a file with only it does not load.
        /// </summary>
        private const string General = "[GENERAL]\nIniVersion=1.0.0.0\nBundleTitle=Sample Suite\nBundleTitleShort=T1Suite\nBundleRelease=2.1.0.3\n";
        private const string Rest = "[DIALOGSETUPLANGUAGE]\nOrderSetupLanguage=1033\n[OS]\nOSAllowed=Windows61+\n"
            + "[TERMS]\nTermsA\nTermsB\n[1033]\nTitle=Suite\nHelp=Help\n[1031]\nTitle=Paket\n";

        private static RuntimeConfig LoadBundle(string ini, out bool loaded)
        {
            // Every call uses a new folder, so a load never reads a file written for another test.
            string bundle = TestData.NewDir("cfg");
            TestData.Write(bundle, "Resources/LANLENOR2.ini", ini);
            LanlenorEnvironment env = new LanlenorEnvironment(new Commandline(new[] { "/bundlepath=" + bundle }));
            RuntimeConfig config = new RuntimeConfig();
            loaded = config.Initialize(env);
            return config;
        }

        [Fact]
        public void RuntimeConfigReadsTheBundlesLanlenorIni()
        {
            bool loaded;
            RuntimeConfig config = LoadBundle(General + Rest, out loaded);

            Assert.True(loaded);
            Assert.Equal("T1Suite_2.1.0", config.BundleKey);
            LanlenorIni ini = config.LanlenorIniInstance;
            Assert.Equal("Help", ini.ReadLanguageDependentValue(1031, "Help", ""));   // falls back to [1033]
            // 3082 has no section at all, so the value also comes from [1033].
            Assert.Equal("Suite", ini.ReadLanguageDependentValue(3082, "Title", ""));
        }

        [Fact]
        public void LoadFailsWithoutRequiredSectionOrWithTooLowIniVersion()
        {
            bool loaded;
            LoadBundle(General, out loaded);
            Assert.False(loaded);
            // Rest is appended here so that the version is the only reason the load fails.
            LoadBundle(General.Replace("IniVersion=1.0.0.0", "IniVersion=0.9") + Rest, out loaded);
            Assert.False(loaded);
        }

        [Fact]
        public void SetupUnitReadsItsSpfFile()
        {
            // The engine state is static; /lcid=1031 makes [1031] the first section SetupUnitInfo
            // reads below.
            Installer.InitInstaller(new[] { "/lcid=1031", "/bundlepath=" + Path.GetTempPath() });
            string dir = TestData.NewDir("spf");
            string spf = TestData.Write(dir, "Unit/Unit.spf", "[GENERAL]\nSPFVersion=1.0.0.0\nSPFCode=UnitCode\nSetupType=PRODUCTPLUS\n"
                + "[MSI]\nMSIFile=Unit.msi\n[VERSIONS]\nBuild=1.2.0.0\n[1033]\nReturnOk=0;3010\nReturnError=1603\n[1031]\nReturnOk=0\n");
            // An empty file is enough, since only File.Exists on MsiFilePath is checked.
            TestData.Write(dir, "Unit/Unit.msi", "");

            SetupUnitFromBundle su = new SetupUnitFromBundle();
            Assert.True(su.Initialize(spf));

            Assert.Equal("UnitCode", su.Name);
            // SetupType PRODUCTPLUS is expected to give PlatformSetup.
            Assert.Equal(UnitType.PlatformSetup, su.SetupClass);
            Assert.True(File.Exists(su.MsiFilePath));
            Assert.Equal(new CVersion("1.2"), su.Release);
            SetupUnitInfo info = new SetupUnitInfo(su);
            Assert.Equal("0", info.ReturnOk);          // [1031] first (setup language)
            Assert.Equal("1603", info.ReturnError);    // then [1033]
        }

        [Fact]
        public void SpfWithUnknownSetupTypeIsRejected()
        {
            // Installer is set up again because an earlier test may have left other static state.
            Installer.InitInstaller(new[] { "/bundlepath=" + Path.GetTempPath() });
            string spf = TestData.Write(TestData.NewDir("spf"), "Unit.spf", "[GENERAL]\nSPFVersion=1.0.0.0\nSPFCode=X\nSetupType=SOMETHING\n");
            Assert.False(new SetupUnitFromBundle().Initialize(spf));
        }

        [Fact]
        public void ExportedLanguageDeltaIsImported()
        {
            string root = TestData.NewDir("tr");
            string master = TestData.Write(root, "InstData/Resources/LANLENOR2.ini", General + Rest
                + "[README]\n1033=..\\Documents\\Readme\\Readme_enUS.txt\n");
            TestData.Write(root, "Documents/Readme/Readme_enUS.txt", "readme");

            // Exports a delta for language 1036 based on the 1033 texts, into root/out.
            string delta = DeltaLanlenorIni.Export(master, 1033, Path.Combine(root, "out"), 1036, true);
            LanlenorIni ini = new LanlenorIni();
            Assert.True(ini.LoadFile(master));
            Assert.True(DeltaLanlenorIni.Import(delta, ini));

            // After the import, the new language comes first in the setup language order.
            Assert.Equal("1036;1033", ini.ReadSectionValue(LanlenorIni.Definition.DialogSetupLanguage.OrderSetupLanguage, ""));
            Assert.Equal("Suite", ini.ReadLanguageDependentValue(1036, "Title", ""));
            string readme = ini.ReadSectionValue<string>("README", "1036", null);
            // The readme path is renamed for the new language, and the file is copied with the
            // same content.
            Assert.EndsWith("Readme_frFR.txt", readme);
            Assert.Equal("readme", File.ReadAllText(readme));
        }
    }
}
