// Stand-in for Siemens.Automation.Setup.Core.Tools.Setup.MsiPatch of the maker's library (not served anywhere).
namespace Siemens.Automation.Setup.Core.Tools.Setup
{
    /// <summary>
    /// The data of a patch package as MsiExtractPatchXMLData gives it: its code and the products it targets.
    /// </summary>
    public class MsiPatch
    {
        /// <summary>Creates the patch data.</summary>
        public MsiPatch(string patchGuid, string[] targetProductCode)
        {
            PatchGUID = patchGuid;
            TargetProductCode = targetProductCode;
        }

        /// <summary>The patch code.</summary>
        public string PatchGUID { get; private set; }

        /// <summary>Product codes of the products the patch applies to.</summary>
        public string[] TargetProductCode { get; private set; }
    }
}
