namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    public class SecurityEnvironment
    {
    }
}
