using System;
using System.Xml.Serialization;
using Microsoft.Win32;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Msi;

using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	/// <summary>
	/// Factory class to create setup unit instances
	/// </summary>
	public class SetupUnitFactory
	{
		/// <summary>
		/// Pick the matching setup unit from created instance
		/// </summary>
		/// <param name="spf">SPF-instance of parsed file</param>
		/// <returns>Pointer to matching setup unit instance</returns>
		public static SetupUnitFromBundle GetSetupUnit(SpfFile spf)
		{
			// Null spf gives null. A SetupType of "Patch" (case-insensitive) gives SetupUnitPatch,
			// and anything else, including a missing value, gives the plain unit. The unit is
			// returned uninitialized.
			SetupUnitFromBundle retUnit = null;
			if (spf != null)
			{
				string setupType = spf.ReadSectionValue<string>(SpfFile.Definition.General.SetupType, null);

				if (String.Compare(setupType, "Patch", StringComparison.OrdinalIgnoreCase) == 0)
				{
					retUnit = new SetupUnitPatch();
				}
				else
				{
					retUnit = new SetupUnitFromBundle();
				}
			}
			return retUnit;
		}
	}
}
