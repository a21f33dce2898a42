using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Xunit;

namespace Lanlenor.Tests
{
    /// <summary>Products, features and their relations, install order, disk cost, tree keys, record file.</summary>
    public class ProductTests
    {
        #region data (from the sample bundle's Product_SampleSuite.xml and MediaContent.xml)
        /// <summary>
        /// The sample product has three setup units ordered by Index 1 to 3. F_Main carries
        /// attribute 4, so it is the prerequisite. F_Tools has level 200, so INSTALLLEVEL 1 leaves
        /// it unselected, and CondToolsAllowed guards its install. F_Tools requires F_Core. C_Core
        /// maps to two MSI features, Core and CoreDocs.
        /// </summary>
        internal const string ProductXml = @"<ProductDs>
  <Property><Property>ProductCode</Property><Value>{7D0851C1-F6EC-4BD8-83E7-77BDCF5218A7}</Value></Property>
  <Property><Property>ProductName</Property><Value>Sample Automation Suite</Value></Property>
  <Property><Property>ProductVersion</Property><Value>1.0.0.0</Value></Property>
  <Property><Property>Release</Property><Value>1.0.0.0</Value></Property>
  <Property><Property>Company</Property><Value>Sample Company</Value></Property>
  <Property><Property>DisplayVersion</Property><Value>V1.0</Value></Property>
  <Property><Property>ProductGroup</Property><Value>SampleSuite</Value></Property>
  <Property><Property>TechnVersion</Property><Value>1.0.0</Value></Property>
  <Property><Property>EditionMain</Property><Value>SAMPLE_SUITE</Value></Property>
  <Property><Property>EditionRegKey</Property><Value>SOFTWARE\Siemens\Automation\_InstalledSW\SAMPLE_SUITE</Value></Property>
  <Property><Property>ProductLanguages</Property><Value>1033</Value></Property>
  <SetupUnit><SpfCode>SampleMain</SpfCode><Index>1</Index></SetupUnit>
  <SetupUnit><SpfCode>SampleCore</SpfCode><Index>2</Index></SetupUnit>
  <SetupUnit><SpfCode>SampleTools</SpfCode><Index>3</Index></SetupUnit>
  <Component><Component>C_Main</Component><SetupUnit_>SampleMain</SetupUnit_><Version>1</Version><Attributes>0</Attributes><MsiFeatures>Main</MsiFeatures></Component>
  <Component><Component>C_Core</Component><SetupUnit_>SampleCore</SetupUnit_><Version>1</Version><Attributes>0</Attributes><MsiFeatures>Core,CoreDocs</MsiFeatures></Component>
  <Component><Component>C_Tools</Component><SetupUnit_>SampleTools</SetupUnit_><Version>1</Version><Attributes>0</Attributes><MsiFeatures>Tools</MsiFeatures></Component>
  <Feature><Feature>F_Main</Feature><Title>Base</Title><Level>1</Level><Display>1</Display><Version>1</Version><Attributes>4</Attributes></Feature>
  <Feature><Feature>F_Core</Feature><Title>Core</Title><Level>1</Level><Display>2</Display><Version>1</Version><Attributes>0</Attributes></Feature>
  <Feature><Feature>F_Tools</Feature><Title>Tools</Title><Level>200</Level><Display>3</Display><Version>1</Version><Attributes>1</Attributes><ConditionInstall>CondToolsAllowed</ConditionInstall></Feature>
  <FeatureComponent><Feature_>F_Main</Feature_><Component_>C_Main</Component_><Attributes>0</Attributes></FeatureComponent>
  <FeatureComponent><Feature_>F_Core</Feature_><Component_>C_Core</Component_><Attributes>0</Attributes></FeatureComponent>
  <FeatureComponent><Feature_>F_Tools</Feature_><Component_>C_Tools</Component_><Attributes>0</Attributes></FeatureComponent>
  <FeatureRelation><SrcFeature_>F_Tools</SrcFeature_><DstFeature_>F_Core</DstFeature_><Relation>Requires</Relation><Attributes>0</Attributes></FeatureRelation>
  <LocalizedCondition><Condition>CondReleaseSupported</Condition><ConditionValue>[Release]&gt;=1.0</ConditionValue><Message>[ProductName] needs release 1.0.</Message></LocalizedCondition>
  <LocalizedCondition><Condition>CondToolsAllowed</Condition><ConditionValue>[TechnVersion]&gt;=1.0.0</ConditionValue><Message>[ProductName] Tools need 1.0.0.</Message></LocalizedCondition>
  <StartCondition><Condition>CondReleaseSupported</Condition><Attributes>0</Attributes></StartCondition>
</ProductDs>";

