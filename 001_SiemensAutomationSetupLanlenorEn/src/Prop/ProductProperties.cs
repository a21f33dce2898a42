namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop
{
    public class ProductProperties
    {
    }
}
