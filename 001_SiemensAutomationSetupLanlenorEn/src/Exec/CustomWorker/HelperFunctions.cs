namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    public static class HelperFunctions
    {
    }
}
