/*
 * Target presence of an item: absent, advertised or installed locally.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public enum SelectionState
    {
        Absent,
        Advertise,
        Local
    }
}
