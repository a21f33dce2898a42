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
        const decimal MB = 1024 * 1024;

        #region translation deltas
        const string Ulf = "[GENERAL]\nLanguageID=1033\nPrimLanguage=9\nGroupLanguage=1033\nHasPicture=1\nSetupLanguageText=Setup language: &English\n[TEXTS]\nTitle=Setup\n";

        /// <summary>Exports a ULF delta for French and finds it as its reader does: by the class's wildcard, the LCID after the '_'.</summary>
        static string[] ExportUlf(Func<string, string, string> export, string wildcard)
        {
            string dir = TestData.NewDir("ulf");
            string output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            string delta = export(TestData.Write(dir, "master.ulf", Ulf), output);

            Assert.Equal(delta, Assert.Single(Directory.GetFiles(output, wildcard)));
            Assert.EndsWith("_1036", Path.GetFileNameWithoutExtension(delta));
            byte[] bytes = File.ReadAllBytes(delta);
            Assert.Equal(Encoding.Unicode.GetPreamble(), bytes.Take(2).ToArray());
            return File.ReadAllLines(delta, Encoding.Unicode);
        }

        [Fact]
        public void LanlenorUlfDeltaIsExportedForTheTargetLanguage()
        {
            string[] lines = ExportUlf((master, output) => DeltaLanlenorUlf.Export(master, 1033, output, 1036, true), DeltaLanlenorUlf.s_SearchWildcard);
            Assert.Equal(new[] { "[GENERAL]", "LanguageID=1036", "PrimLanguage=12", "", "", "SetupLanguageText=Setup language: &French", "[TEXTS]", "Title=Setup" }, lines);
        }

        [Fact]
        public void SeconUlfDeltaIsExportedForTheTargetLanguage()
        {
            string[] lines = ExportUlf((master, output) => DeltaSeconUlf.Export(master, 1033, output, 1036, true), DeltaSeconUlf.s_SearchWildcard);
            Assert.Equal("LanguageID=1036", lines[1]);
            Assert.Equal("SetupLanguageText=Setup language: &French", lines[5]);
            Assert.Null(DeltaSeconUlf.Export(Path.Combine(Path.GetTempPath(), "missing.ulf"), 1033, Path.GetTempPath(), 1036, false));
        }

        [Fact]
        public void ProductXmlDeltaIsImportedIntoTheProduct()
        {
            string dir = TestData.NewDir("pxml");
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
            Assert.Equal("1036;1033", ds.Property.FindByProperty("ProductLanguages").Value);
            Assert.Equal("French", ds.Language.FindByLCID(1036).NameEn.Substring(0, 6));
            Assert.Equal("Tools need 1.0.", ds.PropertyResource.FindByLCID_Property(1036, "MsgTools").Value);
            Assert.Equal("Sample", ds.PropertyResource.FindByLCID_Property(1036, "Vendor").Value);
        }
        #endregion
    }
}
