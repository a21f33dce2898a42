namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    public class CitamisWorker
    {
    }
}
