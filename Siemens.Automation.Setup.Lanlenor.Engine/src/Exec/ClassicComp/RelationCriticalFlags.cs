/*
 * Bit flags for a relation's critical marking; there is no zero member, and 3 means Critical and
 * NeedGCAfter together.
 */
using System;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    #region enums

    /// <summary>
    /// This bundle item's critical flag
    /// </summary>
    [Flags]
    public enum RelationCriticalFlags
    {
        Critical = 1,
        NeedGCAfter = 2,
    }
    #endregion
}
