// Stand-in for Siemens.Automation.Setup.Core.Param.IniFile of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Param
{
    public class IniFile : MessageSender
    {
        public virtual bool LoadFile(string path) { return false; }
        public virtual bool WriteFile(string path) { return false; }
    }
}
