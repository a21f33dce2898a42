// Stand-in for Siemens.Automation.Setup.Core.Param.IIniFile of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Param
{
    public interface IIniFile
    {
    }
}
