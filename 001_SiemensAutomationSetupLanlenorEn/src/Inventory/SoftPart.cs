namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    public class SoftPart
    {
    }
}
