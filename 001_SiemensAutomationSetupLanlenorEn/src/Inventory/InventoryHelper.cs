namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    public static class InventoryHelper
    {
    }
}
