namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    public class OpFile
    {
    }
}
