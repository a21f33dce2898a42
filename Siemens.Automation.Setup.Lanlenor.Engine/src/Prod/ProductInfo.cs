/*
 * Holds one product's definition data set, its property lookup chain and the versions known for it
 * from the definition and from the registry. Initialize must run first. It stores the data set,
 * builds the properties and checks mandatory properties. It then extracts the code, versions and
 * registry keys, and evaluates start conditions, recording each failure as a child result.
 * RefreshInstallState later reads the registry under ProductRegKey and overwrites the four version
 * fields, from which InstallState is derived on every read.
 */
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition;
using Rm = Siemens.Automation.Setup.Core.MessageResourceManager.ResourceManager;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    /// <summary>
    /// Class to store information about a product.
    /// </summary>
    public class ProductInfo : MessageSender
    {
        #region Own Attributes
        /// <summary>
        /// Set by Initialize and null before it, so GetPropertyValue and ResolveProperties return
        /// their defaults or raw input until then.
        /// </summary>
        ProductProperties m_Properties;
        bool m_IsInitialized = false;
        string m_ProductCode;
        /// <summary>
        /// Filled from the same ProductVersion property as m_ProductVersion in Initialize, but
        /// RefreshInstallState never changes it.
        /// </summary>
        CVersion m_ProductEditionVersion;
        CVersion m_ProductVersion;
        CVersion m_Release;
        /// <summary>
        /// These installed values stay null until RefreshInstallState finds a valid version string
        /// under ProductRegKey.
        /// </summary>
        CVersion m_ProductVersionInstalled;
        CVersion m_ReleaseInstalled;
        string m_ProductRegKey;
        ProductDs m_ProductDataSet;
        string m_EditionRegKey;
        string m_EditionMain;
        InstallerResult m_InitResult;
        bool m_IsMandatory = false;
        bool m_ProductFromBundle = false;
        ProductInfo m_CorrespondingProductInfo;
        /// <summary>
        /// Filled by CheckStartConditions; this class only adds entries and never clears them, so
        /// repeated checks accumulate failures.
        /// </summary>
        List<ProductInitResult> m_StartConditionsFailed = new List<ProductInitResult>();

        #endregion

        #region Own Properties

        public List<ProductInitResult> StartConditionsFailed
        {
            get { return m_StartConditionsFailed; }
        }

        /// <summary>
        /// A Product-specific property collection 
        /// The instance will lookup product properties first
        /// Global Properties comes after.
        /// If bundle properties exists, lookup them before global properties.
        /// </summary>
        public ProductProperties Properties
        {
            get { return m_Properties; }
        }

        public bool IsMandatory
        {
            get { return m_IsMandatory; }
            set { m_IsMandatory = value; }
        }
        public bool IsBundleProduct
        {
            get { return m_ProductFromBundle; }
            set { m_ProductFromBundle = value; }
        }

        public bool IsUpdateProduct
        {
            // False before Initialize, when the data set is null; true only when the definition
            // carries at least one ProductUpdate row.
            get { return (m_ProductDataSet != null && m_ProductDataSet.ProductUpdate != null && m_ProductDataSet.ProductUpdate.Rows.Count > 0); }
        }

        public ProductInfo CorrespondingProductInfo
        {
            get { return m_CorrespondingProductInfo; }
            set { m_CorrespondingProductInfo = value; }
        }

        public InstallerResult InitResult
        {
            get { return m_InitResult; }
        }

        public string CodeVersionKey
        {
            // Joins code, version and release with underscores using each value's string form;
            // string.Format renders a null version or release as empty text.
            get { return string.Format("{0}_{1}_{2}", ProductCode, ProductVersion, Release); }
        }

        public string EditionRegKey
        {
            get { return m_EditionRegKey; }
        }
        public string EditionMain
        {
            get { return m_EditionMain; }
        }
        public ProductDs ProductDataSet
        {
            get { return m_ProductDataSet; }
        }

        public string ProductRegKey
        {
            get { return m_ProductRegKey; }
        }
        public CVersion Release
        {
            get { return m_Release; }
        }
        public CVersion ProductVersionInstalled
        {
            get { return m_ProductVersionInstalled; }
        }
        public CVersion ReleaseInstalled
        {
            get { return m_ReleaseInstalled; }
        }
        public CVersion ProductEditionVersion
        {
            get { return m_ProductEditionVersion; }
        }
        public CVersion ProductVersion
        {
            get { return m_ProductVersion; }
        }
        public string ProductCode
        {
            get { return m_ProductCode; }
        }
        public bool IsInitialized
        {
            get { return m_IsInitialized; }
        }

        public InstallState InstallState
        {
            get
            {
                // Unknown remains only when both the installed and the available version are null.
                InstallState retVal = InstallState.Unknown;

                if (this.ProductVersionInstalled == null)
                {
                    // Version is not installed (but may be upgradeable)
                    if (this.ProductVersion != null)
                    {
                        retVal = InstallState.InstallationPending;
                    }
                }
                else
                {
                    // Both sides are rebuilt from their MSIVersion form, so only that
                    // representation is compared; an available version greater than the installed
                    // one yields UpdatePending, a smaller one DowngradePending.
                    CVersion installedVersion = new CVersion(this.ProductVersionInstalled.MSIVersion);
                    CVersion availableVersion = new CVersion(this.ProductVersion.MSIVersion);
                    if (availableVersion == installedVersion)
                    {
                        retVal = InstallState.Installed;
                    }
                    else if (availableVersion > installedVersion)
                    {
                        retVal = InstallState.UpdatePending;
                    }
                    else
                    {
                        retVal = InstallState.DowngradePending;
                    }
                }

                return retVal;
            }
        }

        #endregion

        #region Own Methods

        public void RefreshInstallState()
        {
            SetContext("RefreshInstallState()");
            RaiseLogMessage(LogMessageSeverity.Info, "START refreshing install state of the ProductInfo: " + ProductCode);
            // Starts from the values Initialize stored; the property lookup may replace the
            // available version, while the installed pair comes only from the registry.
            CVersion productVersion = this.ProductVersion;
            CVersion versionInstalled = null;

            // Note: ISS is sometimes deceptive. Use only for data retrieval if higher accuracy data is unretrievable.
            string versionAvailable = GetPropertyValue(WellKnownProductProperty.ProductVersion, null);
            // A missing or invalid property string keeps the version stored by Initialize.
            if (CVersion.IsValidVersionString(versionAvailable))
            {
                productVersion = new CVersion(versionAvailable);
            }

            CVersion release = this.Release;
            CVersion releaseInstalled = null;

            // Without the product key both installed values stay null, so InstallState becomes
            // InstallationPending when a version is available.
            if (false == RegistryEx.KeyExists(ProductRegKey))
            {
                RaiseLogMessage("Product registration not found.");
            }
            else
            {
                RaiseLogMessage("Product registration found: " + ProductRegKey);

                // The value name is the property's friendly name under the product key; an
                // unreadable string is logged and leaves the installed version null.
                string readValue = RegistryEx.GetValue<string>(General.CombinePath(ProductRegKey, WellKnownProductProperty.ProductVersion.FriendlyName), null);
                if (CVersion.IsValidVersionString(readValue))
                {
                    versionInstalled = new CVersion(readValue);
                    RaiseLogMessage("Installed version: " + versionInstalled);
                }
                else
                {
                    RaiseLogMessage("Installed version could not be recognized: " + readValue);
                }

                readValue = RegistryEx.GetValue<string>(General.CombinePath(ProductRegKey, WellKnownProductProperty.Release.FriendlyName), null);
                if (CVersion.IsValidVersionString(readValue))
                {
                    releaseInstalled = new CVersion(readValue);
                    RaiseLogMessage("Release: " + Release);
                }
                else
                {
                    RaiseLogMessage("Release string could not be recognized: " + readValue);
                }                
            }

            // Installation Property Sheet is sometimes deceptive
            // If version installed does not equal, but release number does, then we must be wrong on the version installed.
            if (productVersion == versionInstalled && releaseInstalled != release)
            {
                productVersion = release;
                versionInstalled = releaseInstalled;
            }

            // Fields are written only after all reads, so the InstallState logged next already
            // reflects the refreshed values.
            m_ProductVersion = productVersion;
            m_ProductVersionInstalled = versionInstalled;
            m_Release = release;
            m_ReleaseInstalled = releaseInstalled;

            RaiseLogMessage("Install state of the ProductInfo: " + InstallState);
            RaiseLogMessage(LogMessageSeverity.Debug, "END refreshing install state of the ProductInfo: " + ProductCode);
            // Pairs with the SetContext call at the start of the method.
            RestoreContext();
        }


        public List<string> SetupUnitsThisProduct
        {
            get
            {
                // Collects distinct SetupUnit_ values of the component rows in first-seen order;
                // empty when there is no data set or component table.
                List<string> retVal = new List<string>();
                if (ProductDataSet != null)
                {
                    if (ProductDataSet.Component != null)
                    {
                        foreach (ProductDs.ComponentRow CurrComp in ProductDataSet.Component.Rows)
                        {
                            if (!retVal.Contains(CurrComp.SetupUnit_))
                                retVal.Add(CurrComp.SetupUnit_);
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Parses the Product Definition Xml file and initializes this instance.
        /// </summary>
        /// <param name="productXml">The Dataset that makes up the Xml file.</param>
        /// <param name="bBundleProduct">True if this product comes from a bundle.</param>
        /// <returns>The result of the initialization.</returns>
        public InstallerResult Initialize(ProductDs productXml, bool bBundleProduct)
        {
            SetContext("Initialize()");
            InstallerResult retVal = new InstallerResult(InstallerAction.ProductInit, InstallerError.Success);
            m_ProductDataSet = productXml;
            // Bundle products chain their properties to the installer's bundle properties, all
            // others to the global property instance.
            if (bBundleProduct)
                m_Properties = new ProductProperties(productXml, Installer.BundleProperties);
            else
                m_Properties = new ProductProperties(productXml, GlobalProperties.GetInstance());
            this.IsBundleProduct = bBundleProduct;
            // check mandatory properties
            foreach (WellKnownProperty currWkp in EnumClass.GetValues<WellKnownProperty>())
            {
                WellKnownProductProperty currWkpp = currWkp as WellKnownProductProperty;
                if (currWkpp != null && currWkpp.IsOptional == false)
                {
                    // property is mandatory
                    if (!m_Properties.Contains(currWkpp.ToString()) || 
                        string.IsNullOrEmpty(m_Properties[currWkpp.ToString()].Value))
                    {
                        string sResult = retVal.ErrorMessage + 
                            "Mandatory product property missing: " + 
                            currWkpp.ToString() + 
                            System.Environment.NewLine;
                        retVal.SetInstallerResult(InstallerError.ProductInitFailed, sResult);
                    }
                }
            }

            // Extraction runs only when no mandatory property was missing; a bad value sets
            // ProductInitFailed, but the remaining values are still read.
            if (!retVal.Failed)
            {
                #region Extract Data From Import
                m_ProductCode = GetPropertyValue(WellKnownProductProperty.ProductCode, null);

                string Value = GetPropertyValue(WellKnownProductProperty.ProductVersion, null);
                if (CVersion.IsValidVersionString(Value))
                {
                    m_ProductVersion = new CVersion(Value);
                    m_ProductEditionVersion = new CVersion(Value);
                }
                else
                    retVal.SetInstallerResult(InstallerError.ProductInitFailed, "Unexpected format of ProductVersion Property: " + Value);

                Value = GetPropertyValue(WellKnownProductProperty.Release, null);
                if (CVersion.IsValidVersionString(Value))
                {
                    m_Release = new CVersion(Value);
                }
                else
                    retVal.SetInstallerResult(InstallerError.ProductInitFailed, "Unexpected format of Release Property: " + Value);

                Value = GetPropertyValue(WellKnownProductProperty.EditionRegKey, null);
                if (!string.IsNullOrEmpty(Value))
                {
                    // A key lacking the HKLM root name (compared case-insensitively) gets it
                    // prepended; ProductRegKey is then the edition key joined with Products and
                    // the product code.
                    string rootKey = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HKLM);
                    if (false == Value.StartsWith(rootKey, System.StringComparison.OrdinalIgnoreCase))
                    {
                        Value = General.CombinePath(rootKey, Value);
                    }
                    m_EditionRegKey = Value;
                    m_ProductRegKey = General.CombinePath(m_EditionRegKey, @"Products\" + m_ProductCode);
                }
                else
                    retVal.SetInstallerResult(InstallerError.ProductInitFailed, "EditionRegKey property is not defined.");

                m_EditionMain = GetPropertyValue(WellKnownProductProperty.EditionMain, null);
                #endregion
            }

            // Start conditions are checked even after a failed initialization; failures are
            // attached as child results of retVal rather than set as its own error here.
            if (!CheckStartConditions())
            {
                UpdateProductInstallationConditionFailedInformations(retVal);
            }
            // Stored whether or not it failed; IsInitialized turns true only when retVal has not
            // failed.
            m_InitResult = retVal;

            if (!retVal.Failed)
            {
                m_IsInitialized = true;
            }

            RestoreContext();
            return retVal;
        }

        public bool CheckStartConditions()
        {
            bool bRetVal = true; // initialized optimistically
            RaiseLogMessage("Analysing install condition of the product xml file...");
            string idInstallConditionFailed = string.Empty;

            // In configurator mode the method returns true before evaluating anything, and nothing
            // is added to StartConditionsFailed.
            if (Installer.CommandLine.ConfiguratorMode) 
            {
                // InstallCondition will be ignored if ConfiguratorMode is true
                // every condition will be ok.
                RaiseLogMessage("Install conditions will be ignored due to ConfiguratorMode: " + idInstallConditionFailed);
                return bRetVal;
            }

            // Each start condition is matched against every localized condition by
            // case-insensitive name, and every match is evaluated, so duplicate localized rows are
            // evaluated more than once.
            foreach (ProductDs.StartConditionRow CurrStartCondition in m_ProductDataSet.StartCondition)
            {
                foreach (ProductDs.LocalizedConditionRow CurrLocCond in m_ProductDataSet.LocalizedCondition)
                {
                    if (string.Compare(CurrLocCond.Condition, CurrStartCondition.Condition, true) == 0)
                    {
                        RaiseLogMessage("Installation condition = " + CurrLocCond.ConditionValue);
                        // Evaluation uses new properties chained to the bundle properties, not
                        // m_Properties, whichever kind of product this is.
                        bool bCurrentResult = ConditionEvaluator.Evaluate(CurrLocCond.ConditionValue, new ProductProperties(this.ProductDataSet,Installer.BundleProperties));
                        if (bCurrentResult == true)
                        {
                            RaiseLogMessage("Installation condition is fulfilled...");
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Warning, "Installation condition is NOT fulfilled...");
                            ProductInitResult productInitResult = new ProductInitResult();//condition failed

                            productInitResult.ProductInfo = this;
                            productInitResult.ConditionName = CurrLocCond.Condition;
                            productInitResult.ConditionValue = CurrLocCond.ConditionValue;

                            // An empty message falls back to the error name unless Attributes is
                            // 1, in which case the empty message is kept.
                            if (string.IsNullOrEmpty(CurrLocCond.Message) && CurrStartCondition.Attributes != 1)
                            {
                                productInitResult.ConditionMessage = InstallerError.InstallationConditionNotFulfilled.ToString();
                            }
                            else
                            {
                                productInitResult.ConditionMessage = CurrLocCond.Message;
                            }
                            productInitResult.Attributes = CurrStartCondition.Attributes;
                           
                            m_StartConditionsFailed.Add(productInitResult);
                            // One failed match makes the whole result false, but the loops
                            // continue so every failure is recorded.
                            bRetVal = false;
                        }
                    }
                }
            }
            return bRetVal;
        }

        public string ResolveCondition(string conditionName)
        {
            string retVal = null;
            // A fresh Product is built from the same data set only to reach its localized
            // conditions; the result is null for an unknown name, otherwise the condition's
            // message with placeholders resolved.
            Product product = new Product();
            product.InitializeProperties(this.ProductDataSet);
            if (product.LocalizedConditions.Contains(conditionName))
                retVal = ResolveProperties(product.LocalizedConditions[conditionName].Message);
            return retVal;
        }
        /// <summary>
        /// Resolves Property values down to its raw essentials.
        /// </summary>
        /// <param name="rawValue">The raw string to be evaluated for property resolution.</param>
        /// <returns></returns>
        public string ResolveProperties(string rawValue)
        {
            // Before Initialize sets the properties, the raw string is returned unchanged.
            string retVal = rawValue;

            if (m_Properties != null)
                retVal = m_Properties.ResolvePlaceholders(rawValue);

            return retVal;
        }
        public string GetPropertyValue(WellKnownProperty productProperty, string defaultValue)
        {
            // defaultValue is returned only when the properties are unset or the name is absent; a
            // present property returns its stored Value even when that is empty.
            string retVal = defaultValue;

            if (m_Properties != null && m_Properties.Contains(productProperty.ToString()))
                retVal = m_Properties[productProperty.ToString()].Value;

            return retVal;
        }

        /// <summary>
        /// ToString with productCode and version
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return CodeVersionKey;
        }

        void UpdateProductInstallationConditionFailedInformations(InstallerResult rv)
        {
            // Adds one child result per recorded failure to rv, carrying its message or an empty
            // string when that is null or empty; because the list is never cleared, an earlier
            // failure is added again on a later call.
            foreach (ProductInitResult currInitResult in m_StartConditionsFailed)
            {
                InstallerResult tempResult;
                if (!string.IsNullOrEmpty(currInitResult.GetResultMessage()))
                {
                    tempResult = new InstallerResult(InstallerAction.ProductInit, InstallerError.InstallationConditionNotFulfilled, false, true,currInitResult.GetResultMessage());
                }
                else
                {
                    tempResult = new InstallerResult(InstallerAction.ProductInit, InstallerError.InstallationConditionNotFulfilled, false, true,string.Empty);
                }
                rv.ChildResults.Add(tempResult);                     
            }
         }

        #endregion

    }
}
