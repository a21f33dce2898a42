using System;
using System.Collections.Generic;
using System.Globalization;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    /// <summary>
    /// Represents a language a product may be installed or currently is installed.
    /// </summary>
    /// <remarks>
    /// By its very nature, this entity immediately defines itself as global since languages
    /// are not associated with products. Any change on this entity's state shall be reflected
    /// on any other product.
    /// </remarks>
    public class ProductLanguage : InstallableItem
    {
        #region Own Attributes
        /// <summary>
        /// Numeric culture id taken from the digits of the raw id. It stays 0 when the raw id has
        /// no digits or they do not fit an int.
        /// </summary>
        int m_Id;
        bool m_MustBeInstalled;
        CultureInfo m_CultureInfo;
        /// <summary>
        /// Non-digit characters of the raw id. Languages with the same non-empty group
        /// (case-insensitive) exclude each other: adding one removes the others.
        /// </summary>
        string m_ToggleGroup;
        #endregion

        #region Own properties
        public string ToggleGroup
        {
            get
            {
                return m_ToggleGroup;
            }
        }

        /// <summary>
        /// Inititalize a product language object.
        /// </summary>
        /// <param name="id">Must be a valid language ID as defined by MS and must be handled by upstream .NET.</param>
        public ProductLanguage(string id)
        {
            // The raw id is split into digits and the rest, e.g. "1033X" gives Id 1033 and toggle
            // group "X". IsValidLanguageId checks the conditions this constructor needs for
            // GetCultureInfo to succeed.
            string digits;
            string chars;
            ParseLanguageId(id, out digits, out chars);
            int.TryParse(digits, out m_Id);
            m_ToggleGroup = chars;
            m_CultureInfo = CultureInfo.GetCultureInfo(m_Id);
        }

        /// <summary>
        /// A raw id is valid only when its digits form a positive int and the framework knows a
        /// culture with that id. The non-digit part is never checked.
        /// </summary>
        public static bool IsValidLanguageId(string rawValue)
        {
            bool retVal = false;
            string digits;
            string chars;
            ParseLanguageId(rawValue, out digits, out chars);
            int id;
            if (int.TryParse(digits, out id) && id > 0)
            {
                try
                {
                    // GetCultureInfo throws ArgumentException (CultureNotFoundException derives
                    // from it) for unknown ids. The culture is only probed here, not kept.
                    CultureInfo ci = CultureInfo.GetCultureInfo(id);
                    retVal = true;
                }
                catch (ArgumentException)
                {
                    // nada
                }
            }
            return retVal;
        }

        /// <summary>
        /// Each character goes by char.IsDigit. Digits join in their order, and everything else
        /// joins into chars, so interleaved input merges: "10a33" gives "1033" and "a". Null or
        /// empty input yields two empty strings.
        /// </summary>
        private static void ParseLanguageId(string rawValue, out string digits, out string chars)
        {
            digits = string.Empty;
            chars = string.Empty;
            if (!string.IsNullOrEmpty(rawValue))
            {
                string source = rawValue;
                for (int i = 0; i < source.Length; i++)
                {
                    char character = source[i];
                    if (char.IsDigit(character))
                        digits += character.ToString();
                    else
                        chars += character.ToString();
                }
            }
        }

        public bool MustBeInstalled
        {
            get
            {
                return m_MustBeInstalled;
            }
        }

        /// <summary>
        /// Checks whether a language is installed.
        /// </summary>
        /// <returns>False even if the product has been installed but has no matching installed and supported language.</returns>
        /// <remarks>This should be better merged into the InstallState property.</remarks>
        public bool IsInstalled()
        {
            // Every state except the three listed counts as installed, so a new InstallState value
            // counts as installed unless it is added here.
            InstallState state = this.InstallState;
            return state != InstallState.Unknown && state != InstallState.InstallationPending && state != InstallState.AbsentInCache;
        }

        /// <summary>
        /// Checks if a language would be installed following current changes.
        /// </summary>
        /// <returns>False even if the product would be installed but has no matching installed and supported language.</returns>
        /// <remarks>This should be better merged into the SelectionState property.</remarks>
        public bool IntendsToBeInstalled()
        {
            // False when removal is requested. Otherwise true if the language is present or any
            // add/reinstall action is pending: Absent with no action gives false, and Local with
            // no action gives true.
            return this.Action != SelectionAction.Remove &&
                (this.State != SelectionState.Absent ||
                    this.Action != SelectionAction.Unknown);
        }

        public string NativeName
        {
            get
            {
                return m_CultureInfo.NativeName;
            }
        }

        public string EnglishName
        {
            get
            {
                return m_CultureInfo.EnglishName;
            }
        }

        public int Id
        {
            get
            {
                return m_Id;
            }
        }

        #endregion

        #region IInstallableEntity Implementation
        /// <summary>
        /// Implements IInstallableEntity.
        /// Allows a language installation only if the product is installed (if present in pre-requisites), falls back to probing for pre-requisites and do not allow untoggling any other language of its group.
        /// </summary>
        protected override bool GetIsLockedInternal()
        {
            // If there is some other product language to toggle, disallow unintstalling. This has to be done before the release flow switch language.
            if (string.IsNullOrEmpty(this.ToggleGroup) == false)
            {
                // Locked while another language of the same toggle group is not Absent. This
                // language can then only change through a sibling's AddLocal, which removes it.
                foreach (ProductLanguage otherProductLanguage in Installer.ProductLanguages)
                {
                    if (otherProductLanguage.Id != this.Id &&
                        string.Compare(otherProductLanguage.ToggleGroup, this.ToggleGroup, System.StringComparison.OrdinalIgnoreCase) == 0 &&
                        otherProductLanguage.State != SelectionState.Absent)
                    {
                        return true;
                    }
                }
            }

            // Containers without an edition main package count as cached. With no containers at
            // all the loop leaves this true, so the language is locked.
            bool allPackagesAreInCache = true;
            foreach (Product product in this.Containers)
            {
                if (product.EditionMainPackage != null && product.EditionMainPackage.IsFromMsiCache == false)
                {
                    allPackagesAreInCache = false;
                    break;
                }
            }

            if (allPackagesAreInCache)
                return true; // cache mode

            // Outside cache mode, only mandatory languages are locked.
            return this.MustBeInstalled; // lock and don't even present (in XP).
        }

        public override ReasonDetails SetRequest(SelectionAction request)
        {
            // A mandatory language that would not be installed is forced to AddLocal whatever was
            // asked, and the lock check is skipped for it. Otherwise a locked language refuses any
            // request before touching siblings.
            if (this.MustBeInstalled == true && this.IntendsToBeInstalled() == false)
                request = SelectionAction.AddLocal; //support the RESET button in FrontEnd

            else if (this.IsLocked == true)
                return new ReasonDetails(Reason.Unknown, this);

            #region Toggle other languages (globally, for the same multiple or single product)
            // Installer.ProductLanguages is global, so adding a language removes the other members
            // of its group for every product. The nested Remove calls do not toggle further,
            // because only AddLocal toggles.
            if (request == SelectionAction.AddLocal && string.IsNullOrEmpty(this.ToggleGroup) == false)
            {
                foreach (ProductLanguage otherProductLanguage in Installer.ProductLanguages)
                {
                    if (otherProductLanguage.Id != this.Id &&
                        string.Compare(otherProductLanguage.ToggleGroup, this.ToggleGroup, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        otherProductLanguage.SetRequest(SelectionAction.Remove);
                    }
                }
            }
            #endregion

            return base.SetRequest(request);
        }
        #endregion

        #region InstallableItem Implementation
        /// <summary>
        /// Refreshes the InstallState by checking the appropriate registry key's value for all container products' localization root registry entry.
        /// Modifies the Request property to reflect that a forced installation of MustBeInstalled languages.
        /// </summary>
        public override void RefreshInstallState()
        {
            #region Refresh state of this language
            // The mandatory flag is cleared and rebuilt from the containers on every refresh. A
            // product that drops the language from its must-list releases it.
            SetContext("RefreshInstallState()");
            RaiseLogMessage(LogMessageSeverity.Debug, string.Format("Refreshing install state of the product language: {0} - {1}", Id, EnglishName));

            // Re set mustBeInstalled refresh each time this engine instance's Refresh() is called. Let each product do its part first.
            m_MustBeInstalled = false;

            VersionAvailable = null;
            VersionInstalled = null;

            // The version fields hold product counts: with 3 container products and the registry
            // value found for 2, VersionAvailable is "3" and VersionInstalled is "2". A count of 0
            // leaves the field null.
            int countNoOfProductsTheseLanguagesCanBeInstalledFor = Containers.Count;
            int countInstalledForInNumberOfProducts = 0;

            if (Installer.CommandLine.RecordMode == false)
            {
                // Iterate over ALL the products instead of the filtered ones. Note that the languages themselves may be hidden due to missing prereqs. Don't count on a hidden language to not be installed.
                foreach (Product loopProduct in this.Containers)
                {
                    // Registry access follows each product's bitness and is reset to the 32-bit
                    // view after each product.
                    RegistryEx.Is64Mode = loopProduct.Is64Bit;
                    string mustLanguages = loopProduct.GetPropertyValue(WellKnownProductProperty.ProductLanguagesMust, string.Empty);
                    // The must-list is searched as plain text for the decimal id.
                    if (string.IsNullOrEmpty(mustLanguages) == false && mustLanguages.Contains(m_Id.ToString()))
                        m_MustBeInstalled = true;

                    // Fetch start registry key
                    string rootKey = loopProduct.GetPropertyValue(WellKnownProductProperty.ProductLanguagesRegKey, string.Empty);

                    // If we did not set ProductLanguagesRegKey then fall back to EditionMain
                    if (string.IsNullOrEmpty(rootKey))
                        rootKey = General.CombinePath(loopProduct.EditionKeyRegKey, "EditionMain\\InstalledLanguages");

                    // Append our language registry key (make sure the key starts with the root key for resolving)
                    rootKey = General.CombinePath(rootKey, ("Lang_" + this.Id.ToString()));

                    // A key without the HKLM root name is prefixed with it, so
                    // "Software\...\Lang_1033" is looked up under HKLM.
                    string hklmKeyName = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HKLM);
                    if (!rootKey.StartsWith(hklmKeyName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        rootKey = General.CombinePath(hklmKeyName, rootKey);
                    }

                    // Query registry value and compare version to our comparer value
                    if (RegistryEx.ValueExists(rootKey))
                    {
                        RaiseLogMessage(LogMessageSeverity.Debug, string.Format("ProductLanguage {0} is installed for the product {1}", Id, loopProduct.ProductName));
                        countInstalledForInNumberOfProducts++;
                    }
                    RegistryEx.Is64Mode = false;
                }
            }
            else
            {
                // Iterate over ALL the products instead of the filtered ones. Note that the languages themselves may be hidden due to missing prereqs. Don't count on a hidden language to not be installed.
                foreach (Product loopProduct in this.Containers)
                {
                    // In RECORD mode only the mandatory flag is rebuilt. The registry is not read,
                    // so VersionInstalled stays null.
                    string mustLanguages = loopProduct.GetPropertyValue(WellKnownProductProperty.ProductLanguagesMust, string.Empty);
                    if (string.IsNullOrEmpty(mustLanguages) == false && mustLanguages.Contains(m_Id.ToString()))
                        m_MustBeInstalled = true;
                }
                RaiseLogMessage("Product languages check skipped due to RECORD mode");
            }

            // munch local variables up into the states
            if (countNoOfProductsTheseLanguagesCanBeInstalledFor > 0)
            {
                VersionAvailable = new CVersion(countNoOfProductsTheseLanguagesCanBeInstalledFor.ToString());
            }
            if (countInstalledForInNumberOfProducts > 0)
            {
                VersionInstalled = new CVersion(countInstalledForInNumberOfProducts.ToString());
            }
            // Re-applying the current request forces a newly mandatory language to AddLocal and
            // removes the other languages of its toggle group.
            this.SetRequest(this.Request);
            RaiseLogMessage(LogMessageSeverity.Debug, string.Format("Product language's state refreshed. {0} of {1} products have this language installed", countInstalledForInNumberOfProducts, countNoOfProductsTheseLanguagesCanBeInstalledFor));
            RaiseLogMessage(LogMessageSeverity.Debug, "New state of product language: " + ToString());
            base.RestoreContext();
            #endregion
        }

        #region ToString, Name
        /// <summary>
        /// The toggle group is written directly after the id, e.g. "1033X - English ...".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}{6} - {1}; State: {2}; Request: {3}; Action: {4}; Mandatory: {5}",
                m_Id, this.EnglishName, this.State, this.Request, this.Action, this.MustBeInstalled, m_ToggleGroup);
        }
        /// <summary>
        /// The name is the numeric id only, so languages that differ only in toggle group share a
        /// name.
        /// </summary>
        protected override string GetName()
        {
            return m_Id.ToString();
        }
        #endregion ToString, Name

        #endregion InstallableItem Implementation

        #region InstallableEntity Overrides
        public override ReasonDetails ConfirmStateChange(SelectionAction action)
        {
            // Mandatory languages refuse removal before the base rules are consulted.
            if (action == SelectionAction.Remove && this.MustBeInstalled)
                return new ReasonDetails(StateChangeForbiddenReason.NotUninstallable, "This language must be always installed");

            return base.ConfirmStateChange(action);
        }

        #endregion InstallableEntity Overrides
    }
}
