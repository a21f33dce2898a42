// Stand-in for Siemens.Automation.Setup.Core.Tools.Setup.MsiPatch of the maker's library (not served anywhere).
namespace Siemens.Automation.Setup.Core.Tools.Setup
{
    public class MsiPatch
    {
    }
}
