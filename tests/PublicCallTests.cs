using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Param.Translation;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition;
using Xunit;

namespace Lanlenor.Tests
{
    /// <summary>The public calls of the setup program's dialogs and translation tooling (which this code does not hold).</summary>
    public class PublicCallTests
    {

        #region translation deltas
        /// <summary>
        /// The master ULF is English (1033). The export must rewrite the language lines for the
        /// target.
        /// </summary>
        const string Ulf = "[GENERAL]\nLanguageID=1033\nPrimLanguage=9\nGroupLanguage=1033\nHasPicture=1\nSetupLanguageText=Setup language: &English\n[TEXTS]\nTitle=Setup\n";

        /// <summary>Exports a ULF delta for French and finds it as its reader does: by the class's wildcard, the LCID after the '_'.</summary>
        static string[] ExportUlf(Func<string, string, string> export, string wildcard)
        {
            string dir = TestData.NewDir("ulf");
            string output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            string delta = export(TestData.Write(dir, "master.ulf", Ulf), output);

            // The returned path must be the only file the wildcard finds in the output folder.
            Assert.Equal(delta, Assert.Single(Directory.GetFiles(output, wildcard)));
            Assert.EndsWith("_1036", Path.GetFileNameWithoutExtension(delta));
            byte[] bytes = File.ReadAllBytes(delta);
            // The delta starts with the UTF-16 little-endian byte order mark.
            Assert.Equal(Encoding.Unicode.GetPreamble(), bytes.Take(2).ToArray());
            return File.ReadAllLines(delta, Encoding.Unicode);
        }

        [Fact]
        public void LanlenorUlfDeltaIsExportedForTheTargetLanguage()
        {
            // In the expected output, GroupLanguage and HasPicture come out as empty lines.
            // PrimLanguage follows the target: 1036 gives 12.
            string[] lines = ExportUlf((master, output) => DeltaLanlenorUlf.Export(master, 1033, output, 1036, true), DeltaLanlenorUlf.s_SearchWildcard);
            Assert.Equal(new[] { "[GENERAL]", "LanguageID=1036", "PrimLanguage=12", "", "", "SetupLanguageText=Setup language: &French", "[TEXTS]", "Title=Setup" }, lines);
        }

        [Fact]
        public void SeconUlfDeltaIsExportedForTheTargetLanguage()
        {
            string[] lines = ExportUlf((master, output) => DeltaSeconUlf.Export(master, 1033, output, 1036, true), DeltaSeconUlf.s_SearchWildcard);
            Assert.Equal("LanguageID=1036", lines[1]);
            Assert.Equal("SetupLanguageText=Setup language: &French", lines[5]);
            // A missing master gives null rather than an exception.
            Assert.Null(DeltaSeconUlf.Export(Path.Combine(Path.GetTempPath(), "missing.ulf"), 1033, Path.GetTempPath(), 1036, false));
        }

        [Fact]
        public void ProductXmlDeltaIsImportedIntoTheProduct()
        {
            string dir = TestData.NewDir("pxml");
            // The rows go in before the first SetupUnit. MsgTools has English (1033) and German
            // (1031) texts, and Vendor is language neutral (LCID 0).
            string xml = ProductTests.ProductXml.Insert(ProductTests.ProductXml.IndexOf("<SetupUnit>"),
                "<Language><LCID>1033</LCID><NameEn>English</NameEn><NameNative>English</NameNative></Language>"
                + "<PropertyResource><Property>MsgTools</Property><LCID_>1033</LCID_><Value>Tools need 1.0.</Value></PropertyResource>"
                + "<PropertyResource><Property>Vendor</Property><LCID_>0</LCID_><Value>Sample</Value></PropertyResource>"
                + "<PropertyResource><Property>MsgTools</Property><LCID_>1031</LCID_><Value>Tools brauchen 1.0.</Value></PropertyResource>");
            string product = TestData.Write(dir, "Product_SampleSuite.xml", xml);

            string delta = DeltaProductXml.Export(product, 1033, Path.Combine(dir, "out"), 1036, true);
            ProductDs ds = new ProductDs();
            ds.ReadXml(product);
            Assert.True(DeltaProductXml.Import(delta, ds));

            Assert.Equal(delta, Assert.Single(Directory.GetFiles(Path.Combine(dir, "out"), DeltaProductXml.s_SearchWildcard)));
            // The target language is put first in ProductLanguages.
            Assert.Equal("1036;1033", ds.Property.FindByProperty("ProductLanguages").Value);
            // Only the first six characters are compared, so any suffix to the name is accepted.
            Assert.Equal("French", ds.Language.FindByLCID(1036).NameEn.Substring(0, 6));
            // The 1036 copy takes the 1033 source text, not the 1031 one.
            Assert.Equal("Tools need 1.0.", ds.PropertyResource.FindByLCID_Property(1036, "MsgTools").Value);
            // A language-neutral resource is copied to the target language too.
            Assert.Equal("Sample", ds.PropertyResource.FindByLCID_Property(1036, "Vendor").Value);
        }
        #endregion

