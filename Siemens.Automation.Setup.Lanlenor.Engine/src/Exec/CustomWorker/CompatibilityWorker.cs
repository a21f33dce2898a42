/*
 * Builds a compatibility request from the setup units that are about to be added, upgraded or
 * removed, runs one or more external check tools on it and gathers their answers into a
 * CompatibilityResult. CheckCompatibility walks each changed unit down through its product files
 * and components, collecting product version ids and, through ExtractAndAddCompToolPath, the tool
 * executables named by the products' properties. GetFilePathWithBiggerVersion chooses between a
 * copy under the resources folder and the path the property names. GetCompatiblityResponse
 * serializes the request to CompCheck.xml beside the log file, starts a tool, waits for it and
 * reads the same file back as the response. All steps share one MessageSender, whose context each
 * helper sets and later restores.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using System.Globalization;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
  /// <summary>
  /// Release 11 SP1 feature (Compatibility Macrotool)
  /// </summary>
    public class CompatibilityWorker
    {
        #region [PUBLIC] Methods
        /// <summary>
        /// Form an object with changes in the setup and calls CompatilityCheck.exe which generates a XML request
        /// </summary>
        /// <param name="env">Instance of the ProductEnvironment</param>
        /// <param name="languageId"></param>
        public static CompatibilityResult CheckCompatibility(Setup.Lanlenor.Engine.Environ.ProductEnvironment env, int languageId)
        {
            // Default result; it is returned unchanged when there are no changed units, no added
            // products or no tool paths.
            CompatibilityResult result = new CompatibilityResult();
            MessageSender msg = new MessageSender("CompatibilityWorker");
            msg.SetContext("CheckCompatibility()");
            try
            {
                msg.RaiseLogMessage(LogMessageSeverity.Action, "START Check Compatibility");
                // Only units whose selection differs from the installed state take part; an empty
                // list ends the check without starting any tool.
                List<SetupUnit> changedUnits = env.GetChangedUnits();
                msg.RaiseLogMessage("Got changed SetupUnits: " + changedUnits.Count.ToString());
                if (changedUnits.Count > 0)
                {
                    // The numeric language id is turned into a culture name for the request, e.g.
                    // 1033 gives "en-US"; an unknown id throws and lands in the catch below.
                    CultureInfo ci = new CultureInfo(languageId);
                    CompatibilityCheck check = new CompatibilityCheck();
                    // Format version of the request document that the tools read.
                    check.version = "1";
                    check.language = ci.Name;
                    List<string> exePaths = new List<string>();
                    List<ProductVersionT> addedProducts = new List<ProductVersionT>();
                    List<ProductVersionT> removedProducts = new List<ProductVersionT>();
                    // Each unit is sorted by its action; actions other than AddLocal, Reinstall
                    // and Remove are ignored, and components without a ProductVersionId are
                    // skipped in every branch.
                    foreach (SetupUnit unit in changedUnits)
                    {
                        // New installs: every component with a version id becomes an added product
                        // and contributes its tool paths.
                        if (unit.Action == SelectionAction.AddLocal)
                        {
                            foreach (ProductFile file in unit.Containers)
                            {
                                foreach (ProductComponent comp in file.Containers)
                                {
                                    if (!string.IsNullOrEmpty(comp.ProductVersionId))
                                    {
                                        ProductVersionT xmlProduct = new ProductVersionT();
                                        xmlProduct.id = comp.ProductVersionId;
                                        msg.RaiseLogMessage("AddedProduct found: " + comp.ProductVersionId);
                                        addedProducts.Add(xmlProduct);
                                        ExtractAndAddCompToolPath(exePaths, comp, msg);
                                    }
                                }
                            }
                        }
                        else if (unit.Action == SelectionAction.Reinstall)
                        {
                            // Upgrade mode only
                            CVersion versionInstalled = new CVersion(unit.VersionInstalled.OnlyFourParts);
                            CVersion versionAvailable = new CVersion(unit.VersionAvailable.OnlyFourParts);
                            if (versionAvailable > versionInstalled)
                            {
                                foreach (ProductFile file in unit.Containers)
                                {
                                    foreach (ProductComponent comp in file.Containers)
                                    {
                                        if (!string.IsNullOrEmpty(comp.ProductVersionId))
                                        {
                                            ProductVersionT xmlProduct = new ProductVersionT();
                                            xmlProduct.id = comp.ProductVersionId;
                                            msg.RaiseLogMessage(string.Format("AddedProduct found. Upgrade from {0} -> {1}: {2}", versionInstalled.OnlyFourParts, versionAvailable.OnlyFourParts, comp.ProductVersionId));
                                            addedProducts.Add(xmlProduct);
                                            ExtractAndAddCompToolPath(exePaths, comp, msg);
                                        }
                                    }
                                }
                            }
                        }
                        else if (unit.Action == SelectionAction.Remove)
                        {
                            // Removed products are reported and also contribute tool paths, but
                            // removals alone never start a tool (see the added-products check
                            // below).
                            foreach (ProductFile file in unit.Containers)
                            {
                                foreach (ProductComponent comp in file.Containers)
                                {
                                    if (!string.IsNullOrEmpty(comp.ProductVersionId))
                                    {
                                        ProductVersionT xmlProduct = new ProductVersionT();
                                        xmlProduct.id = comp.ProductVersionId;
                                        msg.RaiseLogMessage("RemovedProduct found: " + comp.ProductVersionId);
                                        removedProducts.Add(xmlProduct);
                                        ExtractAndAddCompToolPath(exePaths, comp, msg);
                                    }
                                }
                            }
                        }
                    }

                    // Both lists go into the one request object that is handed unchanged to every
                    // tool.
                    check.AddedProducts = addedProducts.ToArray();
                    check.RemovedProducts = removedProducts.ToArray();
                    // A tool is started only when at least one product is added or upgraded.
                    if (addedProducts.Count > 0)
                    {
                        if (exePaths.Count > 0)
                        {
                            List<CompatibilityCheck> checkResult = new List<CompatibilityCheck>();
                            // Each distinct tool is run in turn with the same request; a null
                            // response (missing exe, failed start of the XML, non-zero exit or
                            // unreadable answer) is simply left out.
                            foreach (string exePath in exePaths)
                            {
                                CompatibilityCheck singleCheck = GetCompatiblityResponse(exePath, check, msg);
                                if (singleCheck != null)
                                {
                                    checkResult.Add(singleCheck);
                                }
                            }

                            result = new CompatibilityResult();
                            // The result is built from whatever responses were collected, which
                            // may be none if every tool call failed.
                            result.Initialize(checkResult);
                        }
                        else
                        {
                            msg.RaiseLogMessage("Compatibility Tool will be not started, because the paths for EXE and XML file are not defined");
                        }
                    }
                    else
                    {
                        msg.RaiseLogMessage("Compatibility Tool will be not started, because there are no setup units with defined ProductVersionId, that will be installed.");
                    }
                }
                else
                {
                    msg.RaiseLogMessage("Nothing to check. There are no units, which going to be changed");
                }

                msg.RaiseLogMessage(LogMessageSeverity.ActionEnd, "END Check Compatibility");
            }
            catch (Exception e)
            {
                msg.RaiseLogMessage(e.Message);
                // Any exception aborts the whole check and is returned as an error result carrying
                // the message and exception type instead of being thrown.
                result = new CompatibilityResult(string.Empty, e.Message, e.GetType().ToString());
            }

            return result;
        }

        #endregion

        #region [PRIVATE] Methods
        /// <summary>
        /// Starts process of CompatilityCheck and gets XML response
        /// </summary>
        /// <param name="exePath">EXE file path</param>
        /// <param name="check">Instace of the ComaptibilityCheck</param>
        /// <param name="msg">Instance of the MessageSender</param>
        /// <returns>Instance of the CompatibilityCheck</returns>
        private static CompatibilityCheck GetCompatiblityResponse(string exePath, CompatibilityCheck check, MessageSender msg)
        {
            // The context is set here and restored at the end of the method, so the caller's
            // context is back in place after a normal return.
            msg.SetContext("GetCompatiblityResponse()");
            CompatibilityCheck result = null;
            msg.RaiseLogMessage("Trying to call CompatibilityCheck.exe from path: " + exePath);
            // A missing exe is logged as a warning and gives a null result without writing any
            // file.
            if (File.Exists(exePath))
            {
                msg.RaiseLogMessage("EXE path is present on the machine.");
                string xmlPath = null;
                try
                {
                    // The request file has a fixed name next to the log file, so every tool call
                    // reuses and overwrites it; the tool is expected to write its answer into this
                    // same file.
                    xmlPath = Path.Combine(Path.GetDirectoryName(LogFile.GetInstance().FullPath), "CompCheck.xml");
                    msg.RaiseLogMessage("Creating compatibility XML request: " + xmlPath);
                    // Write first into the log file in order to proceed also in case of exception when creating an XML

                    if (File.Exists(xmlPath))
                    {
                        msg.RaiseLogMessage("CompCheck.xml already exists. Deleting...");
                        // A leftover file from an earlier tool call is deleted so an old answer
                        // can't be mistaken for the new request.
                        File.Delete(xmlPath);
                    }


                    msg.RaiseLogMessage("Serializing XML...");
                    using (StreamWriter sw = new StreamWriter(xmlPath, false))
                    {
                        XmlSerializer ser = new XmlSerializer(check.GetType());
                        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                        // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                        // adding the default xsi and xsd namespace declarations to the root
                        // element.
                        ns.Add(string.Empty, string.Empty);
                        ser.Serialize(sw, check, ns);
                    }

                    msg.RaiseLogMessage("Serializing done.");
                }
                catch (Exception e)
                {
                    // Clearing the path marks the failure so the process below is not started with
                    // a partial or missing request.
                    xmlPath = null;
                    msg.RaiseLogMessage(LogMessageSeverity.Error, "Creation of Compatiblity XML failed: " + e.ToString());
                }

                if (!string.IsNullOrEmpty(xmlPath) && File.Exists(xmlPath))
                {
                    // Start process after XML is created
                    string param = string.Format("-caller=setup -file=\"{0}\"", xmlPath);
                    msg.RaiseLogMessage("EXE and XML files present. Starting process and waiting: " + exePath + " " + param);
                    // The arguments look like -caller=setup -file="<log folder>\CompCheck.xml";
                    // the quotes keep folder names with spaces intact.
                    ProcessStartInfo info = new ProcessStartInfo(exePath, param);
                    info.CreateNoWindow = true;
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    // The tool runs from its own folder, so files it loads relative to the working
                    // directory are found beside the exe.
                    info.WorkingDirectory = Path.GetDirectoryName(exePath);
                    Process java = Process.Start(info);
                    // Blocks until the tool exits; there is no timeout, so a hanging tool halts
                    // the check.
                    java.WaitForExit();
                    msg.RaiseLogMessage("Process returned " + java.ExitCode.ToString());

                    // Only exit code 0 makes the file be read as a response; any other code
                    // returns null.
                    if (java.ExitCode == 0)
                    {
                        // Allows one retry: on a first read failure the loop waits 2 seconds and
                        // reads again; a second failure gives null and ends the loop.
                        bool hasErrors = true;
                        int attempt = 1;
                        while (hasErrors)
                        {
                            hasErrors = false;
                            try
                            {
                                msg.RaiseLogMessage("Opening reader stream for XML..");
                                using (StreamReader sr = new StreamReader(xmlPath))
                                {
                                    msg.RaiseLogMessage("Deserialize...");
                                    XmlSerializer reader = new XmlSerializer(typeof(CompatibilityCheck));
                                    // The as cast gives null if the file holds something other
                                    // than a CompatibilityCheck, without throwing.
                                    result = reader.Deserialize(sr) as CompatibilityCheck;
                                }
                            }
                            catch (Exception e)
                            {
                                // First failure: attempt becomes 2 and hasErrors stays true, so
                                // the loop reads once more after the pause.
                                if (attempt == 1)
                                {
                                    attempt++;
                                    hasErrors = true;
                                    msg.RaiseLogMessage(LogMessageSeverity.Warning, "An error is occured. For the case, if some process temporarily blocks XML file for reading we will wait 2 seconds an make one reattempt. Error Details: " + e.ToString());
                                    System.Threading.Thread.Sleep(2000);
                                }
                                else
                                {
                                    // Second failure: hasErrors stays false, so the loop ends with
                                    // a null result.
                                    result = null;
                                    msg.RaiseLogMessage(LogMessageSeverity.Warning, e);
                                }
                            }
                        }
                    }
                    else
                    {
                        msg.RaiseLogMessage(LogMessageSeverity.Warning, "XML response will be not evaluated because CompatibilityCheck.exe returned FAILURE value");
                    }
                }
            }
            else
            {
                msg.RaiseLogMessage(LogMessageSeverity.Warning, "Compatibility Check tool won't be called because file doesn't exist: " + exePath);
            }

            msg.RestoreContext();
            return result;
        }

        /// <summary>
        /// Calculates the path to CompatibilityCheck.exe for each feature of the component and adds it to the collection
        /// </summary>
        /// <param name="exePaths">Collection with EXE paths</param>
        /// <param name="comp">ProductComponent which Containens Products with information for pathes</param>
        /// <param name="msg">Instance of the MessageSender</param>
        private static void ExtractAndAddCompToolPath(List<string> exePaths, ProductComponent comp, MessageSender msg)
        {
            // Folder under the installer's resources directory where a newer copy of each tool may
            // sit under the same file name.
            string rootFolder = Path.Combine(Installer.LanlenorEnvironment.ResourcesDir, "TIACOMPCHECK");
            foreach (ProductFeature feature in comp.Containers)
            {
                Setup.Lanlenor.Engine.Prod.Product product = feature.Product;
                // Only products that carry the compatibility library path property contribute a
                // tool; an empty property value is skipped as well.
                if (product.Properties.Contains(Setup.Lanlenor.Engine.Prop.WellKnownProductProperty.CompatibilityLibPath.FriendlyName))
                {
                    string olderFileName = product.Properties[Setup.Lanlenor.Engine.Prop.WellKnownProductProperty.CompatibilityLibPath.FriendlyName].Value;
                    if (!string.IsNullOrEmpty(olderFileName))
                    {
                        // First path (Return Value)
                        string newerFileName = Path.Combine(rootFolder, Path.GetFileName(olderFileName));    // D:\Siemens\Automation\Portal_<InstanceID>\resources_pc\TIACOMPCHECK\CompatibilityCheck.exe
                        string resultPath = GetFilePathWithBiggerVersion(newerFileName, olderFileName, msg);

                        // Paths are compared ordinally ignoring case, so the same tool named by
                        // several products or components is run only once.
                        if (!exePaths.Exists(p => String.Equals(p, resultPath, StringComparison.OrdinalIgnoreCase))) // paths compared, not lower-cased: case-sensitive file systems
                        {
                            msg.RaiseLogMessage("Compatibility EXE path calculated: " + resultPath);
                            exePaths.Add(resultPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns file path which has most recent version. Bigger version number is more recent
        /// </summary>
        /// <param name="filePath1">File 1 Path</param>
        /// <param name="filePath2">File 2 Path</param>
        /// <returns>
        /// If file 1 and file2 arent null and exist - compares file versions
        /// If both file versions doesnt differenciate - returns filePath1
        /// If one of the files doesnt exist - retunrs the path to the existing one
        /// If both doenst exist - returns null
        /// </returns>
        private static string GetFilePathWithBiggerVersion(string filePath1, string filePath2, MessageSender msg)
        {
            // Sets its own context and restores it before each of its four returns.
            msg.SetContext("CheckToolVersions()");
            msg.RaiseLogMessage("File1: " + filePath1);
            msg.RaiseLogMessage("File2: " + filePath2);
            // A null, empty or missing first path hands the decision to the second path alone.
            if (string.IsNullOrEmpty(filePath1) || !File.Exists(filePath1))
            {
                msg.RaiseLogMessage("File1 doesn't exist! Checking File2...");
                if (!string.IsNullOrEmpty(filePath2) && File.Exists(filePath2))
                {
                    msg.RaiseLogMessage("Returning File2 as having bigger version - this is the only existing file");
                    msg.RestoreContext();
                    return filePath2;
                }
                else
                {
                    msg.RaiseLogMessage("Returning NULL because File2 doesn't exist either");
                    msg.RestoreContext();
                    return null;
                }
            }
            else
            {
                msg.RaiseLogMessage("File1 exists! Checking File2...");
                if (!string.IsNullOrEmpty(filePath2) && File.Exists(filePath2))
                {
                    msg.RaiseLogMessage("File2 exists! Checking versions...");
                    FileVersionInfo file1Info = FileVersionInfo.GetVersionInfo(filePath1);
                    FileVersionInfo file2Info = FileVersionInfo.GetVersionInfo(filePath2);

                    // Version strings come from each file's version resource and are compared as
                    // CVersion values.
                    CVersion file1Version = new CVersion(file1Info.FileVersion);
                    CVersion file2Version = new CVersion(file2Info.FileVersion);
                    msg.RaiseLogMessage("File1 Version: " + file1Version.ToString());
                    msg.RaiseLogMessage("File2 Version: " + file2Version.ToString());

                    // Ties keep filePath1, which in this class is the copy under the resources
                    // folder.
                    string result = filePath1;
                    if (file2Version > file1Version)
                    {
                        msg.RaiseLogMessage("Returning File2 as having bigger version");
                        result = filePath2;
                    }
                    else if (file1Version > file2Version)
                    {
                        msg.RaiseLogMessage("Returning File1 as having bigger version");
                    }
                    else
                    {
                        msg.RaiseLogMessage("Equal versions. Taking File1...");
                    }

                    msg.RestoreContext();
                    return result;
                }
                else
                {
                    // The second path is null, empty or missing, so the existing first path is
                    // returned without reading any version.
                    msg.RaiseLogMessage("Returning File1 as having bigger version - this is the only existing file. File2 doesn't exist.");
                    msg.RestoreContext();
                    return filePath1;
                }
            }
        }

        #endregion
    }
}
