using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems
{
    #region enums

    /// <summary>
    /// Result of the evaluation of a condition.
    /// </summary>
    public enum ConditionReturnValue
    {
        False = 0,
        True  = 1,
        None  = 2,
        Error = 3
    }

    /// <summary>
    /// Kinds of conditions.
    /// </summary>
    public enum ConditionType
    {
        OS          = 0,
        HARDWARE    = 1,
        ODBC        = 2,
        DOTNETFRAME = 3,
        CLASSICPROD = 4,
        EDITION     = 5,
        MSI         = 6,
        MDAC        = 7,
        IEVERSION   = 8,
        CONDITION   = 9,
        CLASSICCOMP = 10, SETUPMETHOD = 11, REGVALUE = 12
    }

    /// <summary>
    /// Critical flag of an item.
    /// </summary>
    [Flags]
    public enum CriticalFlag
    {
        /// <summary>
        /// Values combine as flags; Critical together with NeedGCAfter is 3.
        /// </summary>
        No          = 0,
        Critical    = 1,
        NeedGCAfter = 2
    }

    /// <summary>
    /// Attributes of a feature.
    /// </summary>
    [Flags]
    public enum FeatureAttribute
    {
        /// <summary>
        /// Values mirror the Windows Installer feature attribute bits. FavorLocal is 0, so a flag
        /// test for it is always true; it means no favour bit is set.
        /// </summary>
        FavorLocal           = 0,
        FavorSource          = 1,
        FollowParent         = 2,
        FavorAdvertise       = 4,
        DisallowAdvertise    = 8,
        UIDisallowAbsent     = 16,
        UnsupportedAdvertise = 32
    }

    /// <summary>
    /// Kind of a file or process entry.
    /// </summary>
    public enum FileOrProcessType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is not a named member.
        /// </summary>
        Process   = 1,
        File      = 2,
        FileInUse = 3
    }
    #endregion
}
