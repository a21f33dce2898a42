// Stand-in for Siemens.Automation.Setup.Core.NamedElements of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    public class NamedElements<T> where T : INamedElement
    {
        public virtual bool Contains(T item) { return false; }
        public virtual bool Contains(string name) { return false; }
        public virtual T Get(string name) { return default(T); }
        public virtual T this[string name] { get { return Get(name); } }
    }
}
