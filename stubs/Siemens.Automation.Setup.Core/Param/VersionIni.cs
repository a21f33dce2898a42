// Stand-in for Siemens.Automation.Setup.Core.Param.VersionIni of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Param
{
    public class VersionIni
    {
    }
}
