/*
 * Models one product feature in a setup engine: it is built from a feature data row and links to
 * its components as parts. It also reports names and texts from the row, works out its install
 * state from its parts and a version in the registry, and manages selection requests and locks.
 * Initialize must run first, since it stores the row and product, filters the install and
 * uninstall conditions, and fills Parts. A request passes through SetRequestInternal, which copies
 * it to same-named features in the product environment, then to sync and toggle partners, and
 * UpdateFeatureRelations then recomputes requests for features that depend on it. Whether a
 * feature is locked depends on its own conditions, the locks of its partners, and active relations
 * aimed at it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    [DebuggerDisplay("{ToString()}")]
	public class ProductFeature : InstallableItem
	{
		#region Member Variables

		/// <summary>
		/// Row the feature was initialized from; it is null until Initialize runs, and the getters
		/// below then fall back to 0, "NONAME" or Title.
		/// </summary>
		private Param.ProductDs.FeatureRow			m_FeatureRow;
		/// <summary>
		/// Returned by GetInstallState; only RefreshInstallState resets and recomputes it.
		/// </summary>
		private InstallState			            m_InstallState;
		private Product				                m_Product;
        /// <summary>
        /// "1" or "0" once the setter has run; null or empty means no explicit value, and the
        /// getter then derives one.
        /// </summary>
        private string m_RegistrationIsOptional;

        /// <summary>
        /// Only holds condition names that were found in the product's LocalizedConditions during
        /// Initialize; unknown names are logged as critical and left out.
        /// </summary>
        private List<string>                        m_InstallConditions;
        private List<string>                        m_UninstallConditions;

        /// <summary>
        /// RelationTarget holds relations aimed at this feature; the SrcFeature of each one drives
        /// this feature's computed request and its lock.
        /// </summary>
        List<ProductFeatureRelation>                m_RelationSource = new List<ProductFeatureRelation>();
        List<ProductFeatureRelation>                m_RelationTarget = new List<ProductFeatureRelation>();
        /// <summary>
        /// Members of the same toggle group; AddToToggleGroup keeps every member linked directly to
        /// all other members.
        /// </summary>
        List<ProductFeature>                        m_RelationToggle = new List<ProductFeature>();
        /// <summary>
        /// Sync partners mapped to relation attributes; a partner whose value has bit 0 set is left
        /// out of the recursive lock check.
        /// </summary>
        Dictionary<ProductFeature, int>             m_RelationSync = new Dictionary<ProductFeature,int>();

		#endregion

        /// <summary>
        /// An explicit value set through the setter wins. Otherwise the result is true when the
        /// SkipRegistration attribute is set, and otherwise true only when no part is an edition
        /// part for the product's main edition. RefreshInstallState uses it to decide whether the
        /// registry version counts and whether installed parts alone may mark the feature present.
        /// </summary>
        public bool RegistrationIsOptional
        {
            get
            {
                if (string.IsNullOrEmpty(m_RegistrationIsOptional))
                {
                    var attributesManager = new AttributesManager<InstallableItemAttribute>(this.Attributes);
                    if (attributesManager.IsSet(InstallableItemAttribute.SkipRegistration))
                        return true;
                    else
                        return !ContainsEditionParts();
                }
                else
                    return m_RegistrationIsOptional == "1";
            }
            set
            {
                if (value)
                    m_RegistrationIsOptional = "1";
                else
                    m_RegistrationIsOptional = "0";
            }
        }

        public Dictionary<ProductFeature, int> RelationSync
        {
            get { return m_RelationSync; }
        }

        public List<ProductFeature> RelationToggle
        {
            get { return m_RelationToggle; }
        }

        
        public List<ProductFeatureRelation>         RelationTarget
        {
            get { return m_RelationTarget; }
        }

        public List<ProductFeatureRelation>         RelationSource
        {
            get { return m_RelationSource; }
        }

        /// <summary>
        /// Depth-first walk that adds each feature reachable through toggle links once; the
        /// Contains check ends the walk on cycles, which always exist because toggle links point
        /// both ways. A null group is replaced only locally, so callers pass their own list to
        /// collect the result.
        /// </summary>
        private void GetToggleGroupRecursive(ProductFeature f, List<ProductFeature> group)
        {
            if (group == null)
                group = new List<ProductFeature>();

            if (!group.Contains(f))
            {
                group.Add(f);
                foreach (var f1 in f.RelationToggle)
                {
                    GetToggleGroupRecursive(f1, group);
                }
            }
        }

        /// <summary>
        /// Records the sync link in both directions with the same attributes; an existing entry on
        /// either side keeps its old attributes.
        /// </summary>
        public void AddTySyncGroup(ProductFeature f, int attributes)
        {
            if (!this.RelationSync.ContainsKey(f))
                this.RelationSync.Add(f, attributes);

            if (!f.RelationSync.ContainsKey(this))
                f.RelationSync.Add(this, attributes);
        }

        /// <summary>
        /// Merges the toggle groups of this feature and f, then rewrites each member's list to
        /// every other member. Example: with A–B already grouped and C alone, A.AddToToggleGroup(C)
        /// leaves A with B,C, B with A,C and C with A,B.
        /// </summary>
        public void AddToToggleGroup(ProductFeature f)
        {
            List<ProductFeature> group= new List<ProductFeature>();

            GetToggleGroupRecursive(this, group);
            GetToggleGroupRecursive(f, group);

            foreach (ProductFeature f2 in group)
            {
                // Clearing first drops stale links before the full member list is added again.
                f2.RelationToggle.Clear();

                foreach (var f3 in group)
                {
                    if (f3 != f2)
                        f2.RelationToggle.Add(f3);
                }
            }
        }

		#region Properties

        public Product Product
        {
            get { return m_Product; }
        }

        public int Level
        {
            get
            {
                if (this.m_FeatureRow != null)
                    return this.m_FeatureRow.Level;
                return 0;
            }
        }

		/// <summary>
		/// Falls back to Title when the row or product is missing or the description column is
		/// null; placeholders are resolved through the product's properties.
		/// </summary>
		public string Description
		{
			get
			{
				string strDescription = Title;
                if (null != m_FeatureRow && null != m_Product)
				{
					if (!this.m_FeatureRow.IsDescriptionNull())
						strDescription = m_Product.Properties.ResolvePlaceholders(this.m_FeatureRow.Description);
				}

				return (strDescription);
			}
		}

		/// <summary>
		/// Uses GetName when not initialized; otherwise the row title with product placeholders
		/// resolved.
		/// </summary>
		public string Title
		{
			get
			{
				string strTitle = GetName();
                if (null != m_FeatureRow && null != m_Product)
				{
					strTitle = m_Product.Properties.ResolvePlaceholders(this.m_FeatureRow.Title);
				}

				return (strTitle);
			}
		}

		/// <summary>
		/// Child rows come from the row's data relation and are matched to the product's feature
		/// objects by name, ignoring case. The result follows the order of m_Product.Features, not
		/// row order, and it is empty when not initialized or there are no child rows.
		/// </summary>
		public List<ProductFeature> ChildFeatures
		{
			get
			{
                List<ProductFeature> childFeatures = new List<ProductFeature>();
                if (null != this.m_Product && null != m_FeatureRow)
                {
                    List<string> childFeatureNames = new List<string>();
                    Param.ProductDs.FeatureRow[] childrenRows = m_FeatureRow.GetFeatureRows();
                    if (childrenRows.Length > 0)
                    {
                        foreach (Param.ProductDs.FeatureRow row in childrenRows)
                        {
                            // Lowercased with the invariant culture so that the Contains check
                            // below ignores case.
                            childFeatureNames.Add(row.Feature.ToLowerInvariant());
                        }

                        foreach (ProductFeature f in m_Product.Features)
                        {
		                    if (childFeatureNames.Contains(f.Name.ToLowerInvariant()))
                                childFeatures.Add(f);
                        }
                    }
                }

                return childFeatures;
			}
		}

        /// <summary>
        /// Returns direct children first, followed by the descendants of each child in turn.
        /// </summary>
        public List<ProductFeature> ChildFeaturesRecursive
        {
            get
            {
                List<ProductFeature> childFeatures = new List<ProductFeature>();
                childFeatures.AddRange(ChildFeatures);
                // Iterates over a snapshot array because the list grows inside the loop, and
                // enumerating a List while adding to it throws.
                ProductFeature[] fa = new ProductFeature[childFeatures.Count];
                childFeatures.CopyTo(fa);
                foreach (ProductFeature f in fa)
                {
                    childFeatures.AddRange(f.ChildFeaturesRecursive);
                }
                return childFeatures;
            }
        }


        /// <summary>
        /// Returns the first product feature whose name equals the row's Parent_ ignoring case;
        /// null for a root feature, an unmatched name or an uninitialized feature.
        /// </summary>
        public ProductFeature ParentFeature
        {
            get
            {
                ProductFeature parentFeature = null;
                if (null != this.m_Product && null != m_FeatureRow)
                {
                    if (!this.m_FeatureRow.IsParent_Null() && !string.IsNullOrEmpty(m_FeatureRow.Parent_))
                    {
                        foreach (ProductFeature f in m_Product.Features)
                        {
                            if (0 == string.Compare(f.Name, m_FeatureRow.Parent_, StringComparison.OrdinalIgnoreCase))
                            {
                                parentFeature = f;
                                break;
                            }
                        }
                    }
                }

                return parentFeature;
            }
        }

        /// <summary>
        /// Joins names from the root down with backslashes. Example: root "A" with child "B" gives
        /// "A\B" for B.
        /// </summary>
        public string GetPath()
        {
            string ret = GetName();
            ProductFeature prodFeat = this.ParentFeature;
            if (null != prodFeat)
                ret = prodFeat.GetPath() + "\\" + ret;
            return ret;
        }

		#endregion

		#region Initialization

		/// <summary>
		/// Returns null on success, or the error messages of failed critical components joined with
		/// newlines. Non-critical failures are only logged, and any component that failed is not
		/// linked.
		/// </summary>
		internal string Initialize(Param.ProductDs.FeatureRow featureRow, Product prod)
		{
            SetContext("Initialize()");

            string strRet = null;

            m_Product = prod;
            m_FeatureRow = featureRow;

            m_InstallConditions = new List<string>();
            m_UninstallConditions = new List<string>();

            if (featureRow != null)
            {
                if (!featureRow.IsConditionInstallNull())
                {
                    string strInst = string.Format("{0}", featureRow.ConditionInstall);
                    // Splits on ';' or ',' and drops empty entries, so "c1;,c2" yields c1 and c2.
                    string[] strInstArray = strInst.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string condition in strInstArray)
                    {
                        if (prod.LocalizedConditions.Contains(condition))
                            m_InstallConditions.Add(condition);
                        else
                            RaiseLogMessage(LogMessageSeverity.Critical, string.Format("Product: {0}; Feature: {1}; Unknown install condition: {2}", prod.Name, featureRow.Feature, condition));
                    }
                }

                if (!featureRow.IsConditionUninstallNull())
                {
                    string strUnInst = string.Format("{0}", featureRow.ConditionUninstall);
                    string[] strUnInstArray = strUnInst.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string condition in strUnInstArray)
                    {
                        if (prod.LocalizedConditions.Contains(condition))
                            m_UninstallConditions.Add(condition);
                        else
                            RaiseLogMessage(LogMessageSeverity.Critical, string.Format("Product: {0}; Feature: {1}; Unknown uninstall condition: {2}", prod.Name, featureRow.Feature, condition));
                    }
                }
            }

            // Each feature-component row whose condition evaluates to false is skipped entirely,
            // so that component never becomes a part of this feature.
            foreach (Param.ProductDs.FeatureComponentRow fcRow in featureRow.GetFeatureComponentRows())
            {
                ProductComponent component = null;
                string strErrorMsg = null;
                if (!fcRow.IsConditionNull())
                {
                    string condition = fcRow.Condition;
                    if (!string.IsNullOrEmpty(condition))
                    {
                        if (prod.EvaluateCondition(condition))
                            RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Feature-Component relation is conditional and satisfied: {0}-{1}, {2}", fcRow.Feature_, fcRow.Component_, condition));
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Info, string.Format("Feature-Component relation is conditional and IS NOT satisfied: {0}-{1}, {2}", fcRow.Feature_, fcRow.Component_, condition));
                            continue;
                        }
                    }
                }


                // Reuses the component the product already holds under this key; otherwise it
                // creates and initializes a new one from the row.
                if (prod.Components.Contains(fcRow.Component_))
                {
                    component = prod.Components[fcRow.Component_] as ProductComponent;
                }
                else
                {
                    component = new ProductComponent();
					strErrorMsg = component.Initialize(fcRow.ComponentRow, prod);

					if (!string.IsNullOrEmpty(strErrorMsg))
					{
						// A failure is critical only when the Attributes column is set and bit 0
						// is clear; a null Attributes column counts as non-critical.
						bool critical = !fcRow.IsAttributesNull() && (fcRow.Attributes & 1) == 0;
						if (critical)
						{
                            if (strRet == null)
                                strRet = strErrorMsg;
                            else
                                strRet = strRet + Environment.NewLine + strErrorMsg;

							RaiseLogMessage(LogMessageSeverity.Error, string.Format("CRITICAL component={0} could not be initialiazed: {1}", component.Name, strErrorMsg));
						}
						else
							RaiseLogMessage("NOT CRITICAL component: " + strErrorMsg);
					}				
                }

				// Only components without an initialization error are linked: the component
				// records this feature as a container, and the feature gets a relation carrying
				// the row's condition and attributes.
				if (strErrorMsg == null || strErrorMsg == string.Empty)
				{
					if (!component.Containers.Contains(fcRow.Component_))
						component.Containers.Add(this);					
					if (!Parts.Contains(component.Name))
						Parts.Add(new InstallableItemRelation(component, fcRow["Condition"], fcRow["Attributes"], prod.Properties));
				}
            }

			// In ARP mode registration is forced to optional, so RefreshInstallState may treat
			// installed parts as present without a registry version.
			if (Installer.CommandLine.ARPMode)
				RegistrationIsOptional = true;

            RestoreContext();
            return strRet;
		}

		/// <summary>
		/// Flags cast directly from the row's integer Attributes; for example, 9 means attrOptional
		/// together with attrForeign.
		/// </summary>
		[Flags]
		public enum FeatureAttribute
		{
			attrZero			= 0,
			attrOptional		= 1,
			attrLocalizeable	= 2,
			attrPrerequisite	= 4,
			attrForeign			= 8,
		}

		public FeatureAttribute Attributes
		{
			get
			{
				if (null != this.m_FeatureRow && !this.m_FeatureRow.IsAttributesNull())
					return (FeatureAttribute) this.m_FeatureRow.Attributes;

				return FeatureAttribute.attrZero;
			}
		}

		public int Display
		{
			get
			{
				if (null != this.m_FeatureRow)
                    return this.m_FeatureRow.Display;
				return 0;
			}
		}

		/// <summary>
		/// Display 0, which is also the value when not initialized, makes the feature hidden;
		/// CalculateRequestFromRelations removes hidden features that nothing requests.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				return (Display > 0);
			}
		}

        public List<string> InstallConditions
        {
            get { return m_InstallConditions; }
        }

        public List<string> UnistallConditions
        {
            get { return m_UninstallConditions; }
        }

        /// <summary>
        /// Convenience overload that discards the failed condition.
        /// </summary>
        public bool CanBeInstalled(ref string strReason)
        {
            LocalizedCondition failedCondition = null;
            return CanBeInstalled(ref strReason, out failedCondition);
        }

        /// <summary>
        /// Evaluates the install conditions in list order and stops at the first that fails,
        /// reporting its message and object. strReason is left unchanged on success, and the result
        /// is true when there is no product or no conditions.
        /// </summary>
        public bool CanBeInstalled(ref string strReason, out LocalizedCondition failedCondition)
        {
            SetContext("CanBeInstalled()");
            failedCondition = null;

            bool bRet = true;

            if (null != this.m_Product)
            {
                foreach (string condition in InstallConditions)
                {
                    LocalizedCondition lc = m_Product.LocalizedConditions[condition];

                    if (!lc.Evaluate())
                    {
                        RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("InstallCondition is NOT fulfilled: {0}", lc));

                        strReason = lc.Message;
                        failedCondition = lc;
                        bRet = false;
                        break;
                    }
                }
            }

            RestoreContext();
            return bRet;
        }

        /// <summary>
        /// Same scheme as CanBeInstalled for the uninstall conditions, but the failing condition
        /// object is not returned.
        /// </summary>
        public bool CanBeUninstalled(ref string strReason)
        {
			SetContext("CanBeUninstalled()");

            bool bRet = true;

            if (bRet && null != this.m_Product)
            {
                foreach (string condition in UnistallConditions)
                {
                    LocalizedCondition lc = m_Product.LocalizedConditions[condition];

                    if (!lc.Evaluate())
                    {
                        RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("UninstallCondition is NOT fulfilled: {0}", lc));

                        strReason = lc.Message;
                        bRet = false;
                        break;
                    }
                }
            }

			RestoreContext();
            return bRet;
        }

        /// <summary>
        /// Checks the conditions for the direction a request would move the feature: Absent checks
        /// install, Local checks uninstall, and other states accept. For Advertise, when the action
        /// intends installation, the feature accepts unless it is adv, contains edition parts, is
        /// visible and its uninstall conditions fail; otherwise the install conditions decide.
        /// </summary>
        public bool CanAcceptRequests(ref string strReason)
        {
            switch (State)
            {
                case SelectionState.Absent:
                    return CanBeInstalled(ref strReason);

                case SelectionState.Advertise:
                    if (ActionLogic.IntendsToBeInstalled(Action, State))
                    {
                        return InstallState != InstallState.adv || !ContainsPlusParts() || !IsVisible || CanBeUninstalled(ref strReason);
                    }
                    else
                    {
                        return CanBeInstalled(ref strReason);
                    }

                case SelectionState.Local:
                    return CanBeUninstalled(ref strReason);

                default:
                    return true;
            }
        }
		#endregion

		#region InstallState

		/// <summary>
		/// Reads a version string from the product registry key under "Features\&lt;Name&gt;". It
		/// returns null in configurator mode, when the value is missing or empty, or when the
		/// string is not a valid version, in which case a warning is logged.
		/// </summary>
		public CVersion ReadVersionFromRegistry()
		{
			CVersion versionInRegistry = null;
            SetContext("ReadVersionFromRegistry()");
			
            if (Installer.CommandLine.ConfiguratorMode)
            {
                RaiseLogMessage("Real version of the feature won't be read from registry due to CONFIGURATOR MODE");
                RestoreContext();
                return versionInRegistry;
            }

			string strFeaturePathInRegistry = General.CombinePath(this.Product.ProductRegKey, "Features");
			strFeaturePathInRegistry = General.CombinePath(strFeaturePathInRegistry, Name);
			string strVersionInRegistry = RegistryEx.GetValue<string>(strFeaturePathInRegistry, null);
			
			RaiseLogMessage(LogMessageSeverity.Debug, string.Format("Feature '{2}'; Feature's version string read from registry: '{0}'; Registry path: '{1}'", strVersionInRegistry, strFeaturePathInRegistry, this.Name));
            
            if (!string.IsNullOrEmpty(strVersionInRegistry))
			{
				if (CVersion.IsValidVersionString(strVersionInRegistry))
				{
					versionInRegistry = new CVersion(strVersionInRegistry);
				}
				else
				{
					RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Feature '{0}'; Could not recognize feature's version string as valid version: {1};", this.Name, strVersionInRegistry));
				}
			}

			RestoreContext();

			return (versionInRegistry);
		}


        /// <summary>
        /// True when some part's nested setup unit has the Edition setup class and its MsiSetupPlus
        /// edition key equals the product's EditionMain, ignoring case. It reaches the unit through
        /// FirstPart twice and assumes that chain exists for every part.
        /// </summary>
        public bool ContainsEditionParts()
        {
            bool ret = false;
            foreach (var relation in this.Parts)
            {
                SetupUnit item = relation.Item.FirstPart.FirstPart as SetupUnit;
                if ((item.SetupClass & ProductSetup.SetupClassEnum.Edition) == ProductSetup.SetupClassEnum.Edition)
                {
                    MsiSetupPlus msiSetupPlus = item.MsiSetup as MsiSetupPlus;
                    if (null != msiSetupPlus && 0 == string.Compare(msiSetupPlus.EditionKey, this.Product.EditionMain, StringComparison.OrdinalIgnoreCase))
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Like ContainsEditionParts but ignores the edition key: any part whose unit has the
        /// Edition class counts.
        /// </summary>
        public bool ContainsPlusParts()
        {
            bool ret = false;
            foreach (var relation in this.Parts)
            {
                SetupUnit item = relation.Item.FirstPart.FirstPart as SetupUnit;
                if ((item.SetupClass & ProductSetup.SetupClassEnum.Edition) == ProductSetup.SetupClassEnum.Edition)
                {
                      ret = true;
                      break;
                }
            }

            return ret;
        }


		/// <summary>
		/// Recomputes versions and install state. First it counts the states of parts whose
		/// relation condition is satisfied; adv beats uninstallable, which beats obsolete, which
		/// beats absent, and any absent or incomplete part then turns a present result into
		/// incomplete. The registry version is compared next. Example: parts uninstallable and
		/// absent with no registry entry and optional registration give incomplete, and so the
		/// final state is absent.
		/// </summary>
		public override void RefreshInstallState()
		{
            SetContext("RefreshInstallState()");

            VersionAvailable = null;
			VersionInstalled = null;

			// Stays at the default value when the feature has no row.
			m_InstallState = default(InstallState);

			RaiseLogMessage(LogMessageSeverity.Start, "START refreshing install state of ProductFeature: " + ToString());

			if (null != m_FeatureRow)
			{
				VersionAvailable = new CVersion(this.m_FeatureRow.Version.ToString());
					
				InstallState aggregatedState = InstallState.absent;

                Dictionary<InstallState, int> dicInstallStateOccurences = new Dictionary<InstallState, int>();
                // Starts every enum value at zero so the dictionary lookups below never miss a
                // key.
                foreach (InstallState element in Enum.GetValues(typeof(InstallState)))
                {
                    dicInstallStateOccurences[element] = 0;
                }

                //refreh install state of all parts belonging to this feature
				foreach (InstallableItemRelation relation in this.Parts)
				{
					InstallableItem part = relation.Item;

					// Every part is refreshed, but only parts whose relation condition holds are
					// counted.
					part.RefreshInstallState();

                    if (relation.IsConditionSatisfied)
                    {
                        dicInstallStateOccurences[part.InstallState]++;
                    }
				}

                // Later checks overwrite earlier ones, which gives the order of priority.
                aggregatedState = InstallState.absent;
                if (dicInstallStateOccurences[InstallState.obsolete] > 0)
                    aggregatedState = InstallState.obsolete;
                if (dicInstallStateOccurences[InstallState.uninstallable] > 0)
                    aggregatedState = InstallState.uninstallable;
                if (dicInstallStateOccurences[InstallState.adv] > 0)
                    aggregatedState = InstallState.adv;

                // These comparisons depend on the declared order of the InstallState values.
                if (aggregatedState > InstallState.absent)
                {
                    if (dicInstallStateOccurences[InstallState.absent] > 0 || dicInstallStateOccurences[InstallState.incomplete] > 0)
                        aggregatedState = InstallState.incomplete;
                }

				//read version saved in registry
                VersionInstalled = ReadVersionFromRegistry();

				// A registry version counts only when registration is not optional: a higher
				// version gives obsolete, a lower one gives adv, and an equal one depends on the
				// parts.
				if (VersionInstalled != null && ! this.RegistrationIsOptional)
				{
					if (VersionInstalled > VersionAvailable)
					{
						m_InstallState = InstallState.obsolete;
						RaiseLogMessage(LogMessageSeverity.Debug, "Bigger version of the feature detected in the registry");
					}
					else if (VersionInstalled < VersionAvailable)
					{
						m_InstallState = InstallState.adv;
						RaiseLogMessage(LogMessageSeverity.Debug, "Smaller version of the feature detected in the registry");
					}
					else
					{
						// versions are equal
						if (aggregatedState < InstallState.uninstallable)
                        {
                            if (aggregatedState == InstallState.adv)
                                m_InstallState = InstallState.adv;
                            else
                                m_InstallState = InstallState.incomplete;
							RaiseLogMessage(LogMessageSeverity.Debug, "Same version of the feature detected in the registry, but some parts of the feature are not in the required state.");
						}
						else
						{
							m_InstallState = InstallState.uninstallable;
							RaiseLogMessage(LogMessageSeverity.Debug, "Same version of the feature detected in the registry and all parts of the feature are installed.");
						}
					}
                }
                else if (this.IsTbRFeature)
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, "IsTbrFeature is true");
                    m_InstallState = aggregatedState;
                    RaiseLogMessage(LogMessageSeverity.Debug, "Install state is: " + m_InstallState);
                }
				else
				{
                    // With no registry version, installed parts count only when registration is
                    // optional and the parts are not incomplete; otherwise the feature is absent.
                    if (aggregatedState > InstallState.absent)
                    {
                        if (RegistrationIsOptional && aggregatedState != InstallState.incomplete )
                        {
                            m_InstallState = aggregatedState;
                            RaiseLogMessage(LogMessageSeverity.Debug, "This feature has been not detected in the registry, but some parts of the feature are already installed AND the version entry in registry is OPTIONAL.");
                        }
                        else
                        {
                            m_InstallState = InstallState.absent;
                            RaiseLogMessage(LogMessageSeverity.Debug, "This feature has been not detected in the registry, but some parts of the feature are already installed.");
                        }
					}
					else
					{
                        m_InstallState = InstallState.absent;
						RaiseLogMessage(LogMessageSeverity.Debug, "Feature is not installed.");
					}
				}
			}

			RaiseLogMessage(LogMessageSeverity.End, "END refreshing install state of ProductFeature: " + ToString());

		    RestoreContext();
		}

		#endregion

		#region Specials

		/// <summary>
		/// A visible, non-foreign feature without parts; GetRequestRecursive takes its request from
		/// its children, and UpdateFeatureRelations skips it.
		/// </summary>
		public bool IsFolderFeature
		{
			get
			{
				bool result = (Parts.Count == 0 && Display > 0);
				result = IsForegnFeature ? false : result;
				return (result);
			}
		}

		public bool IsForegnFeature
		{
			get
			{
				return (Attributes & FeatureAttribute.attrForeign) == FeatureAttribute.attrForeign;
			}
		}

		/// <summary>
		/// True when any part three levels down (a part of a part of a part) is a
		/// SetupUnitLanguagePack.
		/// </summary>
		public bool IsTbRFeature
		{
			get
			{
				foreach (InstallableItemRelation relChannel in Parts)
				{
					foreach (InstallableItemRelation relSetup in relChannel.Item.Parts)
					{
						foreach (InstallableItemRelation relLanguagePack in relSetup.Item.Parts)
						{
							SetupUnitLanguagePack lp = relLanguagePack.Item as SetupUnitLanguagePack;
							if (null != lp)
							{
								return true;
							}
						}
					}
				}

				return false;
			}
		}

        /// <summary>
        /// Language ID of the first language pack found three levels down, searching in the same
        /// order as IsTbRFeature; empty string when none.
        /// </summary>
        public string GetTbRLanguageID()
        {
            string languageIdString = string.Empty;

            foreach (InstallableItemRelation relChannel in Parts)
            {
                foreach (InstallableItemRelation relSetup in relChannel.Item.Parts)
                {
                    foreach (InstallableItemRelation relLanguagePack in relSetup.Item.Parts)
                    {
                        SetupUnitLanguagePack lp = relLanguagePack.Item as SetupUnitLanguagePack;
                        if (null != lp)
                        {
                            return lp.LanguageIDString;
                        }
                    }
                }
            }

            return languageIdString;
        }

		#endregion

		/// <summary>
		/// Derives a feature's request from active relations aimed at it, but only from those whose
		/// source intends to be installed. Requires and LPRequires give AddLocal, and Forbids gives
		/// Remove only if nothing yet gave AddLocal, so AddLocal always wins. Example: one active
		/// Requires and one active Forbids with installing sources give AddLocal. With no relation
		/// action, a hidden feature gets Remove unless it is absent (then Null), and a visible one
		/// keeps its current Request.
		/// </summary>
		public static SelectionAction CalculateRequestFromRelations(ProductFeature feat)
		{
			SelectionAction ret = feat.Request;

			SelectionAction relAction = SelectionAction.Null;
			foreach (ProductFeatureRelation rel in feat.RelationTarget)
			{
				SelectionAction act = SelectionAction.Null;

				if (rel.IsActive)
				{
					switch (rel.RelationType)
					{
						case FeatureRelationType.Requires:
							if (ActionLogic.IntendsToBeInstalled(rel.SrcFeature))
								act = SelectionAction.AddLocal;
                            break;

                        case FeatureRelationType.LPRequires:
                            if (ActionLogic.IntendsToBeInstalled(rel.SrcFeature))
                            act = SelectionAction.AddLocal;
                            break;

						case FeatureRelationType.Forbids:
							if (ActionLogic.IntendsToBeInstalled(rel.SrcFeature))
								act = SelectionAction.Remove;
							break;
					}

					if (act == SelectionAction.AddLocal)
						relAction = SelectionAction.AddLocal;
					if (act == SelectionAction.Remove && relAction == SelectionAction.Null)
						relAction = SelectionAction.Remove;
					
				}
			}

			//relation action takes precence over user action

			if (relAction == SelectionAction.Null)
			{
				if (!feat.IsVisible)
				{
					//feature is invisible, when no feature is requested for it, all parts are automatically removed
					if (feat.State != SelectionState.Absent)
						ret = SelectionAction.Remove;
					else
						ret = SelectionAction.Null;
				}
				else if (feat.State != SelectionState.Local
					&& feat.ReadVersionFromRegistry() != null
					&& feat.Request != SelectionAction.Remove)
				{
				}
			}
			else
				ret = relAction;

			return ret;
		}

		/// <summary>
		/// Adjusts the base request against conditions in a fixed order. No request on a present
		/// feature whose install conditions fail becomes Remove. AddLocal whose install conditions
		/// fail becomes Remove if present and Null if absent. Any Remove, including one made by
		/// these steps, becomes Null when the uninstall conditions fail.
		/// </summary>
		protected override SelectionAction GetRequestInternal()
		{
			SelectionAction ret = base.GetRequestInternal();

			string strReason = string.Empty;
			if (ret == SelectionAction.Null && State != SelectionState.Absent)
			{
				if (!CanBeInstalled(ref strReason))
					ret = SelectionAction.Remove;
			}
			
			if (ret == SelectionAction.AddLocal && !CanBeInstalled(ref strReason))
			{
				if (State != SelectionState.Absent)
					ret = SelectionAction.Remove;
				else
					ret = SelectionAction.Null;
			}
			if (ret == SelectionAction.Remove && !CanBeUninstalled(ref strReason))
			{
				ret = SelectionAction.Null;		
			}

			return ret;
		}

		/// <summary>
		/// For a folder feature, any child result of AddLocal or Reinstall gives AddLocal,
		/// otherwise any Remove gives Remove, otherwise Null; other features return their own
		/// Request.
		/// </summary>
		public SelectionAction GetRequestRecursive()
		{
			SelectionAction ret = SelectionAction.Null;

			if (IsFolderFeature)
			{
				bool toadd = false;
				bool toremove = false;

				foreach (ProductFeature feat in ChildFeatures)
				{
					SelectionAction subRet = feat.GetRequestRecursive();
					if (subRet == SelectionAction.AddLocal || subRet == SelectionAction.Reinstall)
						toadd = true;
					else if (subRet == SelectionAction.Remove)
						toremove = true;
				}

				if (toadd)
					ret = SelectionAction.AddLocal;
				else if (toremove)
					ret = SelectionAction.Remove;
				else
					ret = SelectionAction.Null;
			}
			else
				ret = Request;

			return ret;
		}

        

		/// <summary>
		/// Takes the next request from ActionLogic, then bends it to the conditions. A blocked
		/// install becomes Null if the previous request was Remove and Remove otherwise. A blocked
		/// removal becomes AddLocal when the previous request was Null and install is allowed, and
		/// Null otherwise. SetRequest then propagates the result.
		/// </summary>
		public override ReasonDetails ToggleRequest()
		{
			SelectionAction req = Request;
			SelectionAction t = ActionLogic.ToggleRequest(req, State);

			string sReason = "";
			if (t == SelectionAction.AddLocal || t == SelectionAction.Reinstall)
			{
				if (!CanBeInstalled(ref sReason))
				{
					if (req == SelectionAction.Remove)
						t = SelectionAction.Null;
					else
						t = SelectionAction.Remove;
				}
			}
			if (t == SelectionAction.Remove && !CanBeUninstalled(ref sReason))
			{
				if (req == SelectionAction.Null && CanBeInstalled(ref sReason))
					t = SelectionAction.AddLocal;
				else
					t = SelectionAction.Null;		
			}
			return SetRequest(t);
		}

        /// <summary>
		/// Changes the request for all given features without user interaction and without recursion through subfeatures
		/// </summary>
		/// <param name="request">new request</param>
		/// <param name="features">features whos request shall be changed</param>
		/// <returns>rejected changes</returns>
		public static IEnumerable<ReasonDetails> SetMassRequest(SelectionAction request, List<ProductFeature> features)
        {
			List<ReasonDetails> ret = new List<ReasonDetails>();

            List<string> strFeatureList = new List<string>();
            foreach (ProductFeature f in features)
            {
                strFeatureList.Add(f.Name);
            }

            MessageSender.RaiseLogMessage(
                typeof(ProductFeature).Name,
                LogMessageSeverity.Verbose,
                string.Join(", ", strFeatureList.ToArray()),
                request.ToString(),
                "SetMassRequest()");

			#region SetRequest

			// Features handled so far in this batch; UpdateFeatureRelations later treats them as
			// already updated.
			List<ProductFeature> finished = new List<ProductFeature>();

			List<Product> triggerRelationUpdate = new List<Product>();

			foreach (ProductFeature feat in features)
			{
                // An AddLocal is skipped for a feature that an active Forbids relation from an
                // earlier feature in the same batch targets, so list order decides which of two
                // forbidding features wins.
                if (request == SelectionAction.AddLocal)
                {
                    bool forbidden = false;

                    foreach (var rel in feat.RelationTarget)
                    {
                        if (rel.IsActive && rel.RelationType == FeatureRelationType.Forbids && finished.Contains(rel.SrcFeature))
                        {
                            forbidden = true;
                            break;
                        }
                    }

                    if (forbidden)
                        continue;
                }

				ReasonDetails rd = feat.SetRequestInternal(request);
				ret.Add(rd);
				finished.Add(feat);
				if (!triggerRelationUpdate.Contains(feat.Product))
					triggerRelationUpdate.Add(feat.Product);

				//then toggle associated features
				SelectionAction act = SelectionAction.AddLocal;
				if (request == SelectionAction.AddLocal)
					act = SelectionAction.Remove;

				foreach (ProductFeature tf in feat.RelationToggle)
				{
					tf.SetRequestInternal(act);
					if (act == SelectionAction.AddLocal)
						act = SelectionAction.Remove;
				}
			}

			// Relations are recomputed once per product touched, after all requests in the batch
			// are set.
			foreach (Product prod in triggerRelationUpdate)
			{
                //first sync features as long as possible:
                UpdateFeatureRelations(prod, finished);
            }
            #endregion

			return ret;
		}


		/// <summary>
		/// Rejects installs and reinstalls whose conditions fail and removals whose uninstall
		/// conditions fail. A failed install condition whose value contains one of the four markers
		/// at an index above 0 gives StateCondition, and other install failures give Condition. The
		/// base check runs only when nothing was rejected here.
		/// </summary>
		public override ReasonDetails ConfirmStateChange(SelectionAction action)
		{
			string sReason = "";
			ReasonDetails rd = null;
			switch (action)
			{
				case SelectionAction.AddLocal:
				case SelectionAction.Reinstall:
                    LocalizedCondition failedCondition = null;
                    if (!CanBeInstalled(ref sReason, out failedCondition))
					{
                        if (failedCondition != null)
                        {
                            if (   failedCondition.ConditionValue.IndexOf("__UA_", StringComparison.OrdinalIgnoreCase) > 0
                                || failedCondition.ConditionValue.IndexOf("__US_", StringComparison.OrdinalIgnoreCase) > 0
                                || failedCondition.ConditionValue.IndexOf("__CA_", StringComparison.OrdinalIgnoreCase) > 0
                                || failedCondition.ConditionValue.IndexOf("__CS_", StringComparison.OrdinalIgnoreCase) > 0)
                                rd = new ReasonDetails(StateChangeForbiddenReason.StateCondition, this);
                        }

                        if (rd != null)
                            break;
                        
                        rd = new ReasonDetails(StateChangeForbiddenReason.Condition, this);
					}
					break;
				case SelectionAction.Remove:
					if (!CanBeUninstalled(ref sReason))
						rd = new ReasonDetails(StateChangeForbiddenReason.NotUninstallable, this);
					break;
			}

            if (rd == null)
			    rd = base.ConfirmStateChange(action);

			return rd;
		}

		/// <summary>
		/// A locked feature returns a Dependency reason unchanged. Removal of an advertised feature
		/// whose uninstall conditions fail becomes Null. The request goes to children when this is
		/// a folder feature or the request is Remove or Null, so AddLocal on a normal feature does
		/// not reach its children. Unlocked sync partners get the same request, toggle partners get
		/// the alternating request, and relations are then recomputed. The returned reason covers
		/// this feature only.
		/// </summary>
		public override ReasonDetails SetRequest(SelectionAction request)
		{
            SetContext("SetRequest()");
			
			 if (IsLocked)
			 {
				 RaiseLogMessage(string.Format("Ignoring request due to locked feature: {0} -> {1}", Name, request));
				 RestoreContext();
				 return new ReasonDetails(StateChangeForbiddenReason.Dependency, "Feature is locked");
			 }
			

			// Feature shall not be removed due to failed condition 
			string strReason=null;
			if (State == SelectionState.Advertise &&request == SelectionAction.Remove && !CanBeUninstalled(ref strReason))
				request = SelectionAction.Null;

			ReasonDetails rd = SetRequestInternal(request);

            if (IsFolderFeature || request == SelectionAction.Remove || request == SelectionAction.Null)
            {
                foreach (ProductFeature feat in ChildFeatures)
                {
                    feat.SetRequest(request);
                }
            }
			
			// This feature and the synced partners are passed as finished, so
			// UpdateFeatureRelations does not recompute and overwrite their requests.
			List<ProductFeature> finished = new List<ProductFeature>();
			finished.Add(this);

			foreach (ProductFeature tf in RelationSync.Keys)
			{
				if (!tf.GetIsLockedInternal(false))
				{
					tf.SetRequestInternal(request);
					finished.Add(tf);
				}
			}


			//first toggle associated features
			SelectionAction act = SelectionAction.AddLocal;
			if (request == SelectionAction.AddLocal)
				act = SelectionAction.Remove;

			foreach (ProductFeature tf in RelationToggle)
			{
				tf.SetRequestInternal(act);
				if (act == SelectionAction.AddLocal)
					act = SelectionAction.Remove;
			}

			//then sync features as long as possible:
			UpdateFeatureRelations(this.Product, finished);

			RestoreContext();
			return rd;
		}

        /// <summary>
        /// Same sequence as SetRequest, without the child cascade and without the Advertise and
        /// uninstall check.
        /// </summary>
        public ReasonDetails SetRequestNotRecursive(SelectionAction request)
        {
            SetContext("SetRequestNotRecursive()");

            if (IsLocked)
            {
                RaiseLogMessage(string.Format("Ignoring request due to locked feature: {0} -> {1}", Name, request));
                RestoreContext();
                return new ReasonDetails(StateChangeForbiddenReason.Dependency, "Feature is locked");
            }


            ReasonDetails rd = SetRequestInternal(request);

      
            List<ProductFeature> finished = new List<ProductFeature>();
            finished.Add(this);

            foreach (ProductFeature tf in RelationSync.Keys)
            {
                if (!tf.GetIsLockedInternal(false))
                {
                    tf.SetRequestInternal(request);
                    finished.Add(tf);
                }
            }


            //first toggle associated features
            SelectionAction act = SelectionAction.AddLocal;
            if (request == SelectionAction.AddLocal)
                act = SelectionAction.Remove;

            foreach (ProductFeature tf in RelationToggle)
            {
                tf.SetRequestInternal(act);
                if (act == SelectionAction.AddLocal)
                    act = SelectionAction.Remove;
            }

            //then sync features as long as possible:
            UpdateFeatureRelations(this.Product, finished);

            RestoreContext();
            return rd;
        }
        /// <summary>
        /// Copies the request to every other feature of the same name in the product environment
        /// before setting it here. m_bDirtyForRequest is true while this feature propagates, so a
        /// feature whose propagation is still running is not called again and mutual calls end.
        /// Without an environment, only the base request is set.
        /// </summary>
        private ReasonDetails SetRequestInternal( SelectionAction request)
        {
            if (Installer.ProductEnvironment != null)
            {
                this.m_bDirtyForRequest = true;
                // set the same request for all features installing the same setup unit
                foreach (ProductFeature feat in Installer.ProductEnvironment.FindFeatures(this.Name))
                {
                    if (feat != this)
                    {
                        if (!feat.m_bDirtyForRequest)
                        {
                            feat.SetRequestInternal( request);
                        }
                    }
                }
                this.m_bDirtyForRequest = false;
            }

            return base.SetRequest(request);
        }

        /// <summary>
        /// True only while SetRequestInternal is propagating from this feature.
        /// </summary>
        private bool m_bDirtyForRequest = false;


        /// <summary>
        /// Repeats passes until one updates nothing. Each pass recomputes every non-folder feature
        /// not yet updated whose active relations aimed at it, with bit 0 of their attributes
        /// clear, all come from features that are already updated. When a pass updates nothing but
        /// features remain, it checks pairs of Forbids relations that point at each other. Example:
        /// A forbids B and B forbids A; the first relation (source B) records B, and the second
        /// (source A, destination B) finds B, so A and B are both updated unless both intend to be
        /// installed.
        /// </summary>
        public static void UpdateFeatureRelations(Product prod, List<ProductFeature> alreadyUpdated)
        {
            prod.SetContext("UpdateFeatureRelations()");

            if (alreadyUpdated == null)
                alreadyUpdated = new List<ProductFeature>();

            int updateCount = 0;
            List<string> strUnupdatedFeatureList;

            // updateCount is counted per pass, so the loop ends on the first pass that updates
            // nothing.
            do
            {
                strUnupdatedFeatureList = new List<string>();

                updateCount = 0;

                // collect FORBIDDEN relations in case of unsatified dependencies
                var forbiddenRelations = new List<ProductFeatureRelation>();

                foreach (ProductFeature f in prod.Features)
                {
                    if (!f.IsFolderFeature && !alreadyUpdated.Contains(f))
                    {
                        bool depencyUnsatisfied = false;

                        foreach (ProductFeatureRelation rel in f.RelationTarget)
                        {
                            if (rel.IsActive && (rel.Attributes & 1) != 1 && !alreadyUpdated.Contains(rel.SrcFeature))
                            {
                                if (rel.RelationType == FeatureRelationType.Forbids)
                                    forbiddenRelations.Add(rel);

                                depencyUnsatisfied = true;
                                break;
                            }
                        }

                        if (!depencyUnsatisfied)
                        {
                            updateCount = UpdateSingleFeature(alreadyUpdated, updateCount, f);
                        }

                        else
                        {
                            strUnupdatedFeatureList.Add(f.Name);
                        }
                    }
                }

                // Reached only when the ordering pass is stuck; this is the only way features held
                // up by a cycle of Forbids relations get updated.
                if (strUnupdatedFeatureList.Count > 0 && updateCount == 0)
                {
                    // try to correct wrong product strucuture

                    var processedSourceFeatures = new List<ProductFeature>();

                    foreach (ProductFeatureRelation rel in forbiddenRelations)
                    {
                        if (processedSourceFeatures.Contains(rel.DstFeature))
                        {
                            if (!ActionLogic.IntendsToBeInstalled(rel.SrcFeature) || !ActionLogic.IntendsToBeInstalled(rel.DstFeature))
                            {
                                updateCount = UpdateSingleFeature(alreadyUpdated, updateCount, rel.SrcFeature);
                                updateCount = UpdateSingleFeature(alreadyUpdated, updateCount, rel.DstFeature);
                            }
                        }
                        else
                            processedSourceFeatures.Add(rel.SrcFeature);
                    }
                }

            } while (updateCount > 0);

            // Lists the features that remained in the last pass.
            if (strUnupdatedFeatureList.Count > 0)
            {
                prod.RaiseLogMessage(LogMessageSeverity.Verbose, "Some features could not be updated due to wrong relation order: " + string.Join(", ", strUnupdatedFeatureList.ToArray()));
            }

            prod.RestoreContext();
        }

        /// <summary>
        /// The count goes up even when the request does not change, so each call keeps the outer
        /// loop running. When the computed request differs, it is set on f and on each unlocked
        /// sync partner, and those partners are marked updated as well.
        /// </summary>
        private static int UpdateSingleFeature(List<ProductFeature> alreadyUpdated, int updatedCount, ProductFeature f)
        {
            updatedCount++;
            //calc request from feature relations and update request if changed
            SelectionAction relReq = CalculateRequestFromRelations(f);
            if (f.Request != relReq)
            {
                f.SetRequestInternal( relReq);
                //synchronize associated features
                foreach (ProductFeature tf in f.RelationSync.Keys)
                {
                    if (!tf.GetIsLockedInternal(false))
                    {
                        tf.SetRequestInternal( relReq);
                        if (!alreadyUpdated.Contains(tf))
                            alreadyUpdated.Add(tf);
                    }
                }
            }

            alreadyUpdated.Add(f);
            return updatedCount;
        }


		protected override bool GetIsLockedInternal()
		{
			return GetIsLockedInternal(true);
		}
		/// <summary>
		/// Rebuilds LockedBy on every call. The feature is locked when it cannot accept requests,
		/// or when its action is Remove and its install conditions fail so it could not be added
		/// back. With recursive, sync partners with attribute bit 0 clear and all toggle partners
		/// are checked non-recursively, so the check reaches one hop. An active Requires or Forbids
		/// relation aimed at it, whose source intends install and whose attribute bit 0 is clear,
		/// always locks it.
		/// </summary>
		private bool GetIsLockedInternal(bool recursive)
		{
			LockedBy = new List<InstallableItemLock>();

			bool ret = base.GetIsLockedInternal();

			string strReason = "";
			ret = !CanAcceptRequests(ref strReason);
			if (ret)
				LockedBy.Add(new InstallableItemLock(InstallableItemLock.LockLevel.condition, strReason));

			if (!ret && Action == SelectionAction.Remove)
			{
				ret = !CanBeInstalled(ref strReason);
				if (ret)
					LockedBy.Add(new InstallableItemLock(InstallableItemLock.LockLevel.condition, strReason));
			}

			if (recursive)
			{
				foreach (ProductFeature sf in RelationSync.Keys)
				{
					int rt = RelationSync[sf];
					 if ((rt & 1) != 1)
					{
						if (sf.GetIsLockedInternal(false))
						{
							ret = true;
							LockedBy.Add(new InstallableItemLock(InstallableItemLock.LockLevel.relation, sf.Title));
						}
					}
				}
			}

			if (recursive)
			{
				foreach (ProductFeature tf in RelationToggle)
				{
					if (tf.GetIsLockedInternal( false))
					{
						ret = true;
						LockedBy.Add(new InstallableItemLock(InstallableItemLock.LockLevel.relation, tf.Title));
					}
				}
			}

			//lock this feature upon unacceptable relations from other features
			foreach (ProductFeatureRelation rel in RelationTarget)
			{
				if (rel.IsActive)
				{
					if (   rel.RelationType == FeatureRelationType.Requires 
						|| rel.RelationType == FeatureRelationType.Forbids)
					{
						if (ActionLogic.IntendsToBeInstalled(rel.SrcFeature))
						{
							 if ((rel.Attributes & 1) != 1)
							{
								ret = true;
								LockedBy.Add(new InstallableItemLock(InstallableItemLock.LockLevel.relation, rel.SrcFeature.Title));
							}
						}
					}
				}
			}

			if (recursive && IsLocked1)
				ret = true;

			return ret;
		}

		protected override InstallState GetInstallState()
		{
			return m_InstallState;
		}

		/// <summary>
		/// Gives the feature line, then each part's lines indented with a tab (or a note that there
		/// are none), then a blank line.
		/// </summary>
		public override List<string> GetStringRepresentation()
		{
			List<string> retVal = new List<string>();
			retVal.Add(ToString());
			if (Parts.Count > 0)
			{
				retVal.Add("Components:");
				foreach (InstallableItemRelation relat in Parts)
				{
					foreach (string str in relat.Item.GetStringRepresentation())
					{
						retVal.Add("\t" + str);
					}
				}
			}
			else
				retVal.Add("No components present.");
			retVal.Add(string.Empty);

			return retVal;
		}

		/// <summary>
		/// Name from the row followed by the install state; a placeholder text when not
		/// initialized.
		/// </summary>
		public override string ToString()
		{            
            string ret = "Not initialized ProductFeature";
            if (null != m_FeatureRow)
            {
                ret = m_FeatureRow.Feature;
                ret = ret + ". InstallState: " + InstallState.ToString();
            }

            return ret;
		}

		protected override string GetName()
		{
			string retVal = @"NONAME";
            if (null != m_FeatureRow)
                retVal = m_FeatureRow.Feature;

			return retVal;
		}

		/// <summary>
		/// A visible, advertised feature with edition parts and no pending request counts as in
		/// use; otherwise the base rule decides.
		/// </summary>
		public override bool IsInUse()
		{
            if (this.State == SelectionState.Advertise && this.ContainsPlusParts() && this.IsVisible && this.Request == SelectionAction.Null)
                return true;
            return base.IsInUse();
		}
    }
}
