namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    public class RegistryAdapter
    {
        public enum RegSAM
        {
        }
    }
}
