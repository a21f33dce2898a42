// Stand-in for Siemens.Automation.Setup.Core.Msi.MsiPatchInfo of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Tools.Setup;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// What a patch package (.msp) says about itself: its summary information (patch code in the revision number,
    /// target products in the template, transforms in the last author) and its MsiPatchMetadata table.
    /// </summary>
    public class MsiPatchInfo
    {
        #region Properties

        /// <summary>The patch code.</summary>
        public string PatchCode { get; private set; }

        /// <summary>Codes of the products the patch targets.</summary>
        public string[] TargetProductCodes { get; private set; }

        /// <summary>The transforms of the patch (";"-separated substorage names).</summary>
        public string Transforms { get; private set; }

        /// <summary>MsiPatchMetadata: property to value (DisplayName, Description, ...).</summary>
        public Dictionary<string, string> Metadata { get; private set; }

        /// <summary>Patch code and targets as MsiExtractPatchXMLData gives them.</summary>
        public MsiPatch MspXmlData
        {
            get { return new MsiPatch(PatchCode, TargetProductCodes); }
        }

        #endregion

        #region Methods

        /// <summary>Reads the patch information; failed with the reason if the file cannot be read.</summary>
        public static OperationResult<MsiPatchInfo> GetInfo(string mspPath)
        {
            try
            {
                return new OperationResult<MsiPatchInfo>(Read(mspPath));
            }
            catch (Exception ex)
            {
                return new OperationResult<MsiPatchInfo>(null, ex.Message);
            }
        }

        /// <summary>Reads the patch information (throws if the file is no patch).</summary>
        internal static MsiPatchInfo Read(string mspPath)
        {
            MsiPatchInfo info = new MsiPatchInfo { Metadata = new Dictionary<string, string>(StringComparer.Ordinal) };
            using (Database db = new Database(mspPath, OpenDatabase.ReadOnly | OpenDatabase.PatchFile))
            {
                using (SummaryInformation si = new SummaryInformation(db))
                {
                    List<string> codes = new List<string>();
                    string rev = si.GetString(PropertyId.PID_REVNUMBER);
                    for (int pos = 0; pos + 38 <= rev.Length; pos += 38)
                        codes.Add(rev.Substring(pos, 38));
                    if (codes.Count == 0 || MsiProductStore.Normalize(codes[0]) == null)
                        throw MsiH.Fail(MSIERROR.ERROR_PATCH_PACKAGE_INVALID, "No patch code in the revision number of " + mspPath);
                    info.PatchCode = MsiProductStore.Normalize(codes[0]);
                    info.TargetProductCodes = si.GetString(PropertyId.PID_TEMPLATE).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    info.Transforms = si.GetString(PropertyId.PID_LASTAUTHOR);
                }
                if (db.TableExists("MsiPatchMetadata"))
                {
                    using (View view = db.OpenExecuteView("SELECT `Property`, `Value` FROM `MsiPatchMetadata`"))
                    {
                        Record r;
                        while (view.Fetch(out r))
                        {
                            info.Metadata[r.GetString(1)] = r.GetString(2);
                            r.Close();
                        }
                    }
                }
            }
            return info;
        }

        #endregion
    }
}
