// Stand-in for Siemens.Automation.Setup.Core.Msi.MsiFileInfo of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Data;
using Siemens.Automation.Setup.Core.Msi.Schema;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// The identity of a package read from its Property and ADS_LANLENOR_Properties tables (MsiDS.ReadFromDatabase):
    /// product code, upgrade code, name, version and the kind of setup unit.
    /// </summary>
    public class MsiFileInfo
    {
        #region Fields

        private readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>(StringComparer.Ordinal);

        #endregion

        #region Construction

        /// <summary>Reads the properties of the data set.</summary>
        public MsiFileInfo(MsiDS properties)
        {
            foreach (string table in new[] { "Property", "ADS_LANLENOR_Properties" })
            {
                DataTable dt = properties.Tables[table];
                if (dt == null || !dt.Columns.Contains("Property") || !dt.Columns.Contains("Value"))
                    continue;
                foreach (DataRow row in dt.Rows)
                    m_Properties[Convert.ToString(row["Property"])] = Convert.ToString(row["Value"]);
            }
            bool isPatch = m_Properties.ContainsKey(MsiDS.PatchCodeProperty);
            string productCode = GetProperty(isPatch ? MsiDS.PatchCodeProperty : "ProductCode");
            ProductCode = string.IsNullOrEmpty(productCode) ? null : new MsiGuid(productCode);
            string upgradeCode = GetProperty("UpgradeCode");
            UpgradeCode = string.IsNullOrEmpty(upgradeCode) ? null : new MsiGuid(upgradeCode);
            ProductName = GetProperty(isPatch ? "DisplayName" : "ProductName");
            string version = GetProperty("ProductVersion");
            Version = string.IsNullOrEmpty(version) ? null : new CVersion(version);
            if (isPatch)
                Type = UnitType.Patch;
            else if (!string.IsNullOrEmpty(GetProperty("ADS_SETUPTYPE")) || HasRows(properties, "ADS_LANLENOR_Properties"))
                Type = UnitType.MainProduct;
            else
                Type = UnitType.Msi;
        }

        #endregion

        #region Properties

        /// <summary>ProductCode (the patch code for a patch).</summary>
        public MsiGuid ProductCode { get; private set; }

        /// <summary>UpgradeCode (null if none).</summary>
        public MsiGuid UpgradeCode { get; private set; }

        /// <summary>ProductName (a patch's DisplayName).</summary>
        public string ProductName { get; private set; }

        /// <summary>ProductVersion (null if none).</summary>
        public CVersion Version { get; private set; }

        /// <summary>Patch for a patch package; MainProduct for a package with LANLENOR data (ADS_SETUPTYPE or ADS_LANLENOR_Properties); Msi otherwise.</summary>
        public UnitType Type { get; private set; }

        #endregion

        #region Methods

        /// <summary>A property value ("" if absent).</summary>
        public string GetProperty(string name)
        {
            string value;
            return m_Properties.TryGetValue(name, out value) ? value : string.Empty;
        }

        private static bool HasRows(DataSet ds, string table)
        {
            return ds.Tables[table] != null && ds.Tables[table].Rows.Count > 0;
        }

        #endregion
    }
}
