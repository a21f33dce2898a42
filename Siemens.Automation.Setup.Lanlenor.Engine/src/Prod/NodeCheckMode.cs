/*
 * Check states for a node: plain, indeterminate and radio forms, each paired with a Locked
 * variant.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public enum NodeCheckMode : int
    {
        /// <summary>
        /// Zero, so it is the default of an unset field.
        /// </summary>
        Unknown,
        Unchecked,
        UncheckedLocked,
        Checked,
        CheckedLocked,
        Indeterminate,
        IndeterminateLocked,
        CheckedRadio,
        CheckedRadioLocked,
        UncheckedRadio,
        UncheckedRadioLocked
    }
}