        /// <summary>
        /// Costs are in MB per feature of a unit. CoreDocs counts only when language 1033 is
        /// selected, and UpgradeFactor scales a reinstalled unit's costs.
        /// </summary>
        internal const string MediaXml = @"<MediaContentDs>
  <SetupUnit><Media>0</Media><SetupUnit>SampleMain</SetupUnit></SetupUnit>
  <SetupUnit><Media>0</Media><SetupUnit>SampleCore</SetupUnit></SetupUnit>
  <SetupUnit><Media>0</Media><SetupUnit>SampleTools</SetupUnit></SetupUnit>
  <Feature><Media_>0</Media_><SetupUnit_>SampleMain</SetupUnit_><Feature>Main</Feature><LCID>0</LCID><CostInstallDir>12</CostInstallDir><CostSystem>2</CostSystem><CostTemp>5</CostTemp><UpgradeFactor>0.5</UpgradeFactor></Feature>
  <Feature><Media_>0</Media_><SetupUnit_>SampleCore</SetupUnit_><Feature>Core</Feature><LCID>0</LCID><CostInstallDir>40</CostInstallDir><CostSystem>1</CostSystem><CostTemp>10</CostTemp><UpgradeFactor>0.5</UpgradeFactor></Feature>
  <Feature><Media_>0</Media_><SetupUnit_>SampleCore</SetupUnit_><Feature>CoreDocs</Feature><LCID>1033</LCID><CostInstallDir>8</CostInstallDir><CostSystem>0</CostSystem><CostTemp>2</CostTemp><UpgradeFactor>1</UpgradeFactor></Feature>
  <Feature><Media_>0</Media_><SetupUnit_>SampleTools</SetupUnit_><Feature>Tools</Feature><LCID>0</LCID><CostInstallDir>20</CostInstallDir><CostSystem>0</CostSystem><CostTemp>4</CostTemp><UpgradeFactor>0.5</UpgradeFactor></Feature>
</MediaContentDs>";
        /// <summary>
        /// The engine reports sizes in bytes, so media MB values are multiplied by this: 52 MB is
        /// 54525952.
        /// </summary>
        internal const decimal MB = 1024 * 1024;
        #endregion

        #region helpers
        /// <summary>Writes the XML to a temp Product.xml and reads it the way the engine does.</summary>
        internal static ProductDs ReadProduct(string xml)
        {
            // The GUID keeps files of tests running at the same time apart. The name keeps the
            // -Product.xml ending the engine reads.
            string file = Path.Combine(Path.GetTempPath(), "t2-" + Guid.NewGuid().ToString("N") + "-Product.xml");
            File.WriteAllText(file, xml);
            ProductDs ds = new ProductDs();
            // The file is deleted right after reading, so the returned data set holds no link to
            // it.
            ds.ReadXml(file);
            File.Delete(file);
            return ds;
        }

        /// <summary>
        /// Builds the products as ProductEnvironment.Initialize does in configurator mode (no EditionMain package needed),
        /// on plain setup units. Installer sets no InterruptedInstallation yet: the test puts the engine's own one in place,
        /// in its state "nothing interrupted" (not read from the registry, which other runs on this machine share).
        /// </summary>
        internal static ProductEnvironment Build(out InstallerResult result, params string[] xmls)
        {
            Installer.InitInstaller(new[] { "/configurator" });
            // GetUninitializedObject runs no constructor, so every field keeps its default. That
            // is the "nothing interrupted" state, and no registry value is read for it.
            typeof(Installer).GetField("s_InterruptedInstallation", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, FormatterServices.GetUninitializedObject(typeof(InterruptedInstallation)));
            // The language list is static and filled by Initialize. Clearing it keeps languages of
            // an earlier test from adding up, so the single-language asserts hold.
            Installer.ProductLanguages.Clear();
            InstallableItemList units = new InstallableItemList();
            // These names must match the SpfCode values in ProductXml, or components find no unit.
            foreach (string name in new[] { "SampleMain", "SampleCore", "SampleTools" })
                units.Add(new SetupUnit(name, new CVersion("1.0.0.0"), null));
            ProductEnvironment env = new ProductEnvironment();
            // Each XML becomes one product in the given order, so Products[0] is the first XML.
            result = env.Initialize(xmls.Select(ReadProduct).ToList(), units);
            return env;
        }

