namespace Siemens.Automation.Setup.Lanlenor.Engine.Param.Translation
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using Siemens.Automation.Setup.Core;
    using Siemens.Automation.Setup.Core.Param;

    #endregion

    /// <summary>
    /// With this class it is possible to create a delta file lanlenor2.ini 
    /// that contains overwrite parts for the setup language and 
    /// parts that are related languagedependend related
    /// </summary>
    public class DeltaLanlenorIni
    {
        /// <summary>
        /// Name convention LCID for translated LANLENOR2.INI files
        /// </summary>
        public const string s_NameConvention_LCID = "LANLENOR2INI_{0}.ulf";

        /// <summary>
        /// name convention for translated LANLENOR2.INI-files
        /// </summary>
        public const string s_NameConvention = "LANLENOR2INI.ulf";

        /// <summary>
        /// name convention placeholder for translated LANLENOR2.INI-Files
        /// </summary>
        public const string s_NameConvettion_Placeholder = "{0}";

        /// <summary>
        /// in this sections are related tb files defined e.g. license files
        /// </summary>
        public static readonly string[] s_TbRelatedSections = { "README", "INSTINFO", "LICENSEFILE" };

        /// <summary>
        /// the subdirectory "InstData" = s_InstDataFolder
        /// </summary>
        public const string s_InstDataFolder = "InstData";

        /// <summary>
        /// the subdirectory "Documents" = s_DocumentsFolder
        /// </summary>
        public const string s_DocumentsFolder = "Documents";

        /// <summary>
        /// the subdirectory content Readme = s_ReadmeFolder
        /// </summary>
        public const string s_ReadmeFolder = "Readme";

        /// <summary>
        /// the subdirectory content licences = s_LicensesFolder
        /// </summary>
        public const string s_LicensesFolder = "Licenses";

        /// <summary>
        /// the subdirectory content InstInfo = s_InstInfoFolder
        /// </summary>
        public const string s_InstInfoFolder = "InstInfo";

        /// <summary>
        /// Export the relevant businesdata with languagedependent 
        /// interpretation for the setup application, related by the reference 
        /// id to the target id in order to generate an new lanlenor2.ini 
        /// for it and its tb relations. 
        /// This new delta file, with all files that are named like 
        /// the related sections, are  saved in the outputdirectory, according to 
        /// it's structure of the original installation directory
        /// in order to be imported back into the
        /// original installation package with the setup.exe command line tools
        /// </summary>
        /// <param name="lanlenorIniPath">The path to the MASTER lanlenor.ini that is localized</param>
        /// <param name="referenceLanguageId">the reference language id of the additional tbs (e.g. language of original installation bundle)</param>
        /// <param name="outputDirectory">the output directory where the file shall be stored</param>
        /// <param name="targetLanguageId">The new LCID of the translation language</param>
        /// <param name="throwExceptionsAllowed">Toggle: true will throw unhandled exceptions, false not</param>
        /// <returns>Path to the exported file on success, null otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]        
        public static string Export(string lanlenorIniPath, int referenceLanguageId, string outputDirectory, int targetLanguageId, bool throwExceptionsAllowed)
        {
            string result = null;
            // This is a copy of the static array, so adding the LCID section does not change the
            // shared list.
            var tbRelatedSections = new List<string>(DeltaLanlenorIni.s_TbRelatedSections);
            MessageSender msg = new MessageSender("DeltaLANLENOR2INI");
            msg.SetContext("Export()");
            msg.RaiseLogMessage(LogMessageSeverity.INFORM, string.Format("START creating delta file={0} from referenceLanguageId={1} to targetLanguageID={2}", s_NameConvention, referenceLanguageId, targetLanguageId));
            IniFile file = new IniFile();
            IniFile lanlenorIniDelta = new IniFile();

            try
            {
                if (string.IsNullOrEmpty(lanlenorIniPath))
                {
                    throw new ArgumentException("LANLENOR.ini path is empty", "lanlenorIniPath");
                }

                if (!File.Exists(lanlenorIniPath))
                {
                    throw new FileNotFoundException("Main LANLENOR2.ini file not found: " + lanlenorIniPath, lanlenorIniPath);                    
                }

                if (string.IsNullOrEmpty(outputDirectory))
                {
                    throw new ArgumentException("Output directory is not defined", "outputDirectory");                    
                }

                if (referenceLanguageId <= 0)
                {
                    throw new ArgumentException("Reference language ID is not valid", "referenceLanguageId");
                }

                if (targetLanguageId <= 0)
                {
                    throw new ArgumentException("Target language ID is not valid", "targetLanguageId");
                }

                // The section named after the reference LCID is read as well. All of its rows
                // qualify below and are written into a section named after the target LCID.
                if (!tbRelatedSections.Contains(referenceLanguageId.ToString()))
                {
                    tbRelatedSections.Add(referenceLanguageId.ToString());
                }

                // The install data root is the part of the path in front of "InstData", without
                // the separator before it. For example, "C:\Pkg\InstData\lanlenor2.ini" gives
                // "C:\Pkg" (index 7, length 6). If "InstData" is not in the path, IndexOf returns
                // -1 and Substring throws, which ends in the catch below. Source files of the tb
                // sections are later resolved against this root.
                string instDataPath = lanlenorIniPath.Substring(0, lanlenorIniPath.IndexOf(DeltaLanlenorIni.s_InstDataFolder, StringComparison.OrdinalIgnoreCase) - 1);

                if (string.IsNullOrEmpty(instDataPath) || !Directory.Exists(instDataPath))
                {
                    throw new ArgumentException("The path to LanlenorIni seems to be incorrect", "lanlenorIniPath");
                }

                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, String.Concat("Starting to load ", lanlenorIniPath));               

                if (file.LoadFile(lanlenorIniPath))
                {                    
                    msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, String.Format("Starting to read {0} file sections ...", tbRelatedSections.Count    ));                   

                    #region read sections and clean from legacy entries
                    foreach (var s in tbRelatedSections)
                    {
                        msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, String.Format(" read section [{0}]", s));                        
                        List<string> sectionRows = file.ReadSection(s);
                        foreach (string sectionRow in sectionRows)
                        {
                            // Split cuts at every "=", so only the text between the first and a
                            // second "=" is kept as the value here.
                            string[] sectionRowKeyPair = sectionRow.Split('=');
                            if (sectionRowKeyPair.Length < 2)
                            {
                                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, String.Format("  section value \"{0}\" seems to be corrupt", sectionRow)); 
                            }
                            else
                            {
                                // A row is taken over only if its key equals the reference LCID,
                                // contains the reference LCID followed by "_", or belongs to the
                                // reference LCID section. All other rows are left out of the delta
                                // file.
                                if ((sectionRowKeyPair[0] == referenceLanguageId.ToString()) ||
                                     sectionRowKeyPair[0].Contains(referenceLanguageId.ToString() + "_") ||
                                     s == referenceLanguageId.ToString())
                                {
                                    string targetSubDirectory = string.Empty;
                                    string sectionRename = s;

                                    switch (s)
                                    {
                                        case ("README"):
                                            {
                                                targetSubDirectory = Path.Combine(DeltaLanlenorIni.s_DocumentsFolder, DeltaLanlenorIni.s_ReadmeFolder);
                                                // The return value is not used. When no file could
                                                // be copied, the key and value stay as read, and the
                                                // row is still written under README with the
                                                // reference LCID in its key.
                                                changeReadmeValue(
                                                    ref sectionRowKeyPair[0],            // related to the original table with language text
                                                    ref sectionRowKeyPair[1],            // related to the original table
                                                    referenceLanguageId,
                                                    targetLanguageId,
                                                    instDataPath,                        // where to find the files
                                                    outputDirectory,                     // target where localized files go: OutputDirectory_ + file-values-rel.path
                                                    targetSubDirectory,                  // target where localized files shall be in ini-export path
                                                    msg);
                                            }
                                            break;
                                        case ("INSTINFO"):
                                            {
                                                targetSubDirectory = Path.Combine(DeltaLanlenorIni.s_DocumentsFolder, DeltaLanlenorIni.s_InstInfoFolder);
                                                changeReadmeValue(
                                                    ref sectionRowKeyPair[0],            // related to the original table with language text
                                                    ref sectionRowKeyPair[1],            // related to the original table
                                                    referenceLanguageId,
                                                    targetLanguageId,
                                                    instDataPath,                        // where to find the files
                                                    outputDirectory,                     // target where localized files go: OutputDirectory_ + file-values-rel.path
                                                    targetSubDirectory,                  // target where localized files shall be in ini-export path
                                                    msg);
                                            }
                                            break;
                                        case ("LICENSEFILE"):
                                            {
                                                targetSubDirectory = DeltaLanlenorIni.s_LicensesFolder;
                                                // Only the first file of a license value is copied
                                                // and rewritten, and its file name keeps the
                                                // reference LCID. Further entries of the value are
                                                // passed on unchanged.
                                                changeLicenseValue(
                                                    ref sectionRowKeyPair[0],            // related to the original table with language text
                                                    ref sectionRowKeyPair[1],            // related to the original table
                                                    referenceLanguageId,
                                                    targetLanguageId,
                                                    instDataPath,                        // where to find the files
                                                    outputDirectory,                     // target where localized files go: OutputDirectory_ + file-values-rel.path
                                                    targetSubDirectory,                  // target where localized files shall be in ini-export path
                                                    msg);
                                            }
                                            break;
                                        default:
                                            // Only the LCID section is renamed. The tb sections
                                            // keep their names and carry the new LCID in the key
                                            // instead.
                                            sectionRename = targetLanguageId.ToString();
                                            break;
                                    }

                                    // add row to new localized lanlenor2.ini
                                    msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, string.Format("     import entry [{0}] {1}={2}", targetLanguageId.ToString(), sectionRowKeyPair[0], sectionRowKeyPair[1]));
                                    lanlenorIniDelta.WriteValue(sectionRename, sectionRowKeyPair[0], sectionRowKeyPair[1]);

                                }//end if tb entry
                            }// end else sectionRowKeyPair[0] enough entries
                        }// end foreach readSection
                        
                        

                    }//end foreach tbRelatedSections
                    msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "End to read file sections...");
                    #endregion
                }// end file.Loadfile
                else
                {                    
                    msg.RaiseLogMessage(LogMessageSeverity.ERROR, String.Concat("Error during loading ", lanlenorIniPath));
                    throw new DeltaFileException("Unknown error during loading INI-file");
                }
                
                // The directory is only created after the rows are processed. File copies made
                // above create their own target directories in CopyFileFromTo.
                if (!Directory.Exists(outputDirectory))
                {
                    msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, String.Concat("Directory ", lanlenorIniPath, " not found. Try to create it"));
                    
                    DirectoryInfo di = Directory.CreateDirectory(outputDirectory);

                    if (di.Exists)
                    {
                        msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, String.Concat("Directory ", lanlenorIniPath, " successfully created"));
                    }
                }
                // determine the name of file
                result = Path.Combine(outputDirectory, string.Format(s_NameConvention_LCID, targetLanguageId));

                if (!string.IsNullOrEmpty(result) && !lanlenorIniDelta.WriteFile(result))
                {
                    msg.RaiseLogMessage(LogMessageSeverity.ERROR, String.Concat("Error during writing delta file ", result));
                    result = null;
                    throw new DeltaFileException("Unknown error during writing INI-file");
                }

            }
            catch (Exception)
            {
                // Prevention that a potentially invalid file name is returned
                result = null;
                // The argument checks are inside the try as well. With throwExceptionsAllowed
                // false, every failure, including invalid arguments, ends as a null return.
                msg.RaiseLogMessage(LogMessageSeverity.ERROR, "Errors occured during executing function");
                if (throwExceptionsAllowed)
                {
                    throw;
                }                
            }


            // This is reached only when nothing is rethrown; a rethrow skips this log entry and
            // RestoreContext.
            msg.RaiseLogMessage(LogMessageSeverity.END, "END creating delta file=" + result);
            msg.RestoreContext();

            return result;
        }

        /// <summary>
        /// Imports a delta object overwriting the sections of the master lanlenor.ini
        /// </summary>
        /// <param name="deltaLanlenorIniPath">The path for the delta lanlenor.ini extension</param>
        /// <param name="mainLanlenorIni">The lanlenor.ini object to apply the extensions to</param>
        /// <returns>True on success, false otherwise</returns>
        public static bool Import(string deltaLanlenorIniPath, LanlenorIni mainLanlenorIni)
        {
            bool result = false;
            // This is a copy of the static array, so adding the imported LCID section does not
            // change the shared list.
            var tbRelatedSections = new List<string>(DeltaLanlenorIni.s_TbRelatedSections);
            MessageSender msg = new MessageSender("DeltaLANLENOR2INI");
            msg.SetContext("Import()");
            msg.RaiseLogMessage(LogMessageSeverity.INFORM, "START importing delta file " + deltaLanlenorIniPath);

            // These checks are outside the try, so they throw without the error log entry below.
            if (string.IsNullOrEmpty(deltaLanlenorIniPath))
            {
                throw new ArgumentException("Path to the DeltaLanlenorIni is not defined", "deltaLanlenorIniPath");                
            }

            if (mainLanlenorIni == null)
            {
                throw new ArgumentException("Main LANLENOR.ini object is null", "mainLanlenorIni");
            }

            try
            {
                IniFile file = new IniFile();
                // The directory of the delta file replaces ".." in tb values. The copied files are
                // therefore expected beside the delta file, in the structure Export writes.
                string instDataPath = Path.GetDirectoryName(deltaLanlenorIniPath);

                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, String.Concat("loading delta file ", deltaLanlenorIniPath));
                // If the file does not load, the method returns false without an error entry.
                if (file.LoadFile(deltaLanlenorIniPath))              
                {
                    string strImportedLcid =  Path.GetFileNameWithoutExtension(deltaLanlenorIniPath);
                    // The LCID is cut out of the file name at the position of the placeholder in
                    // s_NameConvention_LCID. That position is 13, the length of "LANLENOR2INI_".
                    // For "LANLENOR2INI_1036.ulf" the result is "1036". Only the length of the
                    // prefix is used, not its text. A name shorter than 13 characters throws, and
                    // a name of exactly 13 characters gives an empty string, which is rejected
                    // below.
                    strImportedLcid = strImportedLcid.Substring(s_NameConvention_LCID.IndexOf(s_NameConvettion_Placeholder, StringComparison.OrdinalIgnoreCase));
                    msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, "imported files lcid determined " + strImportedLcid);

                    if ( !string.IsNullOrEmpty(strImportedLcid)  )
                    {
                        string sOrderSetupLcid = mainLanlenorIni.ReadSectionValue<string>(LanlenorIni.Definition.DialogSetupLanguage.OrderSetupLanguage, string.Empty);
                        msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, "main lanlenor2.ini languages found " + sOrderSetupLcid);
                        // This is a substring test on the whole order string, so an LCID that
                        // appears inside a listed one counts as already present.
                        if (!sOrderSetupLcid.Contains(strImportedLcid))
                        {
                            // add language to [LanguageOrder]
                            if (!string.IsNullOrEmpty(sOrderSetupLcid))
                            {
                                // The new language goes first. "1033;1031" with 1036 becomes
                                // "1036;1033;1031", and an empty order becomes just "1036".
                                sOrderSetupLcid = ";" + sOrderSetupLcid;
                            }
                            sOrderSetupLcid = strImportedLcid + sOrderSetupLcid;
                            mainLanlenorIni.WriteValue(LanlenorIni.Definition.DialogSetupLanguage.OrderSetupLanguage, sOrderSetupLcid);

                            // The LCID section is only imported when the language was new. For an
                            // LCID that is already known, only the tb sections are applied.
                            if (!tbRelatedSections.Contains(strImportedLcid))
                            {
                                tbRelatedSections.Add(strImportedLcid);
                            }

                            msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, "main lanlenor2.ini languages extended " + sOrderSetupLcid);

                            // state this modification in the return value
                            result = true;
                        }
                        else
                        {
                            msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, "main lanlenor2.ini already knows this lcid " + strImportedLcid);
                        }
                    }
                    else
                    {
                        msg.RaiseLogMessage(LogMessageSeverity.ERROR, "imported files lcid corrupt " + strImportedLcid);
                        throw new ArgumentException("wrong siaini file name convention", Path.GetFileNameWithoutExtension(deltaLanlenorIniPath));
                    }

                    msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, String.Format("read {0} delta lanlenor2ini sections", tbRelatedSections.Count));
                    foreach (var s in tbRelatedSections)
                    {
                        msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, String.Format("   read section [{0}]", s));     
                        
                        List<string> sectionRows = file.ReadSection(s);
                        foreach (string sectionRow in sectionRows)
                        {
                            string[] sectionRowKeyPair = sectionRow.Split('=');
                            // Rows without "=" or with more than one "=" are skipped without a log
                            // entry.
                            if (sectionRowKeyPair.Length == 2)
                            {
                                if( (s == "README") || (s == "LICENSEFILE") || (s == "INSTINFO") )
                                {
                                    // change reference virtual ".." path to real instdir-path
                                    sectionRowKeyPair[1] = sectionRowKeyPair[1].Replace("..", instDataPath);
                                }                               
                                
                                msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, String.Format("       import value {0}", sectionRow));  
                                // Each row overwrites the value in the main object. The result
                                // becomes true even when the LCID was already known.
                                mainLanlenorIni.WriteValue(s, sectionRowKeyPair[0], sectionRowKeyPair[1]);
                                result = true; 
                            }
                        }
                    }

                    msg.RaiseLogMessage(LogMessageSeverity.DIAGNOSTIC, "end read delta lanlenor2ini sections");
                }                
            }
            catch (Exception ex)
            {
                msg.RaiseLogMessage(LogMessageSeverity.ERROR, "Error during execution function:" + ex.Message);      
                // This always rethrows, so the END log entry and RestoreContext are skipped on
                // failure.
                throw;
            }
            
            msg.RaiseLogMessage(LogMessageSeverity.END, string.Format("END importing delta file{0}", deltaLanlenorIniPath));
            msg.RestoreContext();

            return result;
        }

        /// <summary>
        /// make a file copy from a physical source to a target
        /// </summary>
        /// <param name="sSourceFile">source path and filename</param>
        /// <param name="sTargetFile">target path  with filename</param>
        /// <param name="msg">the message sender used to report issues</param>
        /// <returns></returns>
        private static bool CopyFileFromTo(string sSourceFile, string sTargetFile, MessageSender msg)
        {
            // The method returns false instead of throwing. Empty paths, a missing source and any
            // exception from directory creation or copying are only logged as VERBOSE.
            bool result = false;

            if (string.IsNullOrEmpty(sSourceFile))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Path \"" + sSourceFile + "\" is empty! break copying here!");
                return result;
            }

            if (string.IsNullOrEmpty(sTargetFile))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Path \"" + sTargetFile + "\" is empty! break copying here!");
                return result;
            }

            if (!File.Exists(sSourceFile))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, " Source file \"" + sSourceFile + "\" does not exist! break copying here!");
                return result;
            }

            try
            {
                string sTargetDirectory = Path.GetDirectoryName(sTargetFile);
                if (!Directory.Exists(sTargetDirectory))
                {
                    msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Directory " + sTargetDirectory + " not found. Try to create it");
                    
                    DirectoryInfo di = Directory.CreateDirectory(sTargetDirectory);

                    if (!di.Exists)
                    {
                        msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Directory " + sTargetDirectory + " can not be created! break here!");
                        return result;
                    }
                }

                // Overwrite is set, so a target file left by an earlier export is replaced.
                File.Copy(sSourceFile, sTargetFile, true);

                result = true;
            }
            catch (Exception ex)
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Copying of file " + sSourceFile + " is failed: " + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// changes the LANLENOR.INI file with all properties related to the license text.
        /// Copies file from the original install data directory to the output directory
        /// using the name convention of the lanlenor.ini. 
        /// </summary>
        /// <param name="sectionRowKey">the ini key of the row</param>
        /// <param name="sectionRowValue">the ini Value to the existing file</param>
        /// <param name="referenceLanguageId">the source LCID</param>
        /// <param name="targetLanguageId">the new LCID of the file version</param>
        /// <param name="sourceDirectory">where to find the original sources</param>
        /// <param name="outputDirectory">where to find the copies</param>
        /// <param name="sTargetSubDirectory">additional virtual relative path information, e.g. "Licenses"</param>
        /// <param name="msg">the messageSender for informing events</param>
        /// <returns>true if the file could be processed, false otherwise</returns>
        private static bool changeLicenseValue(
           ref string sectionRowKey,
           ref string sectionRowValue,
           int referenceLanguageId,
           int targetLanguageId,
           string sourceDirectory,
           string outputDirectory,
           string sTargetSubDirectory,
           MessageSender msg)
        {
            bool result = false;

            if (string.IsNullOrEmpty(sectionRowKey))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param sectionRowKey is empty! break function here!");
                return result;
            }

            if (string.IsNullOrEmpty(sectionRowValue))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param sectionRowValue is empty! break function here!");
                return result;
            }

            if (referenceLanguageId <= 0)
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param referenceLanguageId is corrupt! break function here!");
                return result;
            }

            if (targetLanguageId <= 0)
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param targetLanguageId is corrupt! break function here!");
                return result;
            }

            if (string.IsNullOrEmpty(sourceDirectory) && !Directory.Exists(sourceDirectory))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param sourceDirectory \"" + sourceDirectory + "\"is empty or directory exists not! break function here!");
                return result;
            }

            if (string.IsNullOrEmpty(outputDirectory))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param outputDirectory is empty! break function here!");
                return result;
            }

            if (string.IsNullOrEmpty(sTargetSubDirectory))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param sTargetSubDirectory is empty! break function here!");
                return result;
            }

            //PreCheck done!
            // split the value with a separator (see INI isting interpret rule), also if only one element is there
            char[] separatorChars = { ';' };
            // Split always returns at least one element, so iniFileValues[0] exists even for a
            // value without ";".
            string[] iniFileValues = sectionRowValue.Split(separatorChars);

            // create target path name from original <SubDir>..\<Content Subdir>\file..txt;..
            sTargetSubDirectory = sTargetSubDirectory.Replace("..\\", "");

            // target where localized files go:
            string TargetFullDirectory = Path.Combine(outputDirectory, sTargetSubDirectory);
            // related value for ini export file
            string TargetRelDirectory = Path.Combine(@"..\", sTargetSubDirectory);

            msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine TargetFullDirectory=\"" + TargetFullDirectory + "\"");
            msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine TargetRelDirectory=\"" + TargetRelDirectory + "\"");

            // only the first file of the value is processed
            string TargetFileName = Path.GetFileName(iniFileValues[0]);
            string TargetFile = Path.Combine(TargetFullDirectory, TargetFileName);
            // The source is resolved under the install data root after every "..\" is removed. For
            // example, "..\Licenses\lic.rtf" becomes "<root>\Licenses\lic.rtf".
            string SourceFile = Path.Combine(sourceDirectory, iniFileValues[0].Replace(@"..\", ""));

            msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine TargetFileName=\"" + TargetFileName + "\"");
            msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine TargetFile=\"" + TargetFile + "\"");
            msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine SourceFile=\"" + SourceFile + "\"");

            if (CopyFileFromTo(SourceFile, TargetFile, msg))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "File=\"" + SourceFile + "\" copied to target=\"" + TargetFile + "\"");
                // dont localize the file name
                // regenerate all values to the controlfile:
                // key-name
                sectionRowKey = sectionRowKey.Replace(referenceLanguageId.ToString(), targetLanguageId.ToString());
                // value
                // in in ini file always a relative path should be used
                iniFileValues[0] = Path.Combine(TargetRelDirectory, TargetFileName);
                // The key and value are only changed on a successful copy. On failure, the caller
                // keeps the values it passed in.
                sectionRowValue = string.Join(";", iniFileValues);
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Create new Key for row=\"" + sectionRowKey + "\"");
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Create new Value for row=\"" + sectionRowValue + "\"");

                result = true;
            }
            else
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "File=\"" + SourceFile + "\" could not be copied to target=\"" + TargetFile + "\"");
            }


            return result;
        
        }

        /// <summary>
        /// changes the LANLENOR.INI file with all properties rleated to the textfiles. 
        /// Copies textfile from the original install data directory to the output directory
        /// using the name convention of the lanlenor.ini. 
        /// </summary>
        /// <param name="sectionRowKey">the ini key of the row</param>
        /// <param name="sectionRowValue">the ini Value to the existing file</param>
        /// <param name="referenceLanguageId">the source LCID</param>
        /// <param name="targetLanguageId">the new LCID of the file version</param>
        /// <param name="sourceDirectory">where to find the original sources</param>
        /// <param name="outputDirectory">where to find the copies</param>
        /// <param name="sTargetSubDirectory">additional virtual relative path information, e.g. "Documents"</param>
        /// <param name="msg">the messageSender for informing events</param>
        /// <returns></returns>
        private static bool changeReadmeValue(
           ref string sectionRowKey,
           ref string sectionRowValue,
           int referenceLanguageId,
           int targetLanguageId,
           string sourceDirectory,
           string outputDirectory,
           string sTargetSubDirectory,
           MessageSender msg)
        {
            bool result = false;

            if (string.IsNullOrEmpty(sectionRowKey))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param sectionRowKey is empty! break function here!");
                return result;
            }

            if (string.IsNullOrEmpty(sectionRowValue))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param sectionRowValue is empty! break function here!");
                return result;
            }

            if (referenceLanguageId <= 0)
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param referenceLanguageId is corrupt! break function here!");
                return result;
            }

            if (targetLanguageId <= 0)
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param targetLanguageId is corrupt! break function here!");
                return result;
            }

            if (string.IsNullOrEmpty(sourceDirectory) && !Directory.Exists(sourceDirectory))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param sourceDirectory \"" + sourceDirectory + "\"is empty or directory exists not! break function here!");
                return result;
            }

            if (string.IsNullOrEmpty(outputDirectory))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param outputDirectory is empty! break function here!");
                return result;
            }

            if (string.IsNullOrEmpty(sTargetSubDirectory))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param sTargetSubDirectory is empty! break function here!");
                return result;
            }

            //PreCheck done!
            // split the value with a separator (see INI isting interpret rule), also if only one element is there
            char[] separatorChars = { ';' };
            string[] iniFileValues = sectionRowValue.Split(separatorChars);


            // create target path name from original <SubDir>..\<Content Subdir>\file..txt;..
            sTargetSubDirectory = sTargetSubDirectory.Replace(@"..\", "");

            // target where localized files go:
            string TargetFullDirectory = Path.Combine(outputDirectory, sTargetSubDirectory);
            // related value for ini export file
            string TargetRelDirectory = Path.Combine(@"..\", sTargetSubDirectory);

            msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine TargetFullDirectory=\"" + TargetFullDirectory + "\"");
            msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine TargetRelDirectory=\"" + TargetRelDirectory + "\"");
           
            
            // Each listed file is copied under its localized name. Entries whose copy fails keep
            // their original path in the joined value.
            for ( int i = 0; i < iniFileValues.Length; i++)
            {
                string TargetFileName = Path.GetFileName(iniFileValues[i]);
                string TargetFileNameLocalized = localizeFileName(TargetFileName, referenceLanguageId, targetLanguageId, msg);
                string TargetFile = Path.Combine(TargetFullDirectory, TargetFileNameLocalized);
                string SourceFile = Path.Combine(sourceDirectory, iniFileValues[i].Replace(@"..\", ""));

                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine TargetFileName=\"" + TargetFileName + "\"");
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine TargetFileNameLocalized=\"" + TargetFileNameLocalized + "\"");
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine TargetFile=\"" + TargetFile + "\"");
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Determine SourceFile=\"" + SourceFile + "\"");

                if (CopyFileFromTo(SourceFile, TargetFile, msg))
                {
                    msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "File=\"" + SourceFile + "\" copied to target=\"" + TargetFile + "\"");
                    // regenerate all values to the controlfile:
                    // value
                    iniFileValues[i] = Path.Combine(TargetRelDirectory, TargetFileNameLocalized);
                    result = true;
                }
                else
                {
                    msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "File=\"" + SourceFile + "\" could not be copied to target=\"" + TargetFile + "\"");
                }
            }

            // The key and value change if at least one file was copied. If none was copied, both
            // stay as read and false is returned.
            if (result)
            {
                // regenerate all values to the controlfile:
                // key-name
                sectionRowKey = sectionRowKey.Replace(referenceLanguageId.ToString(), targetLanguageId.ToString());
                // value
                sectionRowValue = string.Join(";", iniFileValues);
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Create new Key for row=\"" + sectionRowKey + "\"");
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Create new Value for row=\"" + sectionRowValue + "\"");
            }                
            return result;
        }

        /// <summary>
        /// localize by convention the file name due to i
        /// the LCID suffix convention. The clients must set the source LCID in order
        /// to identify the LCID from filename to the given file name.
        /// The function need rigth ordered LCID numbers e.g. 1033-1036
        /// </summary>
        /// <param name="strFileName">the filename with adjusted LCID suffix</param>
        /// <param name="referenceLanguageId">the original language</param>
        /// <param name="targetLanguageId">the target language</param>
        /// <param name="msg">the message sender used to report issues</param>
        /// <returns></returns>
        private static  string localizeFileName(string strFileName, int referenceLanguageId, int targetLanguageId, MessageSender msg)
        {
            if ( string.IsNullOrEmpty(strFileName) )
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param strFileName is empty! break function here!");
                return string.Empty;
            }
            
            if ( referenceLanguageId <= 0)
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param referenceLanguageId is corrupt! break function here!");
                return strFileName;
            }

            if ( targetLanguageId <= 0)
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param targetLanguageId is corrupt! break function here!");
                return strFileName;
            }

            // GetCultureInfo throws for an LCID that is no known culture. When called from Export,
            // this ends in Export's catch.
            CultureInfo referenceCultureInfo = CultureInfo.GetCultureInfo(referenceLanguageId);
            CultureInfo targetCultureInfo = CultureInfo.GetCultureInfo(targetLanguageId);

            if ((referenceCultureInfo == null) || (targetLanguageId == 0))
            {
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Param targetLanguageId or referenceLanguageId is corrupt and not a LCID! break function here!");
                return strFileName;
            }

            string strResultFilename = strFileName;
            // The tag is the culture name without the hyphen. For example, 1033 ("en-US") gives
            // "enUS" and 1036 ("fr-FR") gives "frFR".
            string strReferenceLCID = referenceCultureInfo.Name.Replace("-", "");
            string strTargetLCID = targetCultureInfo.Name.Replace("-", "");
            string strFileNameWithotExtension = Path.GetFileNameWithoutExtension(strResultFilename);

            if (!string.IsNullOrEmpty(strFileNameWithotExtension) && strFileNameWithotExtension.Length >= strReferenceLCID.Length)
            {
                // The search starts at the length minus the tag length, so only a tag at the very
                // end of the base name matches. The comparison is ordinal and case-sensitive.
                // "Readme_enUS.txt" becomes "Readme_frFR.txt", while "enUS_Readme.txt" stays as it
                // is.
                int idx = strFileNameWithotExtension.IndexOf(strReferenceLCID, strFileNameWithotExtension.Length - strReferenceLCID.Length, StringComparison.Ordinal);

                // An idx of 0 means the whole base name is the tag, and such a name is left
                // unchanged.
                if ( idx > 0)
	            {
                    // idx counts within the base name, which starts at the same position as the
                    // full file name, so it can be applied to the name with its extension.
                    strResultFilename = strResultFilename.Remove(idx, strReferenceLCID.Length);
                    strResultFilename = strResultFilename.Insert(idx, strTargetLCID);

                    msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, "Filename=\"" + strFileName + "\" localized to =\"" + strResultFilename + "\"");
	            }
                
            }

            return strResultFilename;                
        }
    }
}
