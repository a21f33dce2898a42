namespace Siemens.Automation.Setup.Lanlenor.Engine.AddOn
{
    public static class AuthenticodeTools
    {
    }
}
