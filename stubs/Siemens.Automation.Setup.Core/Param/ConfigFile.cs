// Stand-in for Siemens.Automation.Setup.Core.Param.ConfigFile of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Param
{
    public class ConfigFile : MessageSender
    {
        protected virtual bool IsDynamicSection(string sectionName) { return false; }
        public virtual bool LoadFile(string path) { return false; }
    }
}
