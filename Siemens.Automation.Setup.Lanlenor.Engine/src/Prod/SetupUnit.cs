namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	using System;
	using System.IO;
	using Siemens.Automation.Setup.Core;
    using System.Collections.Generic;
    using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
    using System.Diagnostics;


    /// <summary>
    /// Represents a Setup Unit (i.e. a specific product with an exact version number, PSU or SPF code
    /// </summary>
    /// <remarks>SetupClass and MsiSetup are defined in derived classes.</remarks>
    [DebuggerDisplay("{ToString()}")]
	public class SetupUnit : InstallableItemFollowingContainer
	{
		// Name of the Setup Package File and the Setup Unit
        private string m_Name;
        /// <summary>
        /// Raw value, which may contain placeholders. It is resolved in the InstallDir getter.
        /// </summary>
        private string m_InstallDir;
        
        /// <summary>
        /// Is a 64 bit setup. only valid for MSI setups.
        /// </summary>
        public bool Is64Bit
        {
            get { return GetIs64Bit(); }
        }

        public IMsiSetup MsiSetup
        {
            get { return GetMsiSetup(); }
        }

		/// <summary>
		/// The setup type.
		/// </summary>
        public UnitType SetupClass
        {
            get { return GetSetupClass(); }
        }

        /// <summary>
        /// The base unit is an SSU, so ConfirmStateChange refuses its removal.
        /// </summary>
        protected virtual UnitType GetSetupClass()
        {
            return UnitType.Ssu;
        }

        public string InstallDir
        {
            get 
            {
                string resolvedDir = m_InstallDir;
                if (Installer.IsInitialized)
                {
                    // An empty stored directory falls back to the installer's directory.
                    if (string.IsNullOrEmpty(m_InstallDir))
                    {
                        resolvedDir = Installer.InstallDir;
                    }
                    else
                    {
                        // The InstallDir property is created against props so that the installer's
                        // directory can fill placeholders in m_InstallDir.
                        PropertyList props = new PropertyList(Installer.BundleProperties);
                        Property installDir = new Property(WellKnownProductProperty.InstallDir.FriendlyName, Installer.InstallDir, props);
                        resolvedDir = props.ResolvePlaceholders(m_InstallDir);
                    }
                }
                // Adjust program files paths for x86/x64 setups
                if (!string.IsNullOrEmpty(resolvedDir) && State == SelectionState.Absent)
                {
                    // by default programfiles (non x64) are taken (only x86 setups)
                    string defaultProgramFilesDir = Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetEnvironmentVariable("ProgramFiles");
                    // On a 32-bit OS the x86 variables are missing and fall back to the defaults,
                    // so both pairs are equal and no adjustment follows. The adjustment runs only
                    // while the unit is Absent.
                    string win32ProgramFilesDir = Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? defaultProgramFilesDir;
                    string defaultCommonFilesDir = Environment.GetEnvironmentVariable("CommonProgramW6432") ?? Environment.GetEnvironmentVariable("CommonProgramFiles");
                    string win32CommonFilesDir = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)") ?? defaultCommonFilesDir;
                    

                    // The two Program Files variables differ only on a 64-bit OS. There, 64-bit
                    // units get the native folders and 32-bit units get the x86 folders.
                    if (string.Compare(defaultProgramFilesDir, win32ProgramFilesDir, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // this path is taken only on x64 os; check if path needs x64 paths
                        if (this.Is64Bit)
                        {
                            resolvedDir = ReplaceFirstPartOfPath(resolvedDir, win32ProgramFilesDir, defaultProgramFilesDir);
                            resolvedDir = ReplaceFirstPartOfPath(resolvedDir, win32CommonFilesDir, defaultCommonFilesDir);
                        }
                        else
                        {
                            resolvedDir = ReplaceFirstPartOfPath(resolvedDir, defaultProgramFilesDir, win32ProgramFilesDir);
                            resolvedDir = ReplaceFirstPartOfPath(resolvedDir, defaultCommonFilesDir, win32CommonFilesDir);
                        }
                    }
                }
                return resolvedDir;
            }
            set { m_InstallDir = value; }
        }


        /// <summary>
        /// Replaces the first part of path 
        /// </summary>
        private string ReplaceFirstPartOfPath(string path, string oldValue, string newValue)
        {
            // Replaces only a whole leading path segment, because trailing backslashes are added
            // first. "C:\Program Files (x86)\App" with old "C:\Program Files (x86)" and new
            // "C:\Program Files" gives "C:\Program Files\App", while "C:\Program FilesX" never
            // matches "C:\Program Files". A null newValue becomes a lone backslash.
            if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(oldValue) )
            {
                bool didnt_have_backslash = false;
                if (!oldValue.EndsWith("\\"))
                {
                    oldValue += "\\";
                }
                if (newValue == null)
                {
                    newValue = "\\";
                }
                else if (!newValue.EndsWith("\\"))
                {
                    newValue += "\\";
                }

                if (!path.EndsWith("\\"))
                {
                    didnt_have_backslash = true;
                    path += "\\";
                }
                if (path.StartsWith(oldValue, StringComparison.OrdinalIgnoreCase))
                {
                    path = newValue + path.Substring(oldValue.Length);
                }
                // The trailing backslash added only for matching is removed again.
                if (didnt_have_backslash)
                {
                    path = path.TrimEnd(new char[] { '\\' });
                }
            }
            return path;
        }


        public override string GetSelectionStateString()
        {
            string set = base.GetSelectionStateString();
            // Reading InstallDir here runs the full placeholder and Program Files resolution.
            set += string.Format(" Install.Dir: {0}", this.InstallDir);
            return set;
        }






        #region With SetupUnit specific attributes
        
        public SetupUnit() : base() { }

		/// <summary>
		/// Both versions are assigned even when null.
		/// </summary>
		public SetupUnit(string name, CVersion versionAvailable, CVersion versionInstalled)
		{
            this.m_Name = name;

            // Overwrite versions, if given
            this.VersionAvailable = versionAvailable;
            this.VersionInstalled = versionInstalled;
		}

        public void SetVersionInstalled(CVersion installedVersion)
        {
            this.VersionInstalled = installedVersion;
        }
        public void SetVersionAvailable(CVersion availableVersion)
        {
            this.VersionAvailable = availableVersion;
        }

		#endregion





        /// <summary>
        /// This unit has no detection of its own. Its versions come only from the constructor or
        /// the setters.
        /// </summary>
        public override void RefreshInstallState()
        {
        }




        /// <summary>
        /// Overriden for better control in the history manager
        /// </summary>
        public override ReasonDetails ConfirmStateChange(SelectionAction action)
        {
            // Language packs skip the SSU rules and go straight to the base check.
            if (action == SelectionAction.Remove && MsiSetup != null && MsiSetup.IsLanguagePack == true)
            {
                return base.ConfirmStateChange(action);
            }

            // SSU are only around as long as they are detected (aka pre-/co-installations)
            // So Removement is an NOOP!
            if (action == SelectionAction.Remove)
            {
                // SSUs cannot be removed.
                if (this.SetupClass == UnitType.Ssu || this.SetupClass == UnitType.LanlenorSsu)
                {
                    return new ReasonDetails(StateChangeForbiddenReason.NotUninstallable, this);
                }
            }
            
            if (action == SelectionAction.Reinstall)
            {
                // For ssu/lanlenor ssu, InstallState Reinstall with higher detected version should be skipped as this might lead to interference with the installation of an older SSU.
                if (this.SetupClass == UnitType.LanlenorSsu || this.SetupClass == UnitType.Ssu)
                {
                    InstallState installState = this.InstallState;
                    // A reinstall is refused when the detected version is higher than the
                    // available one.
                    if (installState == InstallState.Greater)
                    {
                        RaiseLogMessage("Reinstall skipped as higher version is installed for SetupClass: " + this.SetupClass);
                        return new ReasonDetails(StateChangeForbiddenReason.BiggerVersionPresent, this);
                    }
                }
            }

            return base.ConfirmStateChange(action);
        }

        #region Virtuals


        /// <summary>
        /// Gets the display name of this setup unit.
        /// </summary>
        /// <returns>Returns a display name.</returns>
        protected override string GetName()
        {
            return m_Name;
        }
        protected virtual IMsiSetup GetMsiSetup()
        {
            return null;
        }
        protected virtual bool GetIs64Bit()
        {
            return false;
        }

        protected void SetName(string name)
        {
            m_Name = name;
        }
        #endregion

    }
}
