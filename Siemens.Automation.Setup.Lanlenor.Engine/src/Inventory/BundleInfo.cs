namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    #region Using directives

    using System.Collections.Generic;
    using Siemens.Automation.Setup.Core;
    using Siemens.Automation.Setup.Core.Tools;

    #endregion

    /// <summary>
    /// Provides installed bundle metadata
    /// </summary>
    public class BundleInfo
    {
        #region #### Public Properties ####

        /// <summary>
        /// Gets or sets the Bundle's Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Bundle's Title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the Bundle's Release number
        /// </summary>
        public CVersion Release { get; set; }

        /// <summary>
        /// Gets or sets the location where the Bundle has been last installed
        /// </summary>
        public string LastInstallPath { get; set; }

        /// <summary>
        /// Gets or sets the installed language pool for the Bundle
        /// </summary>
        public string SetupLanguages { get; set; }

        /// <summary>
        /// Gets or sets the Products list
        /// </summary>
        public List<string> Products { get; set; }

        #endregion
  
        /// <summary>
        /// Initializes this instance
        /// </summary>
        /// <param name="bundleRegKey">The registry key for a bundle</param>
        public void Initialize(string bundleRegKey)
        {
            // All properties are cleared first so that reusing an instance never keeps values from
            // an earlier key; if the key is absent they all stay null.
            this.Name = null;
            this.Title = null;
            this.Release = null;
            this.LastInstallPath = null;
            this.SetupLanguages = null;
            this.Products = null;

            // When the key is missing, Products stays null rather than an empty list, so callers
            // can tell "not installed" from "installed with no products".
            if (RegistryEx.KeyExists(bundleRegKey))
            {
                // Name comes from the key path itself, not from a registry value.
                Name = InventoryHelper.GetLastPartOfPath(bundleRegKey);
                // Missing string values become empty strings, while a missing Release stays null.
                Title = RegistryEx.GetValue<string>(General.CombinePath(bundleRegKey, "Title"), string.Empty);
                LastInstallPath = RegistryEx.GetValue<string>(General.CombinePath(bundleRegKey, "LastInstallPath"), string.Empty);
                SetupLanguages = RegistryEx.GetValue<string>(General.CombinePath(bundleRegKey, "SetupLanguages"), string.Empty);
                Release = RegistryEx.GetValue<CVersion>(General.CombinePath(bundleRegKey, "Release"), null);

                // Get the SEPROs installed with this bundle
                Products = new List<string>();

                // Each subkey under Products is one product and becomes one SEPRO id built from
                // its EditionMain value and the subkey name.
                List<string> productSubKeys = RegistryEx.GetSubKeyNames(General.CombinePath(bundleRegKey, "Products"));
                foreach (string productSubKey in productSubKeys)
                {
                    string @edition = RegistryEx.GetValue<string>(General.CombinePath(bundleRegKey, @"Products\" + productSubKey + @"\EditionMain"), string.Empty);
                    Products.Add(SoftPart.GetUniqueId(SoftPartType.SEPRO, @edition, productSubKey));
                }
            }
        }
    }
}
