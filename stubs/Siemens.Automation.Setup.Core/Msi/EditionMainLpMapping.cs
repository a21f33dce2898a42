// Stand-in for Siemens.Automation.Setup.Core.Msi.EditionMainLpMapping of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>The language packs installed for one edition main: language id to version.</summary>
    public class EditionMainLpMapping
    {
        /// <summary>Creates an empty mapping for the edition main.</summary>
        public EditionMainLpMapping(string editionMain)
        {
            EditionMain = editionMain;
            LanguageInfo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The edition main (EditionKey of the language packs).</summary>
        public string EditionMain { get; private set; }

        /// <summary>Language id (LCID digits) to version of the installed language pack.</summary>
        public Dictionary<string, string> LanguageInfo { get; private set; }
    }
}
