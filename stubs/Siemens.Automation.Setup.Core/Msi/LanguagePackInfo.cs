// Stand-in for Siemens.Automation.Setup.Core.Msi.LanguagePackInfo of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// An installed language pack: an installed product whose recorded properties mark it as language pack
    /// (ADS_SETUPTYPE=LANGPACK, IS_LANGUAGEPACK=YES or LANGUAGEPACK=YES); its language is INST_LANG,
    /// INST_DEFAULT_LANG or ProductLanguage.
    /// </summary>
    public class LanguagePackInfo
    {
        #region Properties

        /// <summary>Language id (LCID digits).</summary>
        public string LanguageId { get; private set; }

        /// <summary>English name of the language.</summary>
        public string LanguageName { get; private set; }

        /// <summary>The LCID as string.</summary>
        public string LanguageLcidString { get; private set; }

        /// <summary>ProductVersion of the language pack.</summary>
        public string Version { get; private set; }

        /// <summary>EditionKey of the language pack ("" if none).</summary>
        public string EditionMain { get; private set; }

        /// <summary>Per edition main the language packs found by the last GetLanguagePackInfo().</summary>
        public List<EditionMainLpMapping> EditionMainLpMapping { get; private set; }

        #endregion

        #region Methods

        /// <summary>Finds the installed language packs: language id to the newest one; fills EditionMainLpMapping.</summary>
        public Dictionary<string, LanguagePackInfo> GetLanguagePackInfo()
        {
            Dictionary<string, LanguagePackInfo> result = new Dictionary<string, LanguagePackInfo>(StringComparer.OrdinalIgnoreCase);
            EditionMainLpMapping = new List<EditionMainLpMapping>();
            foreach (string productCode in MsiProductStore.GetProducts())
            {
                Dictionary<string, string> p = MsiProductStore.GetProperties(productCode);
                if (!IsYes(p, "ADS_SETUPTYPE", "LANGPACK") && !IsYes(p, "IS_LANGUAGEPACK", "YES") && !IsYes(p, "LANGUAGEPACK", "YES"))
                    continue;
                string lcid = Get(p, "INST_LANG");
                if (lcid.Length == 0)
                    lcid = Get(p, "INST_DEFAULT_LANG");
                if (lcid.Length == 0)
                    lcid = Get(p, "ProductLanguage");
                int id;
                if (!int.TryParse(lcid, out id))
                    continue;
                LanguagePackInfo lp = new LanguagePackInfo
                {
                    LanguageId = lcid,
                    LanguageLcidString = id.ToString(CultureInfo.InvariantCulture),
                    LanguageName = LanguageNameOf(id),
                    Version = Get(p, "ProductVersion"),
                    EditionMain = Get(p, "EditionKey")
                };
                LanguagePackInfo known;
                if (!result.TryGetValue(lcid, out known) || CompareVersions(lp.Version, known.Version) > 0)
                    result[lcid] = lp;
                EditionMainLpMapping mapping = EditionMainLpMapping.Find(m => string.Equals(m.EditionMain, lp.EditionMain, StringComparison.OrdinalIgnoreCase));
                if (mapping == null)
                {
                    mapping = new EditionMainLpMapping(lp.EditionMain);
                    EditionMainLpMapping.Add(mapping);
                }
                string mapped;
                if (!mapping.LanguageInfo.TryGetValue(lcid, out mapped) || CompareVersions(lp.Version, mapped) > 0)
                    mapping.LanguageInfo[lcid] = lp.Version;
            }
            return result;
        }

        private static string Get(Dictionary<string, string> p, string name)
        {
            string v;
            return p.TryGetValue(name, out v) && v != null ? v.Trim() : string.Empty;
        }

        private static bool IsYes(Dictionary<string, string> p, string name, string value)
        {
            return string.Equals(Get(p, name), value, StringComparison.OrdinalIgnoreCase);
        }

        private static string LanguageNameOf(int lcid)
        {
            try
            {
                return CultureInfo.GetCultureInfo(lcid).EnglishName;
            }
            catch (ArgumentException)
            {
                return lcid.ToString(CultureInfo.InvariantCulture);
            }
        }

        private static int CompareVersions(string a, string b)
        {
            System.Version va, vb;
            if (System.Version.TryParse(a, out va) && System.Version.TryParse(b, out vb))
                return va.CompareTo(vb);
            return string.CompareOrdinal(a, b);
        }

        #endregion
    }
}
