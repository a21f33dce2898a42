namespace Siemens.Automation.Setup.Lanlenor.Engine.AddOn
{
    public class AddOnNotifier
    {
    }
}
