using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    /// <summary>
    /// Relation of a plus package (parent setup unit of a product) to a classic global component
    /// (child setup unit of the same product that is a classic MSI component).
    /// </summary>
    public class ProductRelation
    {
        #region private members
        /// <summary>
        /// The SPF fields hold unit names: GetRelations passes SetupUnit.Name for both the parent
        /// and the child.
        /// </summary>
        private readonly string m_ParentSPF;
        private readonly string m_ChildSPF;
        private readonly string m_ShortName;
        private readonly string m_ClientEntry;
        private readonly bool m_Critical;
        private readonly bool m_NeedChildAfter;
        #endregion

        /// <summary>Creates a relation.</summary>
        public ProductRelation(string parentSpf, string childSpf, string shortName, string clientEntry, bool critical, bool needChildAfter)
        {
            m_ParentSPF = parentSpf;
            m_ChildSPF = childSpf;
            m_ShortName = shortName;
            m_ClientEntry = clientEntry;
            m_Critical = critical;
            m_NeedChildAfter = needChildAfter;
        }

        #region properties
        /// <summary>SPF code of the plus package.</summary>
        public string ParentSPF { get { return m_ParentSPF; } }

        /// <summary>SPF code of the global component.</summary>
        public string ChildSPF { get { return m_ChildSPF; } }

        /// <summary>Registry short name (RK_AUTSW key) of the global component.</summary>
        public string ShortName { get { return m_ShortName; } }

        /// <summary>Name of the client entry the plus package registers at the global component.</summary>
        public string ClientEntry { get { return m_ClientEntry; } }

        /// <summary>True if a failure of the global component is critical for the plus package.</summary>
        public bool Critical { get { return m_Critical; } }

        /// <summary>True if the global component has to be processed after the plus package.</summary>
        public bool NeedChildAfter { get { return m_NeedChildAfter; } }
        #endregion

        /// <summary>
        /// Reads the relations from the products of the environment: a classic component unit of a product is
        /// a child of every other unit of that product that shares a product feature with it. The client entry
        /// is the product code; NeedChildAfter comes from the package's CLASSICCOMP condition of the component.
        /// </summary>
        public static List<ProductRelation> GetRelations(ProductEnvironment environ)
        {
            // Never returns null. A null environment gives an empty list.
            List<ProductRelation> relations = new List<ProductRelation>();
            if (environ == null)
                return relations;

            // Holds "parent|child" name keys across all products. A pair found in a second product
            // is skipped, so it keeps the client entry of the first product that produced it.
            List<string> known = new List<string>();
            foreach (Product product in environ.Products)
            {
                List<SetupUnit> components = new List<SetupUnit>();
                List<SetupUnit> packages = new List<SetupUnit>();
                // Any unit that is not a classic component counts as a package, so packages are
                // paired with every component of the same product.
                foreach (SetupUnit su in product.SetupUnitsThisProduct)
                {
                    if (IsClassicComponent(su))
                        components.Add(su);
                    else
                        packages.Add(su);
                }

                // Falls back to the product name when the product code is null or empty.
                string clientEntry = string.IsNullOrEmpty(product.ProductCode) ? product.Name : product.ProductCode;
                foreach (SetupUnit pp in packages)
                {
                    foreach (SetupUnit gc in components)
                    {
                        string id = pp.Name + "|" + gc.Name;
                        // A package and a component of one product are related only when they
                        // share at least one product feature.
                        if (known.Contains(id) || !ShareFeature(pp, gc))
                            continue;
                        known.Add(id);

                        MsiSetup msi = gc.MsiSetup as MsiSetup;
                        // Falls back to the unit name when the unit has no MsiSetup or its
                        // RegKeyShortName is empty.
                        string shortName = msi != null && !string.IsNullOrEmpty(msi.RegKeyShortName) ? msi.RegKeyShortName : gc.Name;
                        SetupUnitFromBundle gcBundle = gc as SetupUnitFromBundle;
                        // A component that does not come from a bundle is always treated as
                        // critical.
                        bool critical = gcBundle == null || new SetupUnitInfo(gcBundle).Critical;
                        relations.Add(new ProductRelation(pp.Name, gc.Name, shortName, clientEntry, critical, NeedsChildAfter(pp, gc)));
                    }
                }
            }
            return relations;
        }

        /// <summary>True if a CLASSICCOMP condition of the package (ADS_LANLENOR_Conditions) names the component with CriticalFlag.NeedGCAfter.</summary>
        private static bool NeedsChildAfter(SetupUnit pp, SetupUnit gc)
        {
            MsiSetupPlus plus = pp.MsiSetup as MsiSetupPlus;
            if (plus == null || plus.Conditions == null)
                return false;
            foreach (ConditionItem condition in plus.Conditions)
            {
                // The condition text is matched to the unit name case-insensitively. Only the
                // first matching CLASSICCOMP condition counts; later ones are never read.
                if (condition.Name == ConditionType.CLASSICCOMP && string.Equals(condition.Condition, gc.Name, StringComparison.OrdinalIgnoreCase))
                    return condition.Critical.IsSet(CriticalFlag.NeedGCAfter);
            }
            return false;
        }

        /// <summary>True if both units belong to one product feature (unit, product file, component, feature).</summary>
        private static bool ShareFeature(SetupUnit first, SetupUnit second)
        {
            List<InstallableItem> features = GetFeatures(first);
            foreach (InstallableItem feature in GetFeatures(second))
            {
                if (features.Contains(feature))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Walks exactly three container levels, unit to file to component to feature. Only
        /// ProductFeature items at the third level are collected, without duplicates.
        /// </summary>
        private static List<InstallableItem> GetFeatures(SetupUnit su)
        {
            List<InstallableItem> features = new List<InstallableItem>();
            foreach (InstallableItem file in su.Containers)
                foreach (InstallableItem component in file.Containers)
                    foreach (InstallableItem feature in component.Containers)
                        if (feature is ProductFeature && !features.Contains(feature))
                            features.Add(feature);
            return features;
        }

        /// <summary>True for a classic MSI component (the units AdsWorkerClassicComponent executes).</summary>
        public static bool IsClassicComponent(SetupUnit su)
        {
            // Both flags must be set. A unit with only one of them is not a classic component.
            int mask = (int)(UnitType.GeneralComponent | UnitType.Msi);
            return su != null && ((int)su.SetupClass & mask) == mask;
        }

        public override string ToString()
        {
            return string.Format("{0} -> {1} (client entry {2}, critical {3})", m_ParentSPF, m_ChildSPF, m_ClientEntry, m_Critical);
        }
    }
}