        #region terms
        [Fact]
        public void TermsCheckSortsFailedTermsIntoErrorWarningAndInformation()
        {
            Installer.InitInstaller(new[] { "/bundlepath=" + Path.GetTempPath() });
            // A unique key under HKLM, which needs write access to the machine registry.
            string key = @"SOFTWARE\T3_" + Guid.NewGuid().ToString("N");
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                k.SetValue("Version", "1.5");
            string file = TestData.Write(TestData.NewDir("term"), "present.txt", "x");
            // Expected outcomes: 1.5 >= 2.0 fails as an error; 1.5 >= 1.2 passes; the OR list
            // passes; the file exists; a required process that is not running gives information; 1
            // of RAM passes; a huge RAM need flagged WARN gives a warning; and the condition entry
            // is skipped.
            List<string> terms = new List<string>
            {
                @"{REGISTRY};{HKLM\" + key + @"\Version};{REGSZ};{>=};{2.0};{TermRegistry};{1}",
                @"{REGISTRY};{HKLM\" + key + @"\Version};{REGSZ};{>=};{1.2};{TermRegistryOk};{1}",
                @"{REGISTRY};{HKLM\" + key + @"\Version};{REGSZ};{=};{1.4 OR 1.5};{TermRegistryOr};{1}", // one alternative matches
                "{FILE};{" + file + "};{EXIST};{};{TermFile}",
                "{PROCESS};{REQUIRED};{no-such-process.exe};{TermProcess}",
                "{RAM};{1};{TermRam}",
                "{RAM};{100000000};{TermRamWarn};{WARN}",
                "{condition=[BundleTitle]~='none'};{MESSAGE};{TermSkipped}"
            };
            CheckTerms check = new CheckTerms();

            bool ok = check.Check(terms);
            // Entries 1 to 3 are the passing registry terms and the file term.
            bool okWithoutFailures = new CheckTerms().Check(terms.GetRange(1, 3));
            // The key is removed before the asserts, so a failing assert leaves none behind.
            Registry.LocalMachine.DeleteSubKeyTree(key);

            Assert.False(ok);
            Assert.Equal("[TermRegistry]", check.ErrorMessage);
            Assert.Equal("[TermRamWarn]", check.WarningMessage);
            Assert.Equal("[TermProcess]", check.InformationMessage);
            PropertyList texts = new PropertyList();
            new Property("TermRegistry", "Version {TermValue} is too old.", texts);
            // {TermValue} takes the value read from the registry, 1.5.
            Assert.Equal("Version 1.5 is too old.", check.ResolveMessage(texts));
            Assert.True(okWithoutFailures);
        }
        #endregion

        #region product environment
        /// <summary>The sample product on setup units read from .spf files (plus packages), as the program builds them from a bundle.</summary>
        static ProductEnvironment BuildFromBundle(params string[] xmls)
        {
            Installer.InitInstaller(new[] { "/configurator" });
            string dir = TestData.NewDir("bundle");
            InstallableItemList units = new InstallableItemList();
            foreach (string name in new[] { "SampleMain", "SampleCore", "SampleTools" })
            {
                // The .spf names this .msi, so the file has to exist, even if empty.
                TestData.Write(dir, name + "/" + name + ".msi", "");
                SetupUnitFromBundle unit = new SetupUnitFromBundle();
                Assert.True(unit.Initialize(TestData.Write(dir, name + "/" + name + ".spf",
                    "[GENERAL]\nSPFVersion=1.0.0.0\nSPFCode=" + name + "\nSetupType=PRODUCTPLUS\n[MSI]\nMSIFile=" + name + ".msi\n[VERSIONS]\nBuild=1.0.0.0\n")));
                units.Add(unit);
            }
            ProductEnvironment env = new ProductEnvironment();
            Assert.False(env.Initialize(xmls.Select(ProductTests.ReadProduct).ToList(), units).Failed);
            return env;
        }

        static MediaContentDs Media()
        {
            MediaContentDs media = new MediaContentDs();
            media.ReadXml(new StringReader(ProductTests.MediaXml)); // MB per feature of each unit; CoreDocs only with language 1033
            return media;
        }

        static decimal[] Sizes(CostingSize cost)
        {
            // This divides by MB so the sizes compare with the media values in MB.
            return new[] { cost.SystemSize / ProductTests.MB, cost.InstallDirSize / ProductTests.MB, cost.TempSize / ProductTests.MB };
        }

        [Fact]
        public void DiskCost2AndArpSizeCountTheUnitsToInstall()
        {
            ProductEnvironment env = BuildFromBundle(ProductTests.ProductXml);

            // SampleMain and SampleCore are to be installed (Main, Core); CoreDocs only with its language, not selected.
            Assert.Equal(new decimal[] { 3, 52, 15 }, Sizes(env.GetDiskCost2(Media(), Installer.ProductLanguages, Path.GetTempPath())));
            // SAMPLE_SUITE is the product's EditionMain. Another edition counts nothing.
            Assert.Equal(new decimal[] { 3, 52, 15 }, Sizes(env.GetARPSize(Media(), Installer.ProductLanguages, Path.GetTempPath(), "SAMPLE_SUITE")));
            Assert.Equal(new decimal[] { 0, 0, 0 }, Sizes(env.GetARPSize(Media(), Installer.ProductLanguages, Path.GetTempPath(), "OTHER")));
        }

        [Fact]
        public void FeaturesAreRequestedAndDescribedByName()
        {
            // The second product keeps the feature names but changes code, name and edition, so
            // each name has two features.
            string second = ProductTests.ProductXml.Replace("{7D0851C1-F6EC-4BD8-83E7-77BDCF5218A7}", "{11111111-2222-3333-4444-555555555555}")
                .Replace("Sample Automation Suite", "Second Suite").Replace("SAMPLE_SUITE", "SECOND_SUITE");
            InstallerResult result;
            ProductEnvironment env = ProductTests.Build(out result, ProductTests.ProductXml.Replace("<Title>Core</Title>", "<Title>Core</Title><Description>The core</Description>"), second);
            Assert.False(result.Failed, result.ErrorMessage);

            List<ProductFeature> tools = env.FindFeatures("F_Tools"), core = env.FindFeatures("F_Core");
            Assert.Equal(2, core.Count);
            // Feature names are matched with case.
            Assert.Empty(env.FindFeatures("f_core"));

            // Toggling applies to the feature of that name in both products.
            env.ToggleRequest("F_Tools");
            env.SetRequest("F_Core", SelectionAction.Remove);   // refused: F_Tools requires it
            Assert.Equal(new[] { SelectionAction.AddLocal, SelectionAction.AddLocal }, tools.Select(f => f.Request).ToArray());
            Assert.Equal(new[] { SelectionAction.AddLocal, SelectionAction.AddLocal }, core.Select(f => f.Request).ToArray());
            Assert.Equal("Core", env.GetNodeTitleString("F_Core"));
            Assert.Equal("The core", env.GetNodeDescriptionString("F_Core"));
            // With two features of that name, the value here comes from the second product.
            Assert.Equal("Second Suite", env.GetNodeDescriptionFromProperty("F_Core", "ProductName"));
            Assert.Equal("Tools" + Environment.NewLine, env.GetNodeLockString("F_Core"));   // locked by the feature that requires it

            // Toggling F_Tools back frees F_Core, so the removal below is accepted.
            env.ToggleRequest("F_Tools");
            env.SetRequest("F_Core", SelectionAction.Remove);
            Assert.Equal(new[] { SelectionAction.Null, SelectionAction.Null }, tools.Select(f => f.Request).ToArray());
            Assert.Equal(new[] { SelectionAction.Remove, SelectionAction.Remove }, core.Select(f => f.Request).ToArray());
            Assert.Equal(string.Empty, env.GetNodeLockString("F_Core"));
        }
        #endregion

        #region conditions
        [Fact]
        public void ConditionSelfTestPassesAllItsCases()
        {
            // Its table expects the Program Files folder under two names, which a Linux host lacks: the test gives them.
            GlobalProperties global = GlobalProperties.GetInstance();
            foreach (string name in new[] { "ProgramFilesFolder", "ProgramFiles" })
                if (string.IsNullOrEmpty(global.ResolvePlaceholders("[" + name + "]")))
                    global.SetPropertyValue(name, "/opt/");

            ConditionTest.Test();

            // The counters are private static fields, read by reflection after the run.
            Func<string, int> count = name => (int)typeof(ConditionTest).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(0, count("countFailed"));
            Assert.True(count("countTests") >= 76);   // 76 cases, 3 more on OS major version 5 or 6
        }
        #endregion
    }
}
