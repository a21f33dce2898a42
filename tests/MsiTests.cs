using System;
using System.Linq;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Xunit;

namespace Lanlenor.Tests
{
    public class MsiTests
    {
        /// <summary>
        /// Columns and types shared by the Property and ADS_LANLENOR_Properties tables.
        /// </summary>
        private const string Property = "Property|Value", PropertyTypes = "s72|l0";

        // A LANLENOR package (ADS tables) with one feature whose component registers the product under _InstalledSW.
        private static string BuildPackage(string productCode, string shortName)
        {
            string dir = TestData.NewDir("msi");
            // ALLUSERS is 1, so condition 1 (critical) is true and 2 false; condition 3's name
            // carries its type and the bundle name Suite; condition 4 holds for language 1033.
            // Registry root 2 is HKEY_LOCAL_MACHINE.
            return TestData.BuildMsi(dir, shortName,
                TestData.Idt(Property, PropertyTypes, "Property|Property", "ProductCode|" + productCode, "ProductName|" + shortName,
                    "ProductVersion|1.0.0.0", "UpgradeCode|" + Guid.NewGuid().ToString("B").ToUpperInvariant(), "Manufacturer|Test",
                    "ProductLanguage|1033", "ALLUSERS|1"),
                TestData.Idt(Property, PropertyTypes, "ADS_LANLENOR_Properties|Property", "ADS_SETUPTYPE|EDITION_CLIENT", "SHORTNAME|" + shortName),
                TestData.Idt("Index|Name|Type|Critical|Condition|Message|Result|VersionMin|VersionMax", "i2|s72|i2|i2|S255|L255|S72|S32|S32",
                    "ADS_LANLENOR_Conditions|Index",
                    "1|CONDITION|9|1|ALLUSERS=\"1\"|All users only|1||", "2|CONDITION|9|0|ALLUSERS=\"2\"|||",
                    "3|CLASSICPROD_Suite_1|4|0|Old_TECHNVERSION|||", "4|HARDWARE|1|0|ProductLanguage=\"1033\"|||"),
                TestData.Idt("Index|NameDispl|ShortName|VersionMin|VersionMax|Required", "i2|L64|s72|S32|S32|S8",
                    "ADS_LANLENOR_ProductsRequired|Index", "1|Base|BASE|1.0|2.0|1", "2|Extra|EXTRA|||0"),
                TestData.Idt("Index|NameDispl|ShortName|VersionMin|VersionMax", "i2|L64|s72|S32|S32",
                    "ADS_LANLENOR_ProductsForbidden|Index", "1|Legacy|LEGACY||0.9"),
                TestData.Idt("Action|Condition|Sequence", "s72|S255|I2", "ADS_LANLENOR_Sequence|Action", "CostInitialize||800", "CostFinalize||1000"),
                TestData.Idt("Directory|Directory_Parent|DefaultDir", "s72|S72|l255", "Directory|Directory",
                    "TARGETDIR||SourceDir", "INSTALLDIR|TARGETDIR|App"),
                TestData.Idt("Feature|Feature_Parent|Title|Description|Display|Level|Directory_|Attributes", "s38|S38|L64|L255|I2|i2|S72|i2",
                    "Feature|Feature", "Main||Main||1|1|INSTALLDIR|0"),
                TestData.Idt("Component|ComponentId|Directory_|Attributes|Condition|KeyPath", "s72|S38|s72|i2|S255|S72",
                    "Component|Component", "MainReg|" + Guid.NewGuid().ToString("B").ToUpperInvariant() + "|INSTALLDIR|4||"),
                TestData.Idt("Feature_|Component_", "s38|s72", "FeatureComponents|Feature_|Component_", "Main|MainReg"),
                TestData.Idt("Registry|Root|Key|Name|Value|Component_", "s72|i2|l255|L255|L0|s72", "Registry|Registry",
                    "Reg1|2|SOFTWARE\\Siemens\\Automation\\_InstalledSW\\" + shortName + "|ProductCode|[ProductCode]|MainReg"));
        }

