// Stand-in for Siemens.Automation.Setup.Core.Tools.Setup.FileSizeFormatProvider of the maker's library (not served anywhere).
namespace Siemens.Automation.Setup.Core.Tools.Setup
{
    public class FileSizeFormatProvider
    {
    }
}
