namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.PlugIn
{
    public class SeconExe
    {
    }
}
