// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.MsiH of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// msi.dll is absent: databases are read through libmsi, installations are recorded in the registry (MsiProductStore).
using System;
using System.Collections.Generic;
using System.IO;

namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>
    /// The Windows Installer functions the setup calls: logging and UI level, sessions on packages (sequences,
    /// conditions, feature states), transforms, queries on installed products and patches, and installation.
    /// </summary>
    public static partial class MsiH
    {
        #region Fields

        private static readonly object s_Sync = new object();
        private static INSTALLUILEVEL s_UILevel = INSTALLUILEVEL.INSTALLUILEVEL_DEFAULT;
        private static string s_LogFile;
        private static INSTALLOGMODE s_LogMode;
        [ThreadStatic]
        private static string s_LastError;

        #endregion

        #region Logging, UI, errors

        /// <summary>Sets the log file of later installations (null stops logging).</summary>
        public static MSIERROR MsiEnableLog(INSTALLOGMODE logMode, string logFile, INSTALLLOGATTRIBUTES logAttributes)
        {
            lock (s_Sync)
            {
                s_LogFile = string.IsNullOrEmpty(logFile) ? null : Msi.Database.NativePath(logFile);
                s_LogMode = logMode;
                if (s_LogFile == null)
                    return MSIERROR.ERROR_SUCCESS;
                try
                {
                    // APPEND is the only attribute read here; msi.dll also honours FLUSHEACHLINE,
                    // which this method ignores, though Log writes each line with its own append
                    // anyway.
                    if ((logAttributes & INSTALLLOGATTRIBUTES.APPEND) == 0)
                        File.WriteAllText(s_LogFile, string.Empty);
                }
                catch (Exception ex)
                {
                    s_LogFile = null;
                    SetLastError(ex.Message);
                    return MSIERROR.ERROR_INVALID_PARAMETER;
                }
                return MSIERROR.ERROR_SUCCESS;
            }
        }

        /// <summary>Sets the UI level of later installations; returns the previous one.</summary>
        public static INSTALLUILEVEL MsiSetInternalUI(INSTALLUILEVEL uiLevel, ref IntPtr hWnd)
        {
            // hWnd is neither read nor written here, whereas msi.dll makes the window it points to
            // the owner of its UI and hands back the previous owner through it.
            INSTALLUILEVEL old = s_UILevel;
            if (uiLevel != INSTALLUILEVEL.INSTALLUILEVEL_NOCHANGE)
                s_UILevel = uiLevel;
            return old;
        }

        /// <summary>Text of the last error of this thread ("" if none).</summary>
        public static string GetExtendedErrorInfo()
        {
            return s_LastError ?? string.Empty;
        }

        internal static INSTALLUILEVEL UILevel
        {
            get { return s_UILevel; }
        }

        internal static void SetLastError(string message)
        {
            s_LastError = message;
        }

        internal static SetupMsiException Fail(MSIERROR error, string message)
        {
            SetLastError(message);
            return new SetupMsiException(error, message);
        }

        /// <summary>Writes a line to the log file if its kind is enabled.</summary>
        internal static void Log(INSTALLOGMODE kind, string line)
        {
            string file = s_LogFile;
            if (file == null || (s_LogMode & kind) == 0)
                return;
            try
            {
                lock (s_Sync)
                    File.AppendAllText(file, string.Format("MSI (s) [{0:HH:mm:ss:fff}]: {1}{2}", DateTime.Now, line, Environment.NewLine));
            }
            catch (IOException)
            {
                // the log is best effort as with msi.dll
            }
        }

        #endregion

        #region Handles and sessions

        /// <summary>Closes any handle (database, view, record, summary information, session).</summary>
        public static MSIERROR MsiCloseHandle(IntPtr handle)
        {
            Msi.MsiHandle h = Msi.MsiHandle.FromHandle(handle);
            if (h == null)
                return MSIERROR.ERROR_INVALID_HANDLE;
            h.Close();
            return MSIERROR.ERROR_SUCCESS;
        }

        /// <summary>Opens a session on a package path or on an open database ("#handle").</summary>
        public static MSIERROR MsiOpenPackageEx(string packagePath, uint options, out IntPtr hInstall)
        {
            // options is ignored, so the session always reads what is recorded for installed
            // products; with MSIOPENPACKAGEFLAGS_IGNOREMACHINESTATE, msi.dll opens the package
            // without looking at the machine's state.
            hInstall = IntPtr.Zero;
            Msi.Database database = null;
            bool owns = false;
            long number;
            try
            {
                if (packagePath != null && packagePath.StartsWith("#") && long.TryParse(packagePath.Substring(1), out number))
                {
                    database = Msi.MsiHandle.FromHandle(new IntPtr(number)) as Msi.Database;
                    if (database == null)
                        return MSIERROR.ERROR_INVALID_HANDLE;
                }
                else
                {
                    if (string.IsNullOrEmpty(packagePath) || !File.Exists(Msi.Database.NativePath(packagePath)))
                        return MSIERROR.ERROR_INSTALL_PACKAGE_OPEN_FAILED;
                    database = new Msi.Database(packagePath, Msi.OpenDatabase.ReadOnly);
                    owns = true;
                }
                Msi.MsiSession session = new Msi.MsiSession(database, owns, null);
                hInstall = session.InternalHandle;
                return MSIERROR.ERROR_SUCCESS;
            }
            catch (SetupMsiException ex)
            {
                if (owns)
                    database.Close();
                return ex.Error;
            }
            catch (Exception ex)
            {
                SetLastError(ex.Message);
                if (owns && database != null)
                    database.Close();
                return MSIERROR.ERROR_INSTALL_PACKAGE_INVALID;
            }
        }

        /// <summary>Runs the actions of a sequence table in the session.</summary>
        public static MSIERROR MsiSequence(IntPtr hInstall, string table, int sequenceMode)
        {
            Msi.MsiSession session = Msi.MsiHandle.FromHandle(hInstall) as Msi.MsiSession;
            if (session == null)
                return MSIERROR.ERROR_INVALID_HANDLE;
            try
            {
                return session.RunSequence(table);
            }
            catch (SetupMsiException ex)
            {
                Log(INSTALLOGMODE.ERROR, ex.Message);
                return ex.Error;
            }
        }

        /// <summary>Evaluates a condition in the session: 0 false, 1 true, 2 none (empty), 3 error.</summary>
        public static int MsiEvaluateCondition(IntPtr hInstall, string condition)
        {
            Msi.MsiSession session = Msi.MsiHandle.FromHandle(hInstall) as Msi.MsiSession;
            return session == null ? 3 : session.EvaluateCondition(condition);
        }

        /// <summary>Installed and action state of a feature in the session.</summary>
        public static MSIERROR MsiGetFeatureState(IntPtr hInstall, string feature, out INSTALLSTATE installState, out INSTALLSTATE actionState)
        {
            installState = INSTALLSTATE.INSTALLSTATE_UNKNOWN;
            actionState = INSTALLSTATE.INSTALLSTATE_UNKNOWN;
            Msi.MsiSession session = Msi.MsiHandle.FromHandle(hInstall) as Msi.MsiSession;
            if (session == null)
                return MSIERROR.ERROR_INVALID_HANDLE;
            if (feature == null || !session.InstalledStates.ContainsKey(feature))
                return MSIERROR.ERROR_UNKNOWN_FEATURE;
            installState = session.InstalledStates[feature];
            actionState = session.ActionStates[feature];
            return MSIERROR.ERROR_SUCCESS;
        }

        /// <summary>Applies a transform file to an open database.</summary>
        public static MSIERROR MsiDatabaseApplyTransform(IntPtr hDatabase, string transformFile, MSITRANSFORMERRORCONDITIONS errorConditions)
        {
            // errorConditions is not passed on; msi.dll uses these flags to suppress the named
            // kinds of transform error.
            Msi.Database database = Msi.MsiHandle.FromHandle(hDatabase) as Msi.Database;
            if (database == null)
                return MSIERROR.ERROR_INVALID_HANDLE;
            try
            {
                database.ApplyTransform(transformFile);
                return MSIERROR.ERROR_SUCCESS;
            }
            catch (SetupMsiException ex)
            {
                return ex.Error;
            }
        }

        #endregion

        #region Queries on installed products and patches

        /// <summary>A property of an installed product (MsiGetProductInfo).</summary>
        public static MSIERROR GetProductInfo(string productCode, INSTALLPROPERTY property, out string value)
        {
            value = string.Empty;
            if (Msi.MsiProductStore.Normalize(productCode) == null)
                return MSIERROR.ERROR_INVALID_PARAMETER;
            if (!Msi.MsiProductStore.IsInstalled(productCode))
                return MSIERROR.ERROR_UNKNOWN_PRODUCT;
            string v = Msi.MsiProductStore.GetValue(productCode, PropertyName(property));
            if (v == null || property == INSTALLPROPERTY.INSTALLPROPERTY_PATCHSTATE || property == INSTALLPROPERTY.INSTALLPROPERTY_DISPLAYNAME)
                return MSIERROR.ERROR_UNKNOWN_PROPERTY;
            value = v;
            return MSIERROR.ERROR_SUCCESS;
        }

        /// <summary>A property of a patch applied to a product (MsiGetPatchInfoEx).</summary>
        public static MSIERROR GetPatchInfo(string patchCode, string productCode, INSTALLPROPERTY property, out string value)
        {
            value = string.Empty;
            if (Msi.MsiProductStore.Normalize(patchCode) == null || Msi.MsiProductStore.Normalize(productCode) == null)
                return MSIERROR.ERROR_INVALID_PARAMETER;
            if (!Msi.MsiProductStore.IsInstalled(productCode))
                return MSIERROR.ERROR_UNKNOWN_PRODUCT;
            if (Msi.MsiProductStore.GetPatchValue(productCode, patchCode, Msi.MsiProductStore.State) == null)
                return MSIERROR.ERROR_UNKNOWN_PATCH;
            string v = Msi.MsiProductStore.GetPatchValue(productCode, patchCode, PropertyName(property));
            if (v == null)
                return MSIERROR.ERROR_UNKNOWN_PROPERTY;
            value = v;
            return MSIERROR.ERROR_SUCCESS;
        }

        /// <summary>Codes of all installed products (MsiEnumProducts).</summary>
        public static List<string> GetInstalledProducts()
        {
            return Msi.MsiProductStore.GetProducts();
        }

        /// <summary>Codes of the patches applied to a product (MsiEnumPatches; empty if the product is unknown).</summary>
        public static List<string> GetInstalledPatches(string productCode)
        {
            List<string> result = new List<string>();
            foreach (string patch in Msi.MsiProductStore.GetPatches(productCode))
            {
                if (Msi.MsiProductStore.GetPatchValue(productCode, patch, Msi.MsiProductStore.State) == "1")
                    result.Add(patch);
            }
            return result;
        }

        /// <summary>Codes of the installed products with the upgrade code (MsiEnumRelatedProducts).</summary>
        public static List<string> GetRelatedProducts(string upgradeCode)
        {
            List<string> result = new List<string>();
            string code = Msi.MsiProductStore.Normalize(upgradeCode);
            foreach (string product in Msi.MsiProductStore.GetProducts())
            {
                if (code != null && code == Msi.MsiProductStore.Normalize(Msi.MsiProductStore.GetValue(product, Msi.MsiProductStore.UpgradeCode)))
                    result.Add(product);
            }
            return result;
        }

        /// <summary>The msi.h name of an INSTALLPROPERTY (the registry value name in the product store).</summary>
        private static string PropertyName(INSTALLPROPERTY property)
        {
            switch (property)
            {
                case INSTALLPROPERTY.INSTALLPROPERTY_LOCALPACKAGE: return Msi.MsiProductStore.LocalPackage;
                case INSTALLPROPERTY.INSTALLPROPERTY_PRODUCTNAME: return Msi.MsiProductStore.ProductName;
                case INSTALLPROPERTY.INSTALLPROPERTY_INSTALLEDPRODUCTNAME: return Msi.MsiProductStore.InstalledProductName;
                case INSTALLPROPERTY.INSTALLPROPERTY_VERSIONSTRING: return Msi.MsiProductStore.VersionString;
                case INSTALLPROPERTY.INSTALLPROPERTY_LANGUAGE: return Msi.MsiProductStore.Language;
                case INSTALLPROPERTY.INSTALLPROPERTY_INSTALLLOCATION: return Msi.MsiProductStore.InstallLocation;
                case INSTALLPROPERTY.INSTALLPROPERTY_INSTALLDATE: return Msi.MsiProductStore.InstallDate;
                case INSTALLPROPERTY.INSTALLPROPERTY_INSTALLSTATE:
                case INSTALLPROPERTY.INSTALLPROPERTY_PATCHSTATE: return Msi.MsiProductStore.State;
                case INSTALLPROPERTY.INSTALLPROPERTY_DISPLAYNAME: return Msi.MsiProductStore.DisplayName;
                case INSTALLPROPERTY.INSTALLPROPERTY_TRANSFORMS: return Msi.MsiProductStore.Transforms;
                default: return property.ToString();
            }
        }

        #endregion
    }
}
