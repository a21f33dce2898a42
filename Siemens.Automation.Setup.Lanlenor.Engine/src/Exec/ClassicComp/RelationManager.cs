/*
 * Keeps an in-memory dataset of global components, plus packages and the relations between them,
 * with each row keyed by its SPF code. The registry methods look up a global component row by SPF
 * code and pass its RK_AUTSWKey to RegistryManager. When the code is not in the dataset they
 * return null or false without touching the registry. AddRelation and the AddOrGet methods build
 * the dataset by creating missing rows. SetExpectedStatusChange accumulates status flags on those
 * rows, and ResetRelations discards all of them.
 */
using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    public class RelationManager
    {
        // use SPF Code for GlobalComponent
        // use RK_AUTSWKey for GlobalComponent

        // use SPF Code for PlusPackage
        private BundleDependencies _ds;

        /// <summary>
        /// Returns null both when the SPF code has no global component row and when RegistryManager
        /// reports no release.
        /// </summary>
        public string GetReleaseOfComponent(string SPFCode)
        {
            string release = null;
            BundleDependencies.GlobalComponentRow gcr = _ds.GlobalComponent.FindBySPFCode(SPFCode);
            if (gcr != null)
            {
                release = RegistryManager.GetReleaseOfComponent(gcr.RK_AUTSWKey);
            }
            return release;
        }

        // Data set helper functions

        public bool IsComponentInstalled(string SPFCode)
        {
            // An empty release counts as not installed, the same as null.
            return !string.IsNullOrEmpty(GetReleaseOfComponent(SPFCode));
        }

        /// <summary>
        /// Returns null for an unknown SPF code, so callers must check before iterating.
        /// </summary>
        public string[] GetClientEntries(string SPFCode)
        {
            string[] cliententries = null;

            BundleDependencies.GlobalComponentRow gcr = _ds.GlobalComponent.FindBySPFCode(SPFCode);
            if (gcr != null)
            {
                cliententries = RegistryManager.GetClientEntries(gcr.RK_AUTSWKey);
            }
            return cliententries;
        }

        /// <summary>
        /// Returns null for an unknown SPF code.
        /// </summary>
        public string GetUninstallString(string SPFCode)
        {
            BundleDependencies.GlobalComponentRow gcr = _ds.GlobalComponent.FindBySPFCode(SPFCode);
            if (gcr != null)
            {
                return RegistryManager.GetUninstallString(gcr.RK_AUTSWKey);
            }
            return null;
        }

        /// <summary>
        /// Returns false for an unknown SPF code without querying the registry.
        /// </summary>
        public bool ClientEntryExists(string SPFCode, string clientEntry)
        {
            bool exists = false;

            BundleDependencies.GlobalComponentRow gcr = _ds.GlobalComponent.FindBySPFCode(SPFCode);
            if (gcr != null)
            {
                exists = RegistryManager.ClientEntryExists(gcr.RK_AUTSWKey, clientEntry);
            }

            return exists;
        }

        /// <summary>
        /// Removes only the registry entry; the dataset row stays in place.
        /// </summary>
        public bool RemoveComponentEntry(string SPFCode)
        {
            bool success = false;

            BundleDependencies.GlobalComponentRow gcr = _ds.GlobalComponent.FindBySPFCode(SPFCode);
            if (gcr != null)
            {
                success = RegistryManager.RemoveComponentEntry(gcr.RK_AUTSWKey);
            }

            return success;
        }

        /// <summary>
        /// Returns false for an unknown SPF code.
        /// </summary>
        public bool RemoveClientEntry(string SPFCode, string clientEntry)
        {
            bool success = false;

            BundleDependencies.GlobalComponentRow gcr = _ds.GlobalComponent.FindBySPFCode(SPFCode);
            if (gcr != null)
            {
                success = RegistryManager.RemoveClientEntry(gcr.RK_AUTSWKey, clientEntry);
            }

            return success;
        }

        public bool AddClientEntry(string SPFCode, string clientEntry)
        {
            // Calls the three-argument overload with forceKeyCretion set to false.
            return AddClientEntry(SPFCode, clientEntry, false);
        }

        /// <summary>
        /// Returns false for an unknown SPF code; forceKeyCretion is passed unchanged to
        /// RegistryManager.
        /// </summary>
        public bool AddClientEntry(string SPFCode, string clientEntry, bool forceKeyCretion)
        {
            bool success = false;

            BundleDependencies.GlobalComponentRow gcr = _ds.GlobalComponent.FindBySPFCode(SPFCode);
            if (gcr != null)
            {
                success = RegistryManager.AddClientEntry(gcr.RK_AUTSWKey, clientEntry, forceKeyCretion);
            }

            return success;
        }

        /// <summary>
        /// Exposes the live dataset, so changes made by callers affect this manager.
        /// </summary>
        public BundleDependencies DataSet
        {
            get { return _ds; }
        }

        public void ResetRelations()
        {
            // Drops every component, package and relation row, including any accumulated expected
            // status changes.
            _ds = new BundleDependencies();
        }

        /// <summary>
        /// Status values are merged as flags with OR, never replaced. If the row holds A and status
        /// is B, it ends up holding A|B. The return value is the merged result boxed as an object.
        /// </summary>
        public object SetExpectedStatusChange(string spfCode, BundleItemStatusChange status)
        {
            BundleItemStatusChange bisc = BundleItemStatusChange.NoChange;

            BundleDependencies.GlobalComponentRow GlobalComponentRow = _ds.GlobalComponent.FindBySPFCode(spfCode);
            if (GlobalComponentRow != null)
            {
                bisc = (BundleItemStatusChange)GlobalComponentRow.ExpectedStatusChange;
                bisc |= status;
                GlobalComponentRow.ExpectedStatusChange = (int)bisc;
            }
            else
            {
                // Checked only when no global component row has this code, so a code present in
                // both tables updates only the global component.
                BundleDependencies.PlusPackageRow PlusPackageRow = _ds.PlusPackage.FindBySPFCode(spfCode);
                if (PlusPackageRow != null)
                {
                    bisc = (BundleItemStatusChange)PlusPackageRow.ExpectedStatusChange;
                    bisc |= status;
                    PlusPackageRow.ExpectedStatusChange = (int)bisc;
                }
            }
            // Stays NoChange when neither table has the code, and nothing is stored.
            return bisc;
        }

        // return the GlobalComponentRow that was created or found
        public BundleDependencies.GlobalComponentRow AddOrGetGlobalComponent(string spfCode)
        {
            // Uses the SPF code as the registry key too.
            return AddOrGetGlobalComponent(spfCode, spfCode);
        }

        // return the GlobalComponentRow that was created or found
        public BundleDependencies.GlobalComponentRow AddOrGetGlobalComponent(string spfCode, string rkAutswKey)
        {
            // Throws even when a row might exist, because an empty code cannot be a valid key.
            if (string.IsNullOrEmpty(spfCode))
                throw new Exception("GlobalComponentManagement.RelationManager.AddGlobalComponent - cannot create GlobalComponent with empty SPF Code");

            // An empty registry key falls back to the SPF code. An existing row keeps its original
            // key even if a different one is passed.
            if (string.IsNullOrEmpty(rkAutswKey))
                rkAutswKey = spfCode;

            BundleDependencies.GlobalComponentRow GlobalComponentRow = _ds.GlobalComponent.FindBySPFCode(spfCode);
            if (GlobalComponentRow == null)
            {
                GlobalComponentRow = _ds.GlobalComponent.NewGlobalComponentRow();
                GlobalComponentRow.SPFCode = spfCode;
                GlobalComponentRow.RK_AUTSWKey = rkAutswKey;
                // Captured once, when the row is created; later installs do not update it.
                GlobalComponentRow.InstalledBefore = RegistryManager.IsComponentInstalled(rkAutswKey);
                _ds.GlobalComponent.AddGlobalComponentRow(GlobalComponentRow);
            }
            return GlobalComponentRow;
        }

        public BundleDependencies.PackageComponentRelationRow AddRelation(string spfCodePP, string spfCodeGC)
        {
            // An existing relation is returned unchanged. Its component and package rows are then
            // not created or checked.
            BundleDependencies.PackageComponentRelationRow pcrr = _ds.PackageComponentRelation.FindBySPFCodePPSPFCodeGC(spfCodePP, spfCodeGC);
            if (pcrr == null)
            {
                // Both parent rows are ensured first because the new relation row links to them;
                // this throws when either code is empty.
                BundleDependencies.GlobalComponentRow GlobalComponentRow = AddOrGetGlobalComponent(spfCodeGC);
                BundleDependencies.PlusPackageRow PlusPackageRow = AddOrGetPlusPackage(spfCodePP);

                pcrr = _ds.PackageComponentRelation.NewPackageComponentRelationRow();
                pcrr.GlobalComponentRow = GlobalComponentRow;
                pcrr.PlusPackageRow = PlusPackageRow;

                _ds.PackageComponentRelation.AddPackageComponentRelationRow(pcrr);
            }
            return pcrr;
        }

        // return the PlusPackageRow that was created or found
        public BundleDependencies.PlusPackageRow AddOrGetPlusPackage(string spfCode)
        {
            // Uses the SPF code as the display name.
            return AddOrGetPlusPackage(spfCode, spfCode);
        }

        // return the PlusPackageRow that was created or found
        public BundleDependencies.PlusPackageRow AddOrGetPlusPackage(string spfCode, string displayName)
        {
            if (string.IsNullOrEmpty(spfCode))
                throw new Exception("GlobalComponentManagement.RelationManager.AddPlusPackage - cannot create PlusPackage with empty SPF Code");

            // Applies only to a new row; an existing row keeps its display name.
            if (string.IsNullOrEmpty(displayName))
                displayName = spfCode;

            BundleDependencies.PlusPackageRow PlusPackageRow = _ds.PlusPackage.FindBySPFCode(spfCode);
            if (PlusPackageRow == null)
            {
                PlusPackageRow = _ds.PlusPackage.NewPlusPackageRow();
                PlusPackageRow.SPFCode = spfCode;
                PlusPackageRow.DisplayName = displayName;
                _ds.PlusPackage.AddPlusPackageRow(PlusPackageRow);
            }
            return PlusPackageRow;
        }

        public RelationManager()
        {
            _ds = new BundleDependencies();
        }
    }
}
