namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public enum SelectionAction
    {
        Null,
        AddLocal,
        Reinstall,
        Remove
    }
}
