using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	/// <summary>
	/// A bundle unit bound to one language id for the MSI install language.
	/// </summary>
	public class SetupUnitLanguagePack : SetupUnitFromBundle
	{
        public string LanguageIDString
        {
            get;
            set;
        }

		/// <summary>
		/// Reads all available information from given bundle-spf-file
		/// + language-id specifier
		/// </summary>
		/// <param name="spfFile">The bundle-spf-file to base on</param>
        /// <param name="strLCID">The language id specifier for MSI H.install_language</param>
		/// <returns>Flag if the intialization was successful</returns>
		public bool Initialize(SpfFile spfFile, string strLCID)
        {
            // Stored before base initialization so the id is already set while the SPF file is
            // read. It stays set even when that initialization returns false.
            LanguageIDString = strLCID;

			return base.Initialize(spfFile);
        }

	}
}
