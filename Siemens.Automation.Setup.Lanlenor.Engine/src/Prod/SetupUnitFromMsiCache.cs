/*
 * Adapts an IMsiSetup to the SetupUnit model. The constructor copies the available release, the
 * installed release and the name from the wrapped setup, so the inherited install state is derived
 * from those two versions. When the setup is also an MsiSetupPlus, its edition key is kept as
 * well. Bitness and setup class are then answered by the wrapped setup.
 */
using System;
using System.Diagnostics;
using System.Management;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod {
  [DebuggerDisplay("{ToString()}")]
  public class SetupUnitFromMsiCache : SetupUnit {

    private IMsiSetup m_MsiSetup;

    private MsiSetupPlus m_MsiSetupPlus;

    #region getter,setter - public

    private string m_EditionKey;

    public string EditionKey {
      get {
        return m_EditionKey;
      }
    }

    #endregion

    #region Constructor - public

    public SetupUnitFromMsiCache(IMsiSetup msiSetup)
      : base() {
      m_MsiSetup = msiSetup;
      // Stays null when the setup is not an MsiSetupPlus, and EditionKey then stays null too.
      m_MsiSetupPlus = msiSetup as MsiSetupPlus;

      if (m_MsiSetup != null) {
        VersionAvailable = m_MsiSetup.Release;
        VersionInstalled = m_MsiSetup.InstalledRelease;
        base.SetName(m_MsiSetup.Name);
      }
      if (m_MsiSetupPlus != null) {
        this.m_EditionKey = m_MsiSetupPlus.EditionKey;
      }
    }

    #endregion

    /// <summary>
    /// Falls back to the base answer only when no MSI setup was passed to the constructor.
    /// </summary>
    protected override Boolean GetIs64Bit() {
      bool bIs64Bit = base.GetIs64Bit();
      if (m_MsiSetup != null) {
        bIs64Bit = m_MsiSetup.Is64Bit;
      }
      return bIs64Bit; 
    }

    protected override IMsiSetup GetMsiSetup() {
      return m_MsiSetup;
    }
    protected override UnitType GetSetupClass() {
      return this.MsiSetup.SetupType;
    }

    public void SetNameIntern(string Name) {
      this.SetName(Name);
    }

    public override string ToString() {
      return String.Format("{0};{1};Release: {2}; Installed: {3}; InstallState: {4}", this.GetName(), m_MsiSetup.SetupType, VersionAvailable, VersionInstalled, InstallState);
    }

  }

}
