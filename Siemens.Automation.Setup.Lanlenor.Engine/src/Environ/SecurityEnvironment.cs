using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.PlugIn;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    /// <summary>
    /// The machine's security configuration as SeCon (Security Controller) handles it: writes SeCon's OP files,
    /// finds the SeCon program, and has SeCon save the current firewall settings.
    /// </summary>
    public class SecurityEnvironment : MessageSender
    {
        #region constants
        /// <summary>File name of the SeCon program.</summary>
        public const string s_SeconExeName = "SeCon.exe";
        #endregion

        #region public methods

        /// <summary>
        /// Writes an OP file for SeCon to the temp folder: the session ([GENERAL]) and, if given, the product with its
        /// security entries ([PRODUCT1]).
        /// </summary>
        /// <param name="product">the product whose security descriptions SeCon applies, or null</param>
        /// <param name="installationMoment">1 after, 0 before the product's installation</param>
        /// <param name="saveCurrentFirewall">1 to have SeCon save the current firewall, negative to leave the value out</param>
        /// <returns>the OP file's path, or null if it could not be written</returns>
        public string CreateSeconOpFile(SeconProduct product, int installationMoment, int saveCurrentFirewall)
        {
            SetContext("CreateSeconOpFile()");
            SeconOpFile opFile = new SeconOpFile();

            PropertyList globals = GlobalProperties.GetInstance();
            opFile.WriteValue(SeconOpFile.Definition.General.SessionId, globals.GetPropertyValue(WellKnownProperty.LanlenorSessionID.FriendlyName));
            // Without a Lanlenor environment, both the resource path and the language pack path
            // are written as empty strings rather than left out.
            string resources = Installer.LanlenorEnvironment != null ? Installer.LanlenorEnvironment.ResourcesDir : string.Empty;
            opFile.WriteValue(SeconOpFile.Definition.General.ResourcePath, resources);
            opFile.WriteValue(SeconOpFile.Definition.General.LanguagePackPath, resources);
            // Invariant culture keeps the numbers free of locale formatting, because SeCon reads
            // them from the file.
            opFile.WriteValue(SeconOpFile.Definition.General.SetupLanguage, Installer.SetupLanguageId.ToString(CultureInfo.InvariantCulture));
            opFile.WriteValue(SeconOpFile.Definition.General.InstallationMoment, installationMoment.ToString(CultureInfo.InvariantCulture));
            opFile.WriteValue(SeconOpFile.Definition.General.LogfilePath, Path.GetTempPath());
            // A negative value leaves the SaveCurrentFirewall key out of [GENERAL] entirely, so
            // zero and negative are not the same.
            if (saveCurrentFirewall >= 0)
            {
                opFile.WriteValue(SeconOpFile.Definition.General.SaveCurrentFirewall, saveCurrentFirewall.ToString(CultureInfo.InvariantCulture));
            }

            if (product != null)
            {
                const string section = "PRODUCT1";
                opFile.WriteValue(section, "UpgradeCode", product.UpgradeCode ?? string.Empty);
                opFile.WriteValue(section, "Anchor", product.Anchor ?? string.Empty);
                opFile.WriteValue(section, "InstallDir", product.InstallDir != null ? product.InstallDir.Value : string.Empty);
                opFile.WriteValue(section, "CommonDir", product.CommonDir != null ? product.CommonDir.Value : string.Empty);
                opFile.WriteValue(section, "Supports64Bit", product.Supports64Bit ? "1" : "0");
                // Entry keys are numbered from 1 in list order. For example, two entries give
                // SecurityXML1, InstallDir1, CommonDir1, then SecurityXML2, InstallDir2,
                // CommonDir2.
                int number = 1;
                foreach (SeconEntry entry in product.SeconEntries)
                {
                    opFile.WriteValue(section, "SecurityXML" + number, entry.SecurityXml ?? string.Empty);
                    opFile.WriteValue(section, "InstallDir" + number, entry.InstallDir ?? string.Empty);
                    opFile.WriteValue(section, "CommonDir" + number, entry.CommonDir ?? string.Empty);
                    number++;
                }
            }

            // The "N" format gives 32 hex digits with no hyphens, so every call writes its own
            // file and never overwrites an earlier OP file.
            string path = Path.Combine(Path.GetTempPath(), "SeCon_" + Guid.NewGuid().ToString("N") + ".op");
            string result = null;
            if (opFile.WriteFile(path))
            {
                RaiseLogMessage(LogMessageSeverity.Debug, "SeCon OP file written: " + path);
                result = path;
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Error, "SeCon OP file could not be written: " + path);
            }

            // The context is restored on both the success and failure paths before returning.
            RestoreContext();
            return result;
        }

        /// <summary>
        /// The SeCon program delivered with the products: the first SeCon.exe found in a product's common or install
        /// directory, its SPF folder, or the setup's resources; null if there is none.
        /// </summary>
        public string GetSeconExePath(List<SeconProduct> products)
        {
            // The order of this list is the search priority: each product's entry directories,
            // then its common, install and work directory, and the resources folder last.
            List<string> folders = new List<string>();
            // The list itself must not be null, but null products in it are skipped.
            foreach (SeconProduct product in products)
            {
                if (product == null)
                {
                    continue;
                }
                if (product.SeconEntries != null)
                {
                    foreach (SeconEntry entry in product.SeconEntries)
                    {
                        folders.Add(entry.CommonDir);
                        folders.Add(entry.InstallDir);
                    }
                }
                folders.Add(product.CommonDir != null ? product.CommonDir.Value : null);
                folders.Add(product.InstallDir != null ? product.InstallDir.Value : null);
                folders.Add(product.WorkDirectory);
            }
            if (Installer.LanlenorEnvironment != null)
            {
                folders.Add(Installer.LanlenorEnvironment.ResourcesDir);
            }

            foreach (string folder in folders)
            {
                // Null or empty folders, such as an unset product directory, are skipped instead
                // of being combined into a relative path.
                if (!string.IsNullOrEmpty(folder))
                {
                    string candidate = Path.Combine(folder, s_SeconExeName);
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Has SeCon save the current firewall settings (before the products change them).
        /// True if no product of the bundle needs SeCon, or SeCon succeeded.
        /// </summary>
        public bool SeconSaveCurrentFirewall()
        {
            SetContext("SeconSaveCurrentFirewall()");
            bool result = true;

            List<SeconProduct> products = new List<SeconProduct>();
            // The call waits as long as the slowest product allows. For example, timeouts of 60
            // and 120 give 120.
            int timeout = 0;
            if (Installer.ProductEnvironment != null && Installer.ProductEnvironment.SetupUnits != null)
            {
                foreach (InstallableItem item in Installer.ProductEnvironment.SetupUnits)
                {
                    // Items that are not bundle setup units can never contribute a SeCon product.
                    SetupUnitFromBundle unit = item as SetupUnitFromBundle;
                    if (unit != null && unit.SeconProduct != null && unit.SeconProduct.NeedsSeconActivity)
                    {
                        products.Add(unit.SeconProduct);
                        timeout = Math.Max(timeout, unit.SeconProduct.Timeout);
                    }
                }
            }

            // With no product needing SeCon, nothing is run and the method reports success.
            if (products.Count == 0)
            {
                RaiseLogMessage("No product needs SeCon: the firewall is not saved.");
            }
            else
            {
                string seconExe = GetSeconExePath(products);
                // The OP file is written only once SeCon.exe is found. It carries no product,
                // moment 0 (before installation) and SaveCurrentFirewall=1.
                string opFile = seconExe == null ? null : CreateSeconOpFile(null, 0, 1);
                if (seconExe == null || opFile == null)
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "SeCon cannot save the firewall: " + (seconExe == null ? s_SeconExeName + " not found" : "no OP file"));
                    result = false;
                }
                else
                {
                    // SeconExe is set up through shared properties, so the file name and working
                    // directory must be set before each call.
                    SeconExe.ProcessProperties.FileName = seconExe;
                    SeconExe.ProcessProperties.WorkingDirectory = Path.GetDirectoryName(seconExe);
                    int ret = SeconExe.CallFunction(SeconExe.FunctionName.ReturnFeatures, opFile, timeout);
                    RaiseLogMessage("SeCon's return value: " + ret);
                    // Only a return value of 0 counts as success.
                    result = ret == 0;
                }
            }

            RestoreContext();
            return result;
        }

        #endregion
    }
}
