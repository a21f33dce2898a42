using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    /// <summary>
    /// The 64-bit methods take a hive handle plus a key name relative to it. The 32-bit methods
    /// take one full path string, which in the examples is the Wow6432Node form of the key. Pass
    /// each path in the form that its method expects.
    /// </summary>
    public interface IRegistryAdapter
    {
        /// <summary>
        /// Get the instances of a 64bit ClassicProduct. 
        /// For example: this will enumerate the instances in path:
        /// HLKM\Software\Siemens\Automation\Portal\14.0\Instances
        /// </summary>
        List<string> Get64BitRegSubKeys(UIntPtr inHive, string inKeyName, RegistryAdapter.RegSAM in32or64key);
        /// <summary>
        /// Returns the proper register subkeys for pp 32 bit applications
        /// For example: this will enumerate the instances in path:
        /// HLKM\Software\Wow6432Node\Siemens\Automation\Portal\14.0\Instances
        /// </summary>
        List<string> Get32BitRegSubKeys(string regPath);

        /// <summary>
        /// Returns a 32 bit register value 
        /// Use it for 32 bit installed application
        /// </summary>
        /// <param name="regPath">full register path</param>
        /// <param name="propertyName">name of the register property</param>
        string GetRegKey32(string regPath, string propertyName);

        /// <summary>
        /// Returns a 64 bit register value
        /// </summary>
        /// <param name="inHive">HKLM or HKCU</param>
        /// <param name="inKeyName">full register path: for example: Software\Siemens...</param>
        /// <param name="inPropertyName">name of the register property</param>
        string GetRegKey64(UIntPtr inHive, string inKeyName, string inPropertyName);
    }
}