        /// <summary>
        /// Fails the test at once, showing the engine's message, when initialization fails.
        /// </summary>
        static ProductEnvironment Build(params string[] xmls)
        {
            InstallerResult result;
            ProductEnvironment env = Build(out result, xmls);
            Assert.False(result.Failed, result.ErrorMessage);
            return env;
        }

        /// <summary>
        /// Looks only in the first product. With two products, the second product's feature of the
        /// same name is not reached.
        /// </summary>
        static ProductFeature F(ProductEnvironment env, string name)
        {
            return env.Products[0].Features[name];
        }
        #endregion

        [Fact]
        public void ProductXmlBuildsTheProductWithItsFeatureTree()
        {
            ProductEnvironment env = Build(ProductXml);

            Product product = Assert.Single(env.Products);
            Assert.Equal("{7D0851C1-F6EC-4BD8-83E7-77BDCF5218A7}", product.ProductCode);
            Assert.Equal(new[] { "F_Main", "F_Core", "F_Tools" }, product.Features.Select(f => f.Name));
            ProductFeature core = F(env, "F_Core");
            // A feature's first part is its component, whose Features list is split from
            // MsiFeatures: "Core,CoreDocs" gives two entries.
            ProductComponent component = (ProductComponent)core.FirstPart;
            Assert.Equal(new[] { "Core", "CoreDocs" }, component.Features);
            // The component reaches its setup unit two levels down.
            Assert.Same(env.SetupUnits["SampleCore"], component.FirstPart.FirstPart);
            // F_Main is a prerequisite (attribute 4): every selectable feature requires it.
            Assert.Equal(new[] { "F_Core Requires F_Main" }, core.RelationSource.Select(r => r.ToString()));
            // Both F_Core and F_Tools require the prerequisite F_Main.
            Assert.Equal(2, F(env, "F_Main").RelationTarget.Count);
            // INSTALLLEVEL 1 selects the level-1 features only.
            Assert.Equal(new[] { SelectionAction.AddLocal, SelectionAction.AddLocal, SelectionAction.Null }, product.Features.Select(f => f.Request).ToArray());
            Assert.Equal("1033", Assert.Single(product.ProductLanguages).Name);
            // The order follows the SetupUnit Index values 1, 2, 3.
            Assert.Equal(new[] { "SampleMain", "SampleCore", "SampleTools" }, env.InstallOrder);
        }

        [Fact]
        public void ProductInfoRefusesMissingOrMalformedProperties()
        {
            Installer.InitInstaller(new[] { "/configurator" });
            // Renaming the property key leaves EditionRegKey missing.
            InstallerResult noKey = new ProductInfo().Initialize(ReadProduct(ProductXml.Replace("<Property>EditionRegKey</Property>", "<Property>Other</Property>")), false);
            // This replaces both ProductVersion and Release, which share the value. The error
            // names ProductVersion.
            InstallerResult badVersion = new ProductInfo().Initialize(ReadProduct(ProductXml.Replace("<Value>1.0.0.0</Value>", "<Value>one</Value>")), false);

            Assert.Equal(InstallerError.ProductInitFailed, noKey.Result);
            Assert.Contains("EditionRegKey", noKey.ErrorMessage);
            Assert.Equal(InstallerError.ProductInitFailed, badVersion.Result);
            Assert.Contains("Unexpected format of ProductVersion", badVersion.ErrorMessage);
        }

        [Fact]
        public void RequiresSelectsAndLocksTheRequiredFeature()
        {
            ProductEnvironment env = Build(ProductXml);
            ProductFeature core = F(env, "F_Core"), tools = F(env, "F_Tools");
            core.SetRequest(SelectionAction.Remove);
            // Removing a feature that is not installed leaves no action to take.
            Assert.Equal(SelectionAction.Null, core.Action);

            // Requesting F_Tools is allowed despite its level 200, and it pulls F_Core in through
            // Requires.
            Assert.Equal(StateChangeForbiddenReason.Allowed, tools.SetRequest(SelectionAction.AddLocal).Reason);

            Assert.Equal(SelectionAction.AddLocal, core.Action);
            // F_Core is now locked by the requiring feature, so removal is refused and its action
            // stays AddLocal.
            Assert.Equal(StateChangeForbiddenReason.Dependency, core.SetRequest(SelectionAction.Remove).Reason);
            Assert.Equal(SelectionAction.AddLocal, core.Action);
        }