        /// <summary>
        /// A fresh environment reads the installed state anew, so the test builds one again after
        /// each install or removal.
        /// </summary>
        private static MsiEnvironment Environment()
        {
            Installer.InitInstaller(new[] { "/bundlepath=" + System.IO.Path.GetTempPath() });
            MsiEnvironment env = new MsiEnvironment();
            env.Initialize();
            return env;
        }

        private static bool Installed(MsiEnvironment env, string productCode)
        {
            // Installed means a product with this code came from the MSI cache, not just from a
            // package path.
            return env.GetByProductCode(new MsiGuid(productCode)).Any(p => p.IsFromMsiCache);
        }

        [Fact]
        public void MsiEnvironmentReadsAPackageAndSeesItInstalledUntilRemoved()
        {
            string code = Guid.NewGuid().ToString("B").ToUpperInvariant();
            // Eight hex digits of the code keep the short name, and its _InstalledSW key, unique
            // per run.
            string name = "T1" + code.Substring(1, 8);
            string msi = BuildPackage(code, name);
            try
            {
                MsiEnvironment env = Environment();
                Assert.Equal(MSIERROR.ERROR_SUCCESS, env.AddProduct(msi));
                MsiSetupPlus setup = (MsiSetupPlus)env.GetByPath(System.IO.Path.GetFullPath(msi));
                Assert.Equal(InstallState.Install, setup.InstallState);
                Assert.Equal(name, setup.DisplayName);
                Assert.Equal("EDITION_CLIENT", setup.AdsSetupType);

                // An empty command line gives a default install.
                MsiH.MsiInstallProduct(msi, "");
                env = Environment();
                Assert.True(Installed(env, code));
                Assert.Equal(MSIERROR.ERROR_SUCCESS, env.AddProduct(msi));
                // Once installed, the same package reads as Defined rather than Install.
                Assert.Equal(InstallState.Defined, env.GetByPath(System.IO.Path.GetFullPath(msi)).InstallState);

                MsiH.MsiInstallProduct(msi, "REMOVE=ALL");
                Assert.False(Installed(Environment(), code));
            }
            finally
            {
                // Removal by product code, which also covers a package that was never installed or
                // removed already.
                MsiH.MsiInstallProduct(code, "REMOVE=ALL");
            }
        }

        [Fact]
        public void AdsTablesBecomeTheProductsLists()
        {
            string code = Guid.NewGuid().ToString("B").ToUpperInvariant();
            string name = "T1" + code.Substring(1, 8);
            string msi = BuildPackage(code, name);
            MsiEnvironment env = Environment();
            Assert.Equal(MSIERROR.ERROR_SUCCESS, env.AddProduct(msi));
            MsiSetupPlus setup = (MsiSetupPlus)env.GetByPath(System.IO.Path.GetFullPath(msi));

            // The lists are indexed by the tables' Index column, starting at 1.
            ConditionList conditions = setup.Conditions;
            Assert.Equal(ConditionReturnValue.True, conditions[1].ReturnValue);
            Assert.True(conditions[1].Critical.IsSet(CriticalFlag.Critical));
            Assert.Equal(ConditionReturnValue.False, conditions[2].ReturnValue);
            Assert.Equal(ConditionType.CLASSICPROD, conditions[3].Name);   // classic product: the bundle name, evaluated later
            Assert.Equal("Suite", conditions[3].Condition);
            Assert.Equal(ConditionReturnValue.None, conditions[3].ReturnValue);
            Assert.Equal(ConditionType.HARDWARE, conditions[4].Name);
            Assert.Equal(ConditionReturnValue.True, conditions[4].ReturnValue);

            Assert.True(setup.ProductsRequired[1].Required);
            Assert.Equal("1.0", setup.ProductsRequired[1].VersionMin);
            Assert.False(setup.ProductsRequired[2].Required);
            Assert.Equal("LEGACY", setup.ProductsForbidden[1].ShortName);
            Assert.Equal(name, setup.Properties["SHORTNAME"].Value);
        }
    }
}
