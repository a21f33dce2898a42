using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Tools;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    /// <summary>
    /// Saves configuration to a special RECORD file.
    /// 
    /// The RECORD file contains a configuration of the installation program. It is usually used to redo an installation.
    /// By default it is stored compressed; it can also be written and read as a plain text file.
    /// </summary>
    public class RecordPlayFile : IniFile
    {
        /// <summary>
        /// This is a list of all options that are contained in the RECORD file.
        /// </summary>
        public enum Parameter
        {
            /// <summary>
            /// The member names are used as key names in the file, so renaming one changes the key
            /// that is written and looked up.
            /// </summary>
            FileVersion,
            BundleTitle,                // e. g. PortalRO
            BundleTitleShort,           // e. g. PPRO
            BundleRelease,              // e. g. V13 SP1
            KMVersion,                  // e. g. 130100
            CreateDesktopIcon,
            BundleFeatures,             // consists of the merged feature names of all products

            lcid,

            INSTALLDIR,                 // commandline param
            REBOOT,
            ONERROR,

            INSTALLLANGUAGES,
            ADDLOCAL,

        }

        /// <summary>
        /// These are the sections in the Param file.
        /// </summary>
        public enum Section
        {
            /// <summary>
            /// A general information block.
            /// </summary>
            GENERAL,

            /// <summary>
            /// This block contains general (LANVARIA-) values that describes a product.
            /// It's containing all information which is needed to identify a product and it's release.
            /// It is also used to determine the LANVARIA Setup settings which are normally used in this setup.
            /// E.g. the create Desktop Icon checkbox or the right features of a LANVARIA Setup program.
            /// </summary>
            BUNDLEPROPERTIES,

            /// <summary>
            /// This contains all commandline parameters to execute the LANVARIA Setup program.
            /// NOTE: you need to set all parameters present at this section to take effect in LANVARIA Setup and in Param file.
            /// </summary>
            COMMANDLINEPARAMETER,
        }

        #region Members

        /// <summary>
        /// Written under GENERAL as the FileVersion key on every refresh.
        /// </summary>
        public static string FileVersion = "1.1";

        #endregion Members

        #region Constructor

        public RecordPlayFile()
        {
            // These defaults are written as ONERROR and REBOOT. Setting either to null or empty
            // leaves its key unwritten.
            OnErrorValue = "User"; // LANVARIA Setup: "User" means to continue and ask the user
            OnRebootValue = "Suppress"; // suppress means not to restart the PC automatically
        }

        #endregion Constructor

        #region Properties

        public string OnErrorValue { get; set; }
        public string OnRebootValue { get; set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Updates the current cache with the actual values from SetupStudio above the
        /// LANLENOR Environment.
        /// </summary>
        public void refreshConfiguration()
        {
            SetContext("refreshConfiguration()");
            try
            {
                // Every member of Parameter is visited in declaration order. Each value goes under
                // the key named by its enum member. A member without a case below is never
                // written.
                foreach (Parameter key in Enum.GetValues(typeof(Parameter)))
                {
                    switch (key)
                    {
                        case Parameter.FileVersion:
                            WriteValue(Section.GENERAL.ToString(), Parameter.FileVersion.ToString(), FileVersion);
                            break;

                        case Parameter.BundleTitle:
                            WriteValue(Section.BUNDLEPROPERTIES.ToString(), Parameter.BundleTitle.ToString(), Installer.LanlenorEnvironment.BundleTitle);
                            break;

                        case Parameter.BundleTitleShort:
                            WriteValue(Section.BUNDLEPROPERTIES.ToString(), Parameter.BundleTitleShort.ToString(), Installer.LanlenorEnvironment.BundleTitleShort);
                            break;

                        case Parameter.BundleRelease:
                            WriteValue(Section.BUNDLEPROPERTIES.ToString(), Parameter.BundleRelease.ToString(), Installer.LanlenorEnvironment.BundleRelease);
                            break;

                        case Parameter.KMVersion:
                            WriteValue(Section.BUNDLEPROPERTIES.ToString(), Parameter.KMVersion.ToString(), Installer.Parameterization.General_KMVersion);
                            break;

                        case Parameter.CreateDesktopIcon:
                            // Written only when the bundle property exists. The value goes through
                            // a bool conversion, so the file always holds the bool's ToString
                            // form.
                            if (Installer.BundleProperties.Contains(Prop.WellKnownBundleProperty.CreateDesktopIcon.FriendlyName))
                            {
                                bool isOn = General.ConvertString<bool>(Installer.BundleProperties[Prop.WellKnownBundleProperty.CreateDesktopIcon.FriendlyName].Value);
                                WriteValue(Section.BUNDLEPROPERTIES.ToString(), Parameter.CreateDesktopIcon.ToString(), isOn.ToString());
                            }
                            break;

                        case Parameter.BundleFeatures:
                            // Feature names are merged across all products without duplicates, in
                            // first-seen order. For example, products with features {X, Y} and {Y,
                            // Z} give "X,Y,Z". Nothing is written when there are no features.
                            List<String> featureList = new List<string>();
                            foreach (Siemens.Automation.Setup.Lanlenor.Engine.Prod.Product p in Installer.ProductEnvironment.Products)
                            {
                                foreach (Siemens.Automation.Setup.Lanlenor.Engine.Prod.ProductFeature f in p.Features)
                                {
                                    if (!featureList.Contains(f.Name))
                                    {
                                        featureList.Add(f.Name);
                                    }
                                }
                            }
                            if (featureList.Count > 0)
                            {
                                WriteValue(Section.BUNDLEPROPERTIES.ToString(), Parameter.BundleFeatures.ToString(), string.Join(",", featureList.ToArray()));
                            }
                            break;

                        case Parameter.lcid:
                            // Zero or negative language ids are not written.
                            if (Installer.SetupLanguageId > 0)
                            {
                                WriteValue(Section.COMMANDLINEPARAMETER.ToString(), Parameter.lcid.ToString(), Installer.SetupLanguageId.ToString());
                            }
                            break;

                        case Parameter.REBOOT:
                            string onRebootValue = OnRebootValue;
                            if (!String.IsNullOrEmpty(onRebootValue))
                            {
                                WriteValue(Section.COMMANDLINEPARAMETER.ToString(), Parameter.REBOOT.ToString(), onRebootValue);
                            }
                            break;

                        case Parameter.ONERROR:
                            string onErrorValue = OnErrorValue;
                            if (!String.IsNullOrEmpty(onErrorValue))
                            {
                                WriteValue(Section.COMMANDLINEPARAMETER.ToString(), Parameter.ONERROR.ToString(), onErrorValue);
                            }
                            break;

                        case Parameter.INSTALLDIR:
                            if (!String.IsNullOrEmpty(Installer.InstallDir))
                            {
                                // The install path is stored in placeholder form and wrapped in
                                // double quotes so a path with spaces stays one command-line
                                // value.
                                string relativeInstallDir = Installer.CreateEnvironmentPlaceholder(Installer.InstallDir);
                                WriteValue(Section.COMMANDLINEPARAMETER.ToString(), Parameter.INSTALLDIR.ToString(), "\"" + relativeInstallDir + "\"");
                            }
                            break;

                        case Parameter.INSTALLLANGUAGES:
                            // Each selected language id is appended with a leading comma, and the
                            // first comma is removed afterwards. For example, ids 7 and 9 give
                            // ",7,9", which becomes "7,9". No key is written when no language is
                            // selected.
                            string installLanguages = String.Empty;
                            foreach (Siemens.Automation.Setup.Lanlenor.Engine.Prod.ProductLanguage l in Installer.ProductLanguages)
                            {
                                if (l.IntendsToBeInstalled())
                                {
                                    installLanguages += "," + l.Id.ToString();
                                }
                            }
                            if (!String.IsNullOrEmpty(installLanguages))
                            {
                                if (installLanguages.StartsWith(","))
                                {
                                    installLanguages = installLanguages.Remove(0, 1);
                                }
                                WriteValue(Section.COMMANDLINEPARAMETER.ToString(), Parameter.INSTALLLANGUAGES.ToString(), installLanguages);
                            }
                            break;

                        case Parameter.ADDLOCAL:
                            List<String> droppedAddLocal = new List<string>();
                            foreach (Siemens.Automation.Setup.Lanlenor.Engine.Prod.Product p in Installer.ProductEnvironment.Products)
                            {
                                foreach (Siemens.Automation.Setup.Lanlenor.Engine.Prod.ProductFeature f in p.Features)
                                {
                                    // Only features whose action is AddLocal are listed, without
                                    // duplicates across products. Nothing is written when none
                                    // qualify.
                                    if (f.Action == Siemens.Automation.Setup.Lanlenor.Engine.Prod.SelectionAction.AddLocal)
                                    {
                                        if (!droppedAddLocal.Contains(f.Name))
                                        {
                                            droppedAddLocal.Add(f.Name);
                                        }
                                    }
                                }
                            }
                            if (droppedAddLocal.Count > 0)
                            {
                                WriteValue(Section.COMMANDLINEPARAMETER.ToString(), Parameter.ADDLOCAL.ToString(), string.Join(",", droppedAddLocal.ToArray()));
                            }
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Refreshing of values is failed with exception : " + ex.ToString());
            }
            RestoreContext();
        }

        /// <summary>
        /// Gets a value of a specified section and key. The specified key must be defined in the Param
        /// enumeration.
        /// </summary>
        public string ReadValue(Section section, Parameter key)
        {
            // The section and key names are the enum member names, matching what
            // refreshConfiguration writes.
            return base.ReadValue(section.ToString(), key.ToString());
        }

        /// <summary>
        /// Saves the current configuration to the specified file.
        /// </summary>
        /// <param name="pathToFile"></param>
        /// <param name="encrypted"></param>
        private bool SaveConfiguration(string pathToFile, bool encrypted)
        {
            SetContext("SaveConfiguration()");
            bool retVal = false;
            // A null or empty path yields false and writes nothing.
            if (String.IsNullOrEmpty(pathToFile))
            {
                return retVal;
            }

            try
            {
                if (encrypted)
                {
                    List<string> content = GetContent();
                    // The lines are joined with Environment.NewLine before compressing, which is
                    // the separator LoadFile splits on when reading back.
                    byte[] binaryData = CompDataSerializer.CompressData(string.Join(Environment.NewLine, content.ToArray()));
                    File.WriteAllBytes(pathToFile, binaryData);
                    retVal = true;
                    RaiseLogMessage(LogMessageSeverity.Information, "Encrypted configuration file is saved : " + pathToFile);
                }
                else
                {
                    // The plain-text branch writes the INI content directly through the base
                    // class.
                    retVal = base.WriteFile(pathToFile);
                    if (retVal)
                    {
                        RaiseLogMessage(LogMessageSeverity.Information, "Plain text configuration file is saved : " + pathToFile);
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.Information, "Plain text configuration file is NOT saved : " + pathToFile);
                    }
                }
            }
            catch (Exception e)
            {
                RaiseLogMessage(LogMessageSeverity.Information, "Save configuration file is failed : " + e.ToString());
            }
            RestoreContext();
            return retVal;
        }

        #endregion Public methods

        #region IFileAccess Members

        /// <summary>
        /// The single-argument overload always writes the compressed form.
        /// </summary>
        public override bool WriteFile(string filePath)
        {
            return SaveConfiguration(filePath, true);
        }

        public bool WriteFile(string filePath, bool encrypted)
        {
            return SaveConfiguration(filePath, encrypted);
        }

        /// <summary>
        /// Loads the configuration of the specified file path.
        /// </summary>
        /// <param name="path">A full qualified path to a RECORD file.</param>
        public override bool LoadFile(string path)
        {
            // The single-argument overload always reads the compressed form, so it pairs with
            // WriteFile(string).
            return LoadFile(path, true);
        }

        public bool LoadFile(string path, bool encrypted)
        {
            SetContext("LoadFile()");
            bool retVal = false;
            try
            {
                if (encrypted)
                {
                    // A missing file is logged and yields false. A file that decompresses to an
                    // empty string yields false without a log entry.
                    if (File.Exists(path))
                    {
                        string fileContent = CompDataSerializer.DecompressData<string>(File.ReadAllBytes(path));
                        if (!string.IsNullOrEmpty(fileContent))
                        {
                            // SaveConfiguration joins lines with Environment.NewLine, so splitting
                            // on it restores them. Blank lines are dropped here.
                            string[] lines = fileContent.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                            // base.LoadFile reads from a path, so the decompressed lines are
                            // written to a UTF-8 temp file, parsed from there, and then deleted.
                            string tempFile = Path.GetTempFileName();
                            File.WriteAllLines(tempFile, lines, Encoding.UTF8);
                            retVal = base.LoadFile(tempFile);
                            File.Delete(tempFile);
                        }
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.Information, "Configuration file not found: " + path);
                    }
                }
                else
                {
                    retVal = base.LoadFile(path);
                }
            }
            catch (Exception e)
            {
                RaiseLogMessage(LogMessageSeverity.Information, "Load configuration file is failed : " + e.ToString());
            }

            // After a successful load, the whole parsed content is logged between the two debug
            // markers.
            if (retVal)
            {
                RaiseLogMessage(LogMessageSeverity.Debug, "RECORD file initialized.");
                RaiseLogMessage(string.Join(Environment.NewLine, GetContent().ToArray()));
                RaiseLogMessage(LogMessageSeverity.Debug, "END of RECORD file content");
            }
            RestoreContext();
            return retVal;
        }

        #endregion IFileAccess Members
    }
}
