// Stand-in for Siemens.Automation.Setup.Core.INamedElement of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// An element that can be kept in a <see cref="NamedElements{T}"/> collection.
    /// </summary>
    public interface INamedElement
    {
        /// <summary>The name the element is found by.</summary>
        string Name { get; }
    }
}
