using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker;
using Siemens.Automation.Setup.Lanlenor.Engine.Inventory;
using Xunit;

namespace Lanlenor.Tests
{
    /// <summary>The machine inventory read from Mono's registry (shared by all runs on this machine: keys are unique and removed).</summary>
    public class InventoryTests : IDisposable
    {
        private readonly string m_Id = "T2_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private static readonly string[] s_Roots = { @"SOFTWARE\Siemens\Automation\_InstalledSW", @"SOFTWARE\Siemens\AS Product Configuration\Global\InstalledSetups", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall" };

        private RegistryKey Key(int root, string sub)
        {
            return Registry.LocalMachine.CreateSubKey(s_Roots[root] + @"\" + m_Id + sub);
        }

        public void Dispose()
        {
            foreach (string root in s_Roots)
                Registry.LocalMachine.DeleteSubKeyTree(root + @"\" + m_Id, false);
        }

        [Fact]
        public void InventoryWorkerWritesTheRegisteredProductsIntoInventoryXml()
        {
            // A product registered as Product.UpdateProductRegistration does: its Product.xml compressed below the edition's key.
            string code = "{7D0851C1-F6EC-4BD8-83E7-77BDCF5218A7}";
            string xml = ProductTests.ReadProduct(ProductTests.ProductXml.Replace(@"_InstalledSW\SAMPLE_SUITE", @"_InstalledSW\" + m_Id)).GetXml();
            using (RegistryKey key = Key(0, @"\Products\" + code))
                key.SetValue("DigitalCertificate_1000", xml.CompressData(), RegistryValueKind.Binary);
            Installer.InitInstaller(new[] { "/configurator" });
            string context = Guid.NewGuid().ToString("N");
            InventoryWorker worker = new InventoryWorker(context);
            OperationCompletedEventArgs<int> completed = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                worker.Completed += (s, e) => { completed = e; done.Set(); };
                worker.StartAsync();
                Assert.True(done.WaitOne(60000));
            }

            Assert.Null(completed.Error);
            Assert.Equal((int)InstallerError.Success, completed.ReturnValue);
            string dir = Path.GetDirectoryName(LogFile.GetInstance().FullPath);
            string file = Assert.Single(Directory.GetFiles(dir, "Inventory_*_" + context + ".xml"));
            Assert.Matches(@"Inventory_\d{8}_\d{6}_" + context + @"\.xml$", file);
            InventoryDS inventory = new InventoryDS();
            inventory.ReadXml(file);
            File.Delete(file);
            InventoryDS.ProductRow product = inventory.Product.Cast<InventoryDS.ProductRow>().Single(p => p.EditionMain == m_Id);
            Assert.Equal(code, product.Name);
            Assert.Equal("Sample Automation Suite", product.DisplayName);
            Assert.Equal("1.0.0.0", product.Release);
        }

        [Fact]
        public void ReadProductsFromRegistryFindsTheCodesOfAllThreePlaces()
        {
            string[] codes = Enumerable.Range(0, 5).Select(i => Guid.NewGuid().ToString("B").ToUpperInvariant()).ToArray();
            using (RegistryKey key = Key(0, string.Empty))
                key.SetValue("ProductCode", codes[0]);
            using (RegistryKey key = Key(1, string.Empty))
                key.SetValue("Win_ProductCode", codes[1]);
            using (RegistryKey key = Key(2, @"\Plus\Part"))
            {
                // Below the Uninstall key only GUID-named values holding a version count.
                key.SetValue(codes[2], "1.0.0");
                key.SetValue(codes[3], "not a version");
                key.SetValue("ProductCode", codes[4]);
            }

            var found = InventoryBase.ReadProductsFromRegistry();

            Assert.Subset(new System.Collections.Generic.HashSet<string>(found), new System.Collections.Generic.HashSet<string>(codes.Take(3)));
            Assert.DoesNotContain(codes[3], found);
            Assert.DoesNotContain(codes[4], found);
        }
    }
}
