namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    public class ExecutionManager
    {
    }
}
