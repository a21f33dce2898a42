using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    /// <summary>
    /// Which MSI features of a setup package are to be added, removed or kept, from the requests of the
    /// product components that contain the package and the feature states of the installed product.
    /// </summary>
    public class SetupPackageChanges : MessageSender
    {
        /// <summary>Features to install (ADDLOCAL).</summary>
        public List<string> FeaturesAdd { get; } = new List<string>();
        /// <summary>Features to remove (REMOVE).</summary>
        public List<string> FeaturesRemove { get; } = new List<string>();
        /// <summary>Features that are local after the operation (REINSTALL).</summary>
        public List<string> FeaturesLocal { get; } = new List<string>();
        /// <summary>True if features are added or removed.</summary>
        public bool IsFeatureChanged => FeaturesAdd.Count > 0 || FeaturesRemove.Count > 0;

        /// <summary>
        /// Logs the result by default.
        /// </summary>
        public SetupPackageChanges(SetupUnitFromBundle unit, bool sameProduct) : this(unit, sameProduct, true) { }

        /// <param name="sameProduct">the installed product has the package's product code: its feature states count</param>
        /// <param name="writeLog">log the result</param>
        public SetupPackageChanges(SetupUnitFromBundle unit, bool sameProduct, bool writeLog) : base("SetupPackageChanges")
        {
            // Without an MsiSetupPlus nothing counts as installed, so every wanted feature is
            // added and none are removed.
            MsiSetupPlus msi = unit.MsiSetup as MsiSetupPlus;
            List<string> named = new List<string>();
            foreach (ProductFile file in unit.Containers)
                foreach (ProductComponent comp in file.Containers)
                {
                    // A component wants its features when it will be added or reinstalled, or when
                    // it is Local and has no pending action.
                    bool wanted = comp.Action == SelectionAction.AddLocal || comp.Action == SelectionAction.Reinstall
                                  || (comp.Action == SelectionAction.Null && comp.State == SelectionState.Local);
                    foreach (string feature in comp.Features)
                    {
                        // Features keep their first-seen order without duplicates. A feature
                        // shared by several components is local if any of them wants it.
                        if (!named.Contains(feature)) named.Add(feature);
                        if (wanted && !FeaturesLocal.Contains(feature)) FeaturesLocal.Add(feature);
                    }
                }
            foreach (string feature in named)
            {
                // Only locally installed features of the same product count. With sameProduct
                // false, every wanted feature lands in FeaturesAdd.
                bool installed = sameProduct && msi != null && msi.Features.ContainsKey(feature)
                                 && msi.Features[feature].FeatureState == INSTALLSTATE.INSTALLSTATE_LOCAL;
                bool wanted = FeaturesLocal.Contains(feature);
                // A feature that is wanted and already installed appears only in FeaturesLocal.
                if (wanted && !installed) FeaturesAdd.Add(feature);
                if (!wanted && installed) FeaturesRemove.Add(feature);
            }
            if (writeLog) RaiseLogMessage(LogMessageSeverity.Debug, unit.Name + ": " + ToString());
        }

        public override string ToString()
        {
            return string.Format("Add: {0}; Remove: {1}; Local: {2}", string.Join(",", FeaturesAdd), string.Join(",", FeaturesRemove), string.Join(",", FeaturesLocal));
        }
    }
}
