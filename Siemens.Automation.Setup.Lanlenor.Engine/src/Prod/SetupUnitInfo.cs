/*
 * Exposes the settings of one bundle setup unit as read from its SPF file and builds an OP file
 * from them. Plain flags come from SPF sections; the other values are language-dependent, looked
 * up for Installer.SetupLanguageId. Every getter returns a default when the unit or its SPF file
 * is missing. SetupFile, SetupFileParameters and WaitForApplicationTitle are read once and cached
 * while non-empty, and a setter value takes their place. CreateOpFile combines these values with
 * the Lanlenor ini defaults and the SPF overrides, writes the result to the bundle's OP file path
 * and returns that path.
 */
using System; 
using System.IO; 
using System.Collections.Generic; 
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param; 
using Siemens.Automation.Setup.Lanlenor.Engine.Param; 
using Siemens.Automation.Setup.Lanlenor.Engine.Prop; 

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod {
  public class SetupUnitInfo : MessageSender {

    #region SetupUnit - public

    private SetupUnitFromBundle m_Su;
    public SetupUnitFromBundle SU {
      get { return m_Su; }
    }

    private string m_SPFCode = String.Empty;

    #endregion

    #region CanChangeLanguage - public

    /// <summary>
    /// Reads the flag from the SPF General section; false when there is no unit, no SPF file, or no
    /// value.
    /// </summary>
    public bool CanChangeLanguage {
      get {
        if (this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          return this.m_Su.SpfFileInstance.ReadSectionValue<bool>(SpfFile.Definition.General.CanChangeLanguage, false);
        }
        return false; 
      }
    }
    #endregion

    #region NeedOPFile - public
    /// <summary>
    /// expose the opfile-flag of the spf-file 
    /// </summary> 
    public virtual bool NeedOPFile {
      get {
        if (this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          return this.m_Su.SpfFileInstance.ReadSectionValue<bool>(SpfFile.Definition.General.NeedOpFile, false);
        }
        return false;
      }
    }
    #endregion

    #region SetupSilent - public

    /// <summary>
    /// Looked up for the current setup language; false when the unit or its SPF file is missing.
    /// </summary>
    public bool SetupSilent {
      get {
        if (this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          return this.m_Su.SpfFileInstance.ReadLanguageDependentValue<bool>(Installer.SetupLanguageId, SpfFile.Definition.LanguagePlaceHolder.Silent.ToString(), false);
        } else {
          return false; 
        }
      }
    }
    #endregion

    #region ReturnReboot - public
    /// <summary>
    /// Text taken for the setup language; empty when no unit, no SPF file or no value exists.
    /// </summary>
    public string ReturnReboot {
      get {
        if (this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          return this.m_Su.SpfFileInstance.ReadLanguageDependentValue<string>(Installer.SetupLanguageId, SpfFile.Definition.LanguagePlaceHolder.ReturnReboot.ToString(), string.Empty);
        }
        else {
          return string.Empty;
        }
      }
    }
    #endregion

    #region ReturnError - public
    public string ReturnError {
      get {
        if (this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          return this.m_Su.SpfFileInstance.ReadLanguageDependentValue<string>(Installer.SetupLanguageId, SpfFile.Definition.LanguagePlaceHolder.ReturnError.ToString(), string.Empty);
        }
        else {
          return string.Empty;
        }
      }
    }
    #endregion

    #region ReturnOk - public
    public string ReturnOk {
      get {
        if (this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          return this.m_Su.SpfFileInstance.ReadLanguageDependentValue<string>(Installer.SetupLanguageId, SpfFile.Definition.LanguagePlaceHolder.ReturnOk.ToString(), string.Empty);
        }
        else {
          return string.Empty;
        }
      }
    }
    #endregion

    #region Critical - public
    /// <summary>
    /// When the SPF file exists but has no value for the setup language, the default is true;
    /// without a unit or SPF file the result is false.
    /// </summary>
    public bool Critical {
      get {
        if (this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          return this.m_Su.SpfFileInstance.ReadLanguageDependentValue<bool>(Installer.SetupLanguageId, SpfFile.Definition.LanguagePlaceHolder.Critical.ToString(), true);
        } else {
          return false;
        }
      }
    }
    #endregion

    #region SetupFile - public

    private string m_SetupFile = String.Empty;
    public string SetupFile {
      get {
        if (string.IsNullOrEmpty(m_SetupFile) && this.m_Su != null && this.m_Su.SpfFileInstance != null) { 
          // the value is not cached before, so we try to read it from the file 
          m_SetupFile = this.m_Su.SpfFileInstance.ResolvePlaceholder( 
                          this.m_Su.SpfFileInstance.ReadLanguageDependentValue<string>(Installer.SetupLanguageId, SpfFile.Definition.LanguagePlaceHolder.SetupFile.ToString(), string.Empty)
                        );
          // if we could not read a non-empty string we don't have to do anything 
          if (!string.IsNullOrEmpty(m_SetupFile) && 
            // if the file starts with \\ we assume an absolute path 
              !m_SetupFile.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase) && 
                // if the file begins with X:, we also assume an absolute path
                m_SetupFile.Substring(1, 1) != ":" &&
                  // if the file ends with msiexec.exe we also assume an absolute path 
                  !m_SetupFile.EndsWith("msiexec.exe", StringComparison.OrdinalIgnoreCase)) {
              // otherwise we assume the setupfile to be always relative to the location of the spf-files and try to add an absolut path
            m_SetupFile = Path.Combine(
              Path.GetDirectoryName(this.m_Su.SpfFileInstance.Path),
              m_SetupFile);
          }
        }
        return m_SetupFile; 
      }
      set {
        m_SetupFile = value; 
      }
    }
    #endregion

    #region SetupFileParameters - public

    private string m_SetupFileParameters = String.Empty;
    public string SetupFileParameters {
      get {
        // Resolved from the SPF only while the cached value is empty, so a non-empty value given
        // to the setter takes precedence and an empty result is retried on every read.
        if (string.IsNullOrEmpty(m_SetupFileParameters) && this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          m_SetupFileParameters = this.m_Su.SpfFileInstance.ResolvePlaceholder(
                          this.m_Su.SpfFileInstance.ReadLanguageDependentValue<string>(Installer.SetupLanguageId, SpfFile.Definition.LanguagePlaceHolder.SetupFileParameters.ToString(), string.Empty)
                        );
        }
        return m_SetupFileParameters;
      }
      set {
        m_SetupFileParameters = value;
      }
    }
    #endregion

    #region WaitForApplicationTitle - public

    private string m_WaitForApplicationTitle;

    public string WaitForApplicationTitle {
      get {
        // Starts out null rather than empty, which the IsNullOrEmpty check treats the same, so the
        // first read goes to the SPF file.
        if (string.IsNullOrEmpty(m_WaitForApplicationTitle) && this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          m_WaitForApplicationTitle = this.m_Su.SpfFileInstance.ResolvePlaceholder(
                          this.m_Su.SpfFileInstance.ReadLanguageDependentValue<string>(Installer.SetupLanguageId, SpfFile.Definition.LanguagePlaceHolder.WaitForApplicationTitle.ToString(), string.Empty)
                        );
        }
        return m_WaitForApplicationTitle;
      }
      set {
        m_WaitForApplicationTitle = value;
      }
    }
    #endregion

    #region SetupShortName - public

    public string SetupShortName {
      get {
        if ( this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          return this.m_Su.SpfFileInstance.ReadSectionValue<string>(SpfFile.Definition.General.SetupShortName, string.Empty);
        } else {
          return string.Empty;
        }
      }
    }
    #endregion

    #region SetupTimeout - public
    int m_SetupTimeout = -1; 
    /// <summary>
    /// When the SPF file is present, each read reloads the General value (default -1) and replaces
    /// whatever the setter stored; the setter value is returned only while there is no unit or SPF
    /// file.
    /// </summary>
    public int SetupTimeout {
      get {
        if (this.m_Su != null && this.m_Su.SpfFileInstance != null) {
          this.m_SetupTimeout = this.m_Su.SpfFileInstance.ReadSectionValue<int>(SpfFile.Definition.General.SetupTimeout, -1);
        } 
        return this.m_SetupTimeout; 
      }
      set {
        this.m_SetupTimeout = value;
      }
    }
    #endregion

    #region Tag - public

    private object m_Tag; 

    public object Tag {
      get {
        return m_Tag;
      }
      set {
        m_Tag = value;
      }
    }
    #endregion

    #region (Constructor) - public

    /// <summary>
    /// The unit may be null; the getters then return their defaults.
    /// </summary>
    public SetupUnitInfo(SetupUnitFromBundle su) {
      this.m_Su = su; 
    }
    #endregion

    #region GetMsiDbProperty - public

    /// <summary>
    /// Returns the property value only if the unit's MSI setup is an MsiSetupPlus that holds the
    /// property; otherwise an empty string.
    /// </summary>
    public string GetMsiDbProperty(string property) {
      String Ret = String.Empty;
      if (m_Su != null && m_Su.MsiSetup!=null) {
        MsiSetupPlus msiSetupPlus = m_Su.MsiSetup as MsiSetupPlus;
        if (msiSetupPlus != null && msiSetupPlus.Properties.Contains(property)) {
          Ret = msiSetupPlus.Properties[property].Value;
        }
      }
      return Ret; 
    }
    #endregion

    #region CreateOpFile - public

    /// <summary>
    /// Order matters: fixed defaults are written first, then the Lanlenor ini section, then the
    /// unit's SPF section of the same name, each later source overruling the earlier. The logging
    /// context is set here and restored before both returns.
    /// </summary>
    public string CreateOpFile() {
      base.SetContext("CreateOpFile()");
      OpFile opFile = new OpFile();

      #region descriptions

      opFile.WriteValue(OpFile.Definition.Description.ProductTitle, this.SetupShortName); 
      opFile.WriteValue(OpFile.Definition.Description.SetupFile, this.SetupFile);
      opFile.WriteValue(OpFile.Definition.Description.SetupFileParameters, this.SetupFileParameters);
      #endregion

      #region parameter
      
      // Keeps only the drive of the system folder, for example "C:" from C:\Windows\system32.
      opFile.WriteValue(OpFile.Definition.SetupRequests.AuthorizationDestination, Environment.SystemDirectory.Substring(0, 2));
      opFile.WriteValue(OpFile.Definition.SetupRequests.AuthorizationDrive, string.Empty);
      opFile.WriteValue(OpFile.Definition.SetupRequests.AuthorizationRequested, "0");
      // Read from SU directly, so the unit must be non-null when this method runs.
      string installDir = this.SU.InstallDir;
      // Only the drive letter is written, for example "C" from C:\Program Files\App.
      opFile.WriteValue(OpFile.Definition.SetupRequests.CommonDrive, string.IsNullOrEmpty(installDir) ? string.Empty : installDir.Substring(0, 1));
      opFile.WriteValue(OpFile.Definition.SetupRequests.DestinationDrive, string.IsNullOrEmpty(installDir) ? string.Empty : installDir.Substring(0, 1));
      // Cuts the first two characters, so C:\Program Files\App becomes \Program Files\App.
      if (!string.IsNullOrEmpty(installDir) && installDir.Length > 1)
        installDir = installDir.Substring(2); // don't save drive letter in path
      opFile.WriteValue(OpFile.Definition.SetupRequests.DestinationPath, installDir);
      opFile.WriteValue(OpFile.Definition.SetupRequests.Id, string.Empty);
      opFile.WriteValue(OpFile.Definition.SetupRequests.NameOfCompany, string.Empty);
      opFile.WriteValue(OpFile.Definition.SetupRequests.NameOfUser, String.Empty);
      opFile.WriteValue(OpFile.Definition.SetupRequests.NoOSCheck, "0");

      if (Installer.Parameterization != null && Installer.Parameterization.LanlenorIniInstance != null) {
        opFile.ReadFromSection(Installer.Parameterization.LanlenorIniInstance, SpfFile.Definition.ClassicOpFile.Empty.SectionName);
      }
      // now, we want to overrule the empty section values from the previously set bundle specific values. 
      if (this.m_Su != null && this.m_Su.SpfFileInstance != null) {
        opFile.ReadFromSection(this.m_Su.SpfFileInstance, SpfFile.Definition.ClassicOpFile.Empty.SectionName);
      }
      // prepare the language selection bit mask 
      string languages = opFile.ReadSectionValue<string>(OpFile.Definition.SetupRequests.LanguagesToInstall, null);
      // Skipped when the merged sections hold no language list. Otherwise the letters K and P are
      // removed and re-added only for the matching product languages that intend to be installed:
      // "ABK" with only "1028" selected becomes "ABP".
      if (!string.IsNullOrEmpty(languages)) {
        // first reset all bits (remove selections) 
        languages = languages.Replace("K", String.Empty);
        languages = languages.Replace("P", String.Empty);
        if (Installer.ProductLanguages.Contains("2052") &&
          Installer.ProductLanguages["2052"].IntendsToBeInstalled()) {
          languages += 'K';
        }
        if (Installer.ProductLanguages.Contains("1028") &&
          Installer.ProductLanguages["1028"].IntendsToBeInstalled()) {
          languages += 'P';
        }
        opFile.WriteValue(OpFile.Definition.SetupRequests.LanguagesToInstall, languages);
      }
      #endregion

      // write to disk 
      string opPath = Installer.BundleProperties.ResolvePlaceholders('['+ WellKnownBundleProperty.OpFile.FriendlyName +']');
      string result = null;

      // On success every content line is logged at debug level and the path is returned; on
      // failure an error is logged and the result stays null.
      if (opFile.WriteFile(opPath)) {
        List<string> data = opFile.GetContent();
        foreach (string k in data) {
          this.RaiseLogMessage(LogMessageSeverity.Debug, k); // write content to log 
        }
        result = opPath; 
      } else {
        this.RaiseLogMessage(LogMessageSeverity.Error, "Error writing OPFile"); 
      }
      base.RestoreContext();
      return result; 
    }
    #endregion

  }
}
