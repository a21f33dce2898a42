namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result
{
    public class InstallResultClassicProduct
    {
    }
}
