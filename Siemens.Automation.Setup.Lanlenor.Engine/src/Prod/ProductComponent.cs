/*
 * Represents one product component row as an installable item that follows its container.
 * Initialize links the component to its Product and to a ProductFile for the row's setup unit,
 * which it reuses or creates, and reads the MSI feature and property lists from the row.
 * RefreshInstallState first refreshes that ProductFile, then sets VersionAvailable and
 * VersionInstalled from the file's state and, when needed, from the features and property values
 * found in the file's MSI setup. GetInstallState then adjusts the base state from those versions.
 * Until Initialize has run, the row is null, so ToString and GetName return placeholders and
 * RefreshInstallState only logs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using System.Collections.ObjectModel;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod {
    [DebuggerDisplay("{ToString()}")]
    public class ProductComponent : InstallableItemFollowingContainer {
        /// <summary>
        /// Returns 0 both before Initialize and when the row's Attributes column is null, so
        /// callers cannot tell an unset value from an explicit 0.
        /// </summary>
        public int Attributes {
            get {
                return m_ComponentRow != null && !m_ComponentRow.IsAttributesNull() ? m_ComponentRow.Attributes : 0;
            }
        }

        #region InternalData
        /// <summary>
        /// MSI feature names taken from the row's MsiFeatures column; each one must be installed
        /// locally before the component counts as fully installed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<string> m_Features;
        /// <summary>
        /// Entries of the form Name=Value taken from the row's MsiProperties column, checked
        /// against the MSI setup's property values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<string> m_Properties;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ProductDs.ComponentRow m_ComponentRow;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Product m_Product;
        /// <summary>
        /// Stays null unless the row's ProductVersionId column is set.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_ProductVersionId;
        #endregion

        public ProductComponent() { }

        /// <summary>
        /// Returns null on success or an error text on failure, and logs that text. It resets every
        /// field first, so calling it again re-initializes the component from the new row. The row
        /// is stored before the error text is built, so ToString already returns the component name
        /// there.
        /// </summary>
        internal string Initialize(ProductDs.ComponentRow compRow, Product prod) {
            SetContext("Initialize()");
            m_Product = prod;
            m_Features = new List<string>();
            m_Properties = new List<string>();
            m_ComponentRow = compRow;
            m_ProductVersionId = null;

            // Preset to the error text; each success path clears it, and a failing new ProductFile
            // appends its own error on a new line.
            string ret = "Error initializing ProductComponent: " + ToString();
            ProductFile prodFile = null;
            // The product's Files collection is keyed by the setup unit name, so components
            // sharing a setup unit share one ProductFile.
            if (m_Product.Files.Contains(compRow.SetupUnit_)) {
                prodFile = m_Product.Files[compRow.SetupUnit_] as ProductFile;
                ret = null;
            }
            else {
                // create new file object
                prodFile = new ProductFile();
                string err = prodFile.Initialize(compRow.SetupUnitRow, prod);
                if (!String.IsNullOrEmpty(err)) {
                    ret += System.Environment.NewLine + err;
                }
                else {
                    ret = null;
                }
            }

            // Each registration is guarded by a key check (component name, file name), so
            // repeating Initialize adds no duplicate entries.
            if (String.IsNullOrEmpty(ret)) {
                if (!m_Product.Components.Contains(compRow.Component)) {
                    m_Product.Components.Add(this);
                }

                if (!prodFile.Containers.Contains(compRow.Component)) {
                    prodFile.Containers.Add(this);
                }
                if (!Parts.Contains(prodFile.Name)) {
                    // The part relation carries the row's raw Condition and Attributes values plus
                    // the product's properties.
                    Parts.Add(new InstallableItemRelation(prodFile, compRow["Condition"], compRow["Attributes"], prod.Properties));
                }

                if (!compRow.IsMsiFeaturesNull() && !String.IsNullOrEmpty(compRow.MsiFeatures)) {
                    // Semicolons, commas and spaces all separate entries, and empty entries are
                    // dropped; for example "Main; Docs,,Help" gives Main, Docs and Help.
                    m_Features = new List<string>(compRow.MsiFeatures.Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }

                if (!compRow.IsMsiPropertiesNull() && !String.IsNullOrEmpty(compRow.MsiProperties)) {
                    m_Properties = new List<string>(compRow.MsiProperties.Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }

                if (!compRow.IsProductVersionIdNull()) {
                    m_ProductVersionId = compRow.ProductVersionId;
                }

            }
            else {
                RaiseLogMessage(ret);
            }
            RestoreContext();
            return ret;
        }


        public string ProductVersionId {
            get {
                return m_ProductVersionId;
            }
        }

        /// <summary>
        /// Wraps the live list rather than copying it, so a later Initialize that builds a new list
        /// is not seen by a collection handed out earlier. The result is null only before
        /// Initialize.
        /// </summary>
        public ReadOnlyCollection<string> Features {
            get {
                ReadOnlyCollection<string> ret = null;
                if (m_Features != null) {
                    ret = new ReadOnlyCollection<string>(m_Features);
                }
                return ret;
            }
        }

        public ReadOnlyCollection<string> Properties {
            get {
                ReadOnlyCollection<string> ret = null;
                if (m_Properties != null) {
                    ret = new ReadOnlyCollection<string>(m_Properties);
                }
                return ret;
            }
        }

        /// <summary>
        /// True when the row has no condition or no product is set; otherwise the product evaluates
        /// the row's condition text.
        /// </summary>
        public bool EvaluateCondition() {
            bool ret = true;
            if (!m_ComponentRow.IsConditionNull() && m_Product != null) {
                ret = m_Product.EvaluateCondition(m_ComponentRow.Condition);
            }
            return ret;
        }

        /// <summary>
        /// Clears both versions first, so every path that returns early leaves VersionInstalled
        /// null. In record mode no version is set at all.
        /// </summary>
        public override void RefreshInstallState() {
            SetContext("RefreshInstallState()");
            RaiseLogMessage(LogMessageSeverity.Internal, "START refreshing install state of the component: " + ToString());
            VersionAvailable = null;
            VersionInstalled = null;
            if (m_ComponentRow != null) {
                if (!Installer.CommandLine.RecordMode) {
                    VersionAvailable = new CVersion(m_ComponentRow.Version.ToString());

                    ProductFile prodFile = FirstPart as ProductFile;
                    if (prodFile != null) {
                        prodFile.RefreshInstallState();
                        // For NotInstalled and Unknown, VersionInstalled stays null.
                        if (prodFile.InstallState != Core.InstallState.NotInstalled && prodFile.InstallState != Core.InstallState.Unknown) {
                            if (prodFile.InstallState == Core.InstallState.NewerVersion) {
                                RaiseLogMessage(LogMessageSeverity.DebugInfo, string.Format("Underlying ProductFile '{0}' is installed in some newer version", prodFile));
                                // trick to force installation of ProductComponents in newer version
                                VersionInstalled = new CVersion((m_ComponentRow.Version + 1).ToString());

                            }
                            else if (prodFile.InstallState == Core.InstallState.CorrectVersion) {
                                // detecting component
                                MsiSetupPlus msiSetup = null;
                                // An MSI setup is only available when the file's first part is a
                                // SetupUnitFromBundle; otherwise no feature or property check can
                                // run.
                                if (prodFile.FirstPart is SetupUnitFromBundle) {
                                    msiSetup = (prodFile.FirstPart as SetupUnitFromBundle).MsiSetup as MsiSetupPlus;
                                }
                                ProductFeature useLocalFeature = FirstContainer as ProductFeature;

                                // Because && binds tighter than ||, the row version is taken in
                                // three cases: no MSI setup, no features and no properties, or a
                                // first container that is a ProductFeature flagged IsTbRFeature.
                                if (msiSetup == null || (Properties == null || Properties.Count == 0) && (Features == null || Features.Count == 0) || (useLocalFeature != null && useLocalFeature.IsTbRFeature)) {
                                    RaiseLogMessage(LogMessageSeverity.DebugInfo, "Underlying ProductFile is installed in the correct version AND NO Features and Properties must be detected");
                                    VersionInstalled = new CVersion(m_ComponentRow.Version.ToString());
                                }
                                else {
                                    RaiseLogMessage(LogMessageSeverity.DebugInfo, "Trying to detect state of features and properties...");
                                    bool ver = true;

                                    // Every feature must exist in the MSI setup and be in
                                    // INSTALLSTATE_LOCAL; the first missing or non-local feature
                                    // ends the loop.
                                    if (Features != null && Features.Count > 0) {
                                        foreach (string feat in Features) {
                                            if (msiSetup.Features.ContainsKey(feat)) {
                                                if (msiSetup.Features[feat].FeatureState != INSTALLSTATE.INSTALLSTATE_LOCAL) {
                                                    RaiseLogMessage(LogMessageSeverity.DebugInfo, "Feature '" + feat + "' is present but not installed");
                                                    ver = false;
                                                }
                                                else {
                                                    RaiseLogMessage(LogMessageSeverity.DebugInfo, "Feature '" + feat + "' is installed");
                                                }
                                            }
                                            else {
                                                RaiseLogMessage(LogMessageSeverity.DebugInfo, "Feature '" + feat + "' is not present");
                                                ver = false;
                                            }
                                            if (!ver) {
                                                break;
                                            }
                                        }

                                    }

                                    // Properties are only checked when all features passed. An
                                    // entry counts only if splitting at '=' gives exactly two
                                    // parts; any other entry is logged and ignored without failing
                                    // the check.
                                    if (ver && Properties != null && Properties.Count > 0) {
                                        foreach (string prop in Properties) {
                                            if (!String.IsNullOrEmpty(prop)) {
                                                RaiseLogMessage(LogMessageSeverity.DebugInfo, "Property '" + prop + "' will be analyzed...");
                                                string[] propValue = prop.Split(new char[] { '=' });
                                                if (propValue.Length == 2) {
                                                    if (msiSetup.Properties.Contains(propValue[0])) {
                                                        // Surrounding double quotes are removed and the
                                                        // comparison ignores case. For example, ALLUSERS="1"
                                                        // expects the value 1. The name part is used as
                                                        // written.
                                                        string testValue = propValue[1].Trim(new char[] { '"' });
                                                        if (String.Compare(msiSetup.Properties[propValue[0]].Value, testValue, StringComparison.OrdinalIgnoreCase) != 0) {
                                                            RaiseLogMessage(LogMessageSeverity.DebugInfo, "Value of the property '" + propValue[0] + "' is set to UNEXPECTED value: " + msiSetup.Properties[propValue[0]].Value);
                                                            ver = false;
                                                        }
                                                        else {
                                                            RaiseLogMessage(LogMessageSeverity.DebugInfo, "Value of the property '" + propValue[0] + "' is set to expected value: " + msiSetup.Properties[propValue[0]].Value);
                                                        }
                                                    }
                                                    else {
                                                        RaiseLogMessage(LogMessageSeverity.DebugInfo, "Property '" + propValue[0] + "' is not present in MSI file");
                                                        ver = false;
                                                    }
                                                }
                                                else {
                                                    RaiseLogMessage(LogMessageSeverity.DebugInfo, "Ignoring property '" + prop + "' - Property=Value pair is not recognized");
                                                }
                                            }

                                            if (!ver) {
                                                break;
                                            }
                                        }
                                    }

                                    if (ver) {
                                        RaiseLogMessage(LogMessageSeverity.DebugInfo, "ProductComponent is completely installed.");
                                        VersionInstalled = new CVersion(m_ComponentRow.Version.ToString());
                                    }
                                    else {
                                        RaiseLogMessage(LogMessageSeverity.DebugInfo, "ProductComponent is NOT completely installed.");
                                        // check few other components, maybe they are installed and we should force correct version
                                        foreach (InstallableItem cont in prodFile.FirstPart.Containers) {
                                            if (cont != prodFile) {
                                                foreach (InstallableItem i2 in cont.Containers) {
                                                    if (i2.InstallState == Core.InstallState.CorrectVersion && i2.VersionInstalled > VersionInstalled) {
                                                        RaiseLogMessage(LogMessageSeverity.DebugInfo, "Related ProductComponent found. Taking VersionInstalled from this one: " + i2);
                                                        VersionInstalled = i2.VersionInstalled;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Zero marks a file that is present but a component that is
                                    // not fully detected. GetInstallState then turns this into
                                    // OlderVersion.
                                    if (VersionInstalled == null) {
                                        RaiseLogMessage(LogMessageSeverity.DebugInfo, "Underlying ProductFile is installed in correct version, but set of features or properties doesn't allow to detect version of ProductComponent. Setting VersionInstalled to ZERO...");
                                        VersionInstalled = CVersion.Zero;
                                    }
                                }

                            }
                            else {
                                RaiseLogMessage(LogMessageSeverity.DebugInfo, "Underlying ProductFile is installed in some older version");
                                // An older file version makes the component count as present but
                                // outdated, through the same Zero marker.
                                VersionInstalled = CVersion.Zero;
                            }
                        }
                        else {
                            RaiseLogMessage(LogMessageSeverity.DebugInfo, "Underlying ProductFile is not installed");
                        }
                    }
                    else {
                        RaiseLogMessage(LogMessageSeverity.DebugInfo, "ProductComponent's ProductFile is not initialized.");
                    }
                }
                else {
                    RaiseLogMessage("ProductComponent registration check skipped due RECORD mode");
                }
            }
            else {
                RaiseLogMessage(LogMessageSeverity.DebugInfo, "ProductComponent is not initialized.");
            }
            RaiseLogMessage(LogMessageSeverity.Trace, "END refreshing install state of the ProductComponent: " + ToString());
            RestoreContext();
        }

        /// <summary>
        /// Starts from the base state and applies two overrides. The Unknown check runs last, so an
        /// unknown file state wins over the Zero-version rule.
        /// </summary>
        protected override InstallState GetInstallState() {
            InstallState ret = base.GetInstallState();
            // CorrectVersion on the file together with a Zero installed version means the
            // component's features or properties were not found, so it is reported as
            // OlderVersion.
            if (FirstPart != null && FirstPart.InstallState == InstallState.CorrectVersion && VersionInstalled == CVersion.Zero) {
                ret = InstallState.OlderVersion;
            }

            if (FirstPart != null && FirstPart.InstallState == InstallState.Unknown) {
                ret = InstallState.Unknown;
            }

            return ret;
        }

        /// <summary>
        /// Produces the component's own line, then the lines of its ProductFile or a placeholder,
        /// and ends with an empty line as a separator between components.
        /// </summary>
        public override List<string> GetStringRepresentation() {
            List<string> ret = new List<string>();
            ret.Add(ToString());
            if (FirstPart != null) {
                ret.AddRange(FirstPart.GetStringRepresentation());
            }
            else {
                ret.Add("No ProductFile present.");
            }

            ret.Add(String.Empty);

            return ret;
        }

        /// <summary>
        /// Builds text such as "CompA. InstallState: CorrectVersion. Properties: X=1. Features:
        /// Main"; the property and feature parts appear only when their lists are non-empty.
        /// Reading InstallState here goes through GetInstallState.
        /// </summary>
        public override String ToString() {
            string ret = "Not initialized ProductComponent";
            if (m_ComponentRow != null) {
                ret = m_ComponentRow.Component;
                ret += ". InstallState: " + InstallState;
                if (m_Properties != null && m_Properties.Count > 0) {
                    ret += ". Properties: " + String.Join(";", m_Properties.ToArray());
                }
                if (m_Features != null && m_Features.Count > 0) {
                    ret += ". Features: " + String.Join(";", m_Features.ToArray());
                }
            }
            return ret;
        }
        /// <summary>
        /// Uses the row's component key, the same key used by the Contains checks in Initialize,
        /// and "NONAME" before Initialize.
        /// </summary>
        protected override string GetName() {
            string ret = "NONAME";
            if (m_ComponentRow != null) {
                ret = m_ComponentRow.Component;
            }
            return ret;
        }
    }
}
