// Stand-in for Siemens.Automation.Setup.Core.Tools.OsPlatform of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Tools
{
    public enum OsPlatform
    {
    }
}