        [Fact]
        public void ForbidsRemovesAndRefusesTheForbiddenFeature()
        {
            // This turns the only relation into Tools Forbids Core.
            string forbids = ProductXml.Replace("<Relation>Requires</Relation>", "<Relation>Forbids</Relation>");
            ProductEnvironment env = Build(forbids);
            ProductFeature core = F(env, "F_Core"), tools = F(env, "F_Tools");

            tools.SetRequest(SelectionAction.AddLocal);

            Assert.Equal(SelectionAction.Remove, core.Request);
            Assert.False(ActionLogic.IntendsToBeInstalled(core));
            Assert.Equal(StateChangeForbiddenReason.Dependency, core.SetRequest(SelectionAction.AddLocal).Reason);

            // A mass request skips a feature that a feature requested before it forbids.
            env = Build(forbids);
            core = F(env, "F_Core");
            tools = F(env, "F_Tools");
            // F_Tools comes first in the list, so F_Core is already forbidden when its turn comes.
            Assert.Single(ProductFeature.SetMassRequest(SelectionAction.AddLocal, new List<ProductFeature> { tools, core }));
            Assert.Equal(SelectionAction.Remove, core.Request);
        }

        [Fact]
        public void FailedConditionsReportTheirResolvedMessages()
        {
            ProductEnvironment env = Build(ProductXml.Replace("<Value>1.0.0</Value>", "<Value>0.9.0</Value>"));
            ProductFeature tools = F(env, "F_Tools");
            string reason = null;

            Assert.False(tools.CanBeInstalled(ref reason));
            Assert.Equal("Sample Automation Suite Tools need 1.0.0.", reason);
            Assert.Equal(StateChangeForbiddenReason.Dependency, tools.SetRequest(SelectionAction.AddLocal).Reason);
            // The lock text is the condition message with [ProductName] resolved.
            Assert.Equal(reason, Assert.Single(tools.LockedBy).lockDescription);

            // A condition on the state of a component is a state condition (the product then recalculates once more).
            tools = F(Build(ProductXml.Replace("[TechnVersion]&gt;=1.0.0", "[__CS_C_Core]='Local'")), "F_Tools");
            Assert.Equal(StateChangeForbiddenReason.StateCondition, tools.ConfirmStateChange(SelectionAction.AddLocal).Reason);

            // A failed start condition (outside configurator mode) is reported with its message.
            Installer.InitInstaller(new[] { "/bundlepath=" + Path.GetTempPath() });
            ProductInfo info = new ProductInfo();
            InstallerResult result = info.Initialize(ReadProduct(ProductXml.Replace("<Value>1.0.0.0</Value>", "<Value>0.9.0.0</Value>")), false);

            Assert.Equal("Sample Automation Suite needs release 1.0.", Assert.Single(info.StartConditionsFailed).GetResultMessage());
            InstallerResult child = Assert.Single(result.ChildResults);
            Assert.Equal(InstallerError.InstallationConditionNotFulfilled, child.Result);
            Assert.Equal("Sample Automation Suite needs release 1.0.", child.ErrorMessage);
        }

        [Fact]
        public void SortGraphMergesTheUnitOrdersOfAllProducts()
        {
            SortGraph<SetupUnit> graph = new SortGraph<SetupUnit>();
            // The first product orders Main < Core < Tools.
            graph.AddProdutDataSet(Units("Main:1,Core:2,Tools:3"), null);
            // The second product orders Main(1) < Extra(3) < Core(5). Merged, Extra lands between
            // Main and Core, and Tools stays after Core.
            graph.AddProdutDataSet(Units("Core:5,Main:1,Extra:3"), null);

            Assert.Equal(0, graph.GetCycles().NodeCount);
            Assert.Equal(new[] { "Main", "Extra", "Core", "Tools" }, graph.Sort().NodeCollection.Select(n => n.ID));

            // ARP mode: only the listed (cached) units are ordered.
            graph = new SortGraph<SetupUnit>();
            // The listed names are upper case yet match "Main" and "Tools", so this match ignores
            // case.
            graph.AddProdutDataSet(Units("Main:1,Core:2,Tools:3"), new List<string> { "MAIN", "TOOLS" });
            Assert.Equal(new[] { "Main", "Tools" }, graph.Sort().NodeCollection.Select(n => n.ID));
        }

