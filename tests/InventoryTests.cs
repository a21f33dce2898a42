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
        /// <summary>
        /// Twelve hex digits of a fresh GUID keep parallel runs on the shared registry apart.
        /// </summary>
        private readonly string m_Id = "T2_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private static readonly string[] s_Roots = { @"SOFTWARE\Siemens\Automation\_InstalledSW", @"SOFTWARE\Siemens\AS Product Configuration\Global\InstalledSetups", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall" };

        /// <summary>
        /// root indexes s_Roots; sub goes below the test's own key, so it is empty or starts with a
        /// backslash.
        /// </summary>
        private RegistryKey Key(int root, string sub)
        {
            return Registry.LocalMachine.CreateSubKey(s_Roots[root] + @"\" + m_Id + sub);
        }

        /// <summary>
        /// false: no exception for roots where the test wrote nothing.
        /// </summary>
        public void Dispose()
        {
            foreach (string root in s_Roots)
                Registry.LocalMachine.DeleteSubKeyTree(root + @"\" + m_Id, false);
        }

        [Fact]
        public void ReadProductsFromRegistryFindsTheCodesOfAllThreePlaces()
        {
            // Codes 0 to 2 must be found; codes 3 and 4 must not.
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
                // A value named ProductCode counts in the first two roots, but not below
                // Uninstall.
                key.SetValue("ProductCode", codes[4]);
            }

            var found = InventoryBase.ReadProductsFromRegistry();

            // Subset, not Equal: the registry may hold other products as well.
            Assert.Subset(new System.Collections.Generic.HashSet<string>(found), new System.Collections.Generic.HashSet<string>(codes.Take(3)));
            Assert.DoesNotContain(codes[3], found);
            Assert.DoesNotContain(codes[4], found);
        }
    }
}
