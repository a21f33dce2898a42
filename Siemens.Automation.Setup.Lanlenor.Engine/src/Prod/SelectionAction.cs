/*
 * Action chosen for a selected item.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public enum SelectionAction
    {
        /// <summary>
        /// Unknown is an alias of Null, so both equal zero and compare equal.
        /// </summary>
        Null, Unknown = Null,
        AddLocal,
        Reinstall,
        Remove
    }
}