        /// <summary>
        /// The spec is "Name:Index" pairs separated by commas. A non-numeric index makes int.Parse
        /// throw.
        /// </summary>
        static ProductDs Units(string spec)
        {
            ProductDs ds = new ProductDs();
            foreach (string[] unit in spec.Split(',').Select(u => u.Split(':')))
            {
                ProductDs.SetupUnitRow row = (ProductDs.SetupUnitRow)ds.SetupUnit.NewRow();
                row.SpfCode = unit[0];
                row.Index = int.Parse(unit[1]);
                ds.SetupUnit.Rows.Add(row);
            }
            return ds;
        }

        [Fact]
        public void OppositeUnitOrdersOfTwoProductsFailTheEnvironment()
        {
            // The new product code makes this a second product. Index 1 becomes 9 before 3 becomes
            // 1; the reverse order would then also turn the new 1 into 9. The result is Tools(1) <
            // Core(2) < Main(9), the opposite of the first product.
            string reversed = ProductXml.Replace("{7D0851C1", "{11111111").Replace("<Index>1<", "<Index>9<").Replace("<Index>3<", "<Index>1<");
            InstallerResult result;

            ProductEnvironment env = Build(out result, ProductXml, reversed);

            Assert.Equal(2, env.Products.Count);
            Assert.True(result.Failed);
            // The cycle message sits in a child result, so the worst result is searched.
            Assert.Contains("Cycle detected: ", InstallerResult.GetWorstResult(result).ErrorMessage);
            // A cycle leaves no install order at all.
            Assert.Empty(env.InstallOrder);
        }

        [Fact]
        public void DiskCostCountsTheFeaturesOfTheUnitsToInstall()
        {
            ProductEnvironment env = Build(ProductXml);
            MediaContentDs media = new MediaContentDs();
            media.ReadXml(new StringReader(MediaXml));

            // SampleMain and SampleCore are to be installed; CoreDocs (LCID 1033) only with its language, not selected.
            CostingSize cost = env.GetDiskCost(media, Installer.ProductLanguages, Path.GetTempPath());
            // SampleTools is not selected. System 3 = 2 + 1, install folder 52 = 12 + 40, temp 15
            // = 5 + 10.
            Assert.Equal(new[] { 3 * MB, 52 * MB, 15 * MB }, new[] { cost.SystemSize, cost.InstallDirSize, cost.TempSize });

            // An installed unit that is reinstalled costs its UpgradeFactor in the installation folder (and its full temp).
            SetupUnit main = (SetupUnit)env.SetupUnits["SampleMain"];
            // Reinstall needs an installed version to apply to.
            main.SetVersionInstalled(new CVersion("1.0.0.0"));
            main.SetRequest(SelectionAction.Reinstall);
            cost = env.GetDiskCost(media, Installer.ProductLanguages, Path.GetTempPath());
            // System 2 = 2 × 0.5 + 1, install folder 46 = 12 × 0.5 + 40, and temp stays 15 = 5 +
            // 10.
            Assert.Equal(new[] { 2 * MB, 46 * MB, 15 * MB }, new[] { cost.SystemSize, cost.InstallDirSize, cost.TempSize });
        }

        [Fact]
        public void TreeKeysShowStateRequestAndLock()
        {
            ProductEnvironment env = Build(ProductXml);
            ProductFeature main = F(env, "F_Main"), tools = F(env, "F_Tools");

            Assert.Equal("Install", TreeLogic.GetStateImageKey(main));
            Assert.Equal("CheckedLocked", TreeLogic.GetCheckImageKey(main));
            Assert.Equal("NotInstalled", TreeLogic.GetStateImageKey(tools));
            Assert.Equal("Unchecked", TreeLogic.GetCheckImageKey(tools));
            // The sum shows Install as soon as one feature of the list is installed.
            Assert.Equal("Install", TreeLogic.GetStateImageKeySum(new List<ProductFeature> { tools, main }));
            Assert.Equal("Uninstall", TreeLogic.GetStateImageKey(SelectionAction.Remove));

            // In ARP mode the check box shows removal: a feature to be installed is unchecked.
            Installer.InitInstaller(new[] { "/configurator", "/arpmode" });
            Assert.Equal("UncheckedLocked", TreeLogic.GetCheckImageKey(main));
            Assert.Equal("Checked", TreeLogic.GetCheckImageKey(tools));
        }
    }
}
