/*
 * Gathers paths of log and diagnostic files and builds a LogReport from them. The constructor
 * stores four objects, GetStartArguments returns them in a fixed order, and DoWorkInternal casts
 * them back by position before calling CreateLogReport. The paths come from the engine's step
 * logs, the lanlenor.ini file, spf files under the bundle directory, Windows folder logs, a temp
 * copy of WindowsUpdate.log, .NET setup logs, registry exports written by regedit, and extra
 * entries listed in the ini's SetupReport section. Some steps are wrapped in try/catch and others
 * are not, so an exception from an unguarded step leaves the worker.
 */
using System;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using System.IO;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using System.Diagnostics;
using System.Collections.Generic;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Custom worker implementation for setup report creation.
    /// </summary>
    public class SetupReportWorker : InstallWorkerTemplate
    {
        /// <summary>
        /// These four fields exist only to be returned by GetStartArguments; their order there must
        /// match the index casts in DoWorkInternal.
        /// </summary>
        private ProductEnvironment m_ProdEnviron;
        private ExecutionEngine m_Engine;
        private RuntimeConfig m_Config;
        private PropertyList m_PropertyMgr;

        /// <summary>
        /// Constructor with startup details used to write final setup log report
        /// </summary>
        /// <param name="prodEnv"></param>
        /// <param name="engine"></param>
        /// <param name="config"></param>
        /// <param name="propMgr"></param>
        public SetupReportWorker(ProductEnvironment prodEnv, ExecutionEngine engine, RuntimeConfig config, PropertyList propMgr)
        {
            m_ProdEnviron = prodEnv;
            m_Engine = engine;
            m_Config = config;
            m_PropertyMgr = propMgr;
        }

        /// <summary>
        /// Index order 0 to 3 is relied on by DoWorkInternal: environment, engine, config, property
        /// list.
        /// </summary>
        protected override object[] GetStartArguments()
        {
            return new object[] { m_ProdEnviron, m_Engine, m_Config, m_PropertyMgr };
        }

        /// <summary>
        /// The as-casts give null for a wrong type, and CreateLogReport uses cfg, engine and
        /// propMgr without null checks.
        /// </summary>
        protected override object DoWorkInternal(object[] args)
        {
            SetContext("DoWork()");

            // Get input parameter
            ProductEnvironment prodEnv = args[0] as ProductEnvironment;
            ExecutionEngine engine = args[1] as ExecutionEngine;
            RuntimeConfig cfg = args[2] as RuntimeConfig;
            PropertyList propMgr = args[3] as PropertyList;

            // CreateLogReport returns 0 whenever it finishes; failures it does not catch surface
            // as exceptions instead.
            int ret = CreateLogReport(prodEnv, engine, cfg, propMgr);
            RestoreContext();
            return ret;
        }
        private int CreateLogReport(ProductEnvironment prodEnv, ExecutionEngine engine, RuntimeConfig cfg, PropertyList propMgr)
        {
            // Supplies both the ini path and the bundle directory used below.
            LanlenorEnvironment lanlenorEnv = cfg.LanlenorEnvironment;

            SetContext("CreateLogReport()");

            // Paths are only collected in AdditionalFiles; nothing is packed until Create is
            // called at the end.
            LogReport logReport = new LogReport();

            // Add the relevant logs of the executed steps to the report
            List<string> relevantLog = engine.DetailedResults.GetRelevantLogs(ResultFilter.All);
            // ResultFilter.All takes the relevant logs of every executed step, whatever its
            // result.
            logReport.AdditionalFiles.AddRange(relevantLog);

            // Add the lanlenor.ini file
            string filePath = lanlenorEnv.LanlenorIniPath;
            // Added only when present, so a missing ini is silently left out.
            if (File.Exists(filePath))
            {
                logReport.AdditionalFiles.Add(filePath);
            }

            // Add all spf-files in the bundle directory and its subdirectories
            string[] sourceFiles = null;

            filePath = lanlenorEnv.BundleDir;
            if (Directory.Exists(filePath))
            {
                RaiseLogMessage(LogMessageSeverity.Verbose, "Search spf-files in directory: " + filePath);

                // The search is recursive, so spf files in every subdirectory of the bundle are
                // included.
                sourceFiles = Directory.GetFiles(filePath, "*.spf", SearchOption.AllDirectories);
                foreach (string sFile in sourceFiles)
                {
                    logReport.AdditionalFiles.Add(sFile);
                }
            }

            // add log files from the Windows folder (Citamis.str, S7*.txt, *_log.txt)
            string windowsFolder = propMgr.ResolvePlaceholders("[WINDOWSFOLDER]");
            // Added without an existence check, unlike the other entries in this method.
            logReport.AdditionalFiles.Add(Path.Combine(windowsFolder, "Citamis.str"));
            // These two searches are non-recursive and cover only the top of the Windows folder.
            sourceFiles = Directory.GetFiles(windowsFolder, "S7*.txt");
            foreach (string sFile in sourceFiles)
            {
                logReport.AdditionalFiles.Add(sFile);
            }
            sourceFiles = Directory.GetFiles(windowsFolder, "*_log.txt");
            foreach (string sFile in sourceFiles)
            {
                logReport.AdditionalFiles.Add(sFile);
            }

            // windows update log file contains relevant information on updates
            // however, it is protected by the OS, so copy it to temp dir for report
            string tempFolder = propMgr.ResolvePlaceholders("[TEMPFOLDER]");
            // Copy failures are caught and logged, so a locked or missing update log does not stop
            // the report.
            try
            {
                string dest = Path.Combine(tempFolder, "WindowsUpdate.log");
                // Overwrite is true, so a copy left from an earlier run is replaced.
                File.Copy(Path.Combine(windowsFolder, "WindowsUpdate.log"), dest, true);
                if (File.Exists(dest))
                {
                    logReport.AdditionalFiles.Add(dest);
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "WindowsUpdate.log was not copied to temp dir and will not be available in report.");
                }
            }
            catch (Exception e)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "WindowsUpdate.log could not be copied to temp dir:" + filePath + ", Exception:" + e.Message);
            }

            // add log files from %WINDOWSFOLDER%\Setup\logfiles (installatin logs of .NET)
            windowsFolder = Path.Combine(windowsFolder, "Setup\\LogFiles");
            // The .NET setup log folder is optional and skipped when absent.
            if (Directory.Exists(windowsFolder))
            {
                sourceFiles = Directory.GetFiles(windowsFolder, "*.txt");
                foreach (string sFile in sourceFiles)
                {
                    logReport.AdditionalFiles.Add(sFile);
                }
            }

            // add registry keys as reg dump into the log directory
            filePath = Path.GetDirectoryName(LogFile.GetInstance().FullPath);
            // The timestamp runs from a two-digit year down to seconds, so two dumps only collide
            // within the same second, which is when the delete below matters.
            string formatedTime = DateTime.Now.ToString("@yy-MM-dd_HH-mm-ss");
            string filePathHKLM32 = Path.Combine(filePath, "HKLM_Siemens32" + formatedTime + ".txt");
            if (File.Exists(filePathHKLM32))
            {
                File.Delete(filePathHKLM32);
            }

            // use regedit to export the registry keys
            ProcessStartInfo psi = new ProcessStartInfo("regedit.exe", "/a \"" + filePathHKLM32 + "\" HKEY_LOCAL_MACHINE\\Software\\Siemens");
            psi.CreateNoWindow = true;
            psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // WaitForExit makes sure the export file is finished before the report is built.
            Process pr = Process.Start(psi);
            pr.WaitForExit();

            // On 64-bit Windows a second export is taken through the sysnative alias, which from a
            // 32-bit process reaches the native 64-bit tool and so the 64-bit registry view; the
            // first export reads the redirected 32-bit view.
            if (Installer.OperatingSystem.Version.Platform == OsPlatform.AMD64)
            {
                try
                {
                    // dump both 32 and 64 bit registries in this case
                    string filePathHKLM64 = Path.Combine(filePath, "HKLM_Siemens64" + formatedTime + ".txt");
                    if (File.Exists(filePathHKLM64))
                    {
                        File.Delete(filePathHKLM64);
                    }
                    psi = new ProcessStartInfo("C:\\Windows\\sysnative\\regedt32.exe", "/a \"" + filePathHKLM64 + "\" HKEY_LOCAL_MACHINE\\Software\\Siemens");
                    psi.CreateNoWindow = true;
                    psi.UseShellExecute = true;
                    psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    pr = Process.Start(psi);
                    pr.WaitForExit();

                }
                catch (Exception e)
                {
                    // Only this second export is guarded; a failure of the first regedit call is
                    // not caught.
                    RaiseLogMessage(LogMessageSeverity.Error, "Regedit.exe in native x64 mode could not be called, Exception:" + e.Message);
                }
            }

            // Make log report more configurable via lanlenor.ini
            // read said lanlenor.ini from install dir => all files
            // => added to report
            if (cfg.LanlenorIniInstance != null)
            {
                // Each line of the SetupReport section is resolved for placeholders and then
                // treated as a file path or as a folder plus a wildcard file name.
                foreach (string line in cfg.LanlenorIniInstance.ReadSection(LanlenorIni.Definition.SetupReport.Empty.SectionName))
                {
                    string actFileOrPath = propMgr.ResolvePlaceholders(line);
                    if (!String.IsNullOrEmpty(actFileOrPath))
                    {
                        try
                        {
                            string path = Path.GetDirectoryName(actFileOrPath);
                            string filename = Path.GetFileName(actFileOrPath);
                            // A wildcard is honoured only in the file-name part, for example a
                            // line ending in "\*.log" adds every matching file of that folder,
                            // non-recursively.
                            if (filename.Contains("*"))
                            {
                                if (Directory.Exists(path))
                                {
                                    sourceFiles = Directory.GetFiles(path, filename);
                                    foreach (string sFile in sourceFiles)
                                    {
                                        logReport.AdditionalFiles.Add(sFile);
                                        RaiseLogMessage(LogMessageSeverity.Verbose, "Additional entry parametrized in LANLENOR.ini added: " + sFile);
                                    }
                                }
                                else
                                {
                                    RaiseLogMessage(LogMessageSeverity.Info, "Additional entry for log report will be ignored. Directory doesn't exist: '" + actFileOrPath + "'; Original entry: " + line);
                                }
                            }
                            else
                            {
                                if (File.Exists(actFileOrPath))
                                {
                                    logReport.AdditionalFiles.Add(actFileOrPath);
                                    RaiseLogMessage(LogMessageSeverity.Verbose, "Additional entry parametrized in LANLENOR.ini added: " + actFileOrPath);
                                }
                                else
                                {
                                    RaiseLogMessage(LogMessageSeverity.Info, "Additional entry for log report will be ignored. File doesn't exist: '" + actFileOrPath + "'; Original entry: " + line);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The catch covers path errors from a malformed line, so one bad entry
                            // does not stop the remaining ones.
                            RaiseLogMessage(LogMessageSeverity.Error, "Additional entry for log report makes trouble: '" + line + "'; Details: " + ex.Message);
                        }
                    }
                }
            }

            RaiseLogMessage("Start creating LogReport...");
            // OnMessage reports progress separately from the log line written just before.
            OnMessage("Creating of the LogReport started...");
            // Create builds the report from all paths collected above; ReportFile then holds the
            // resulting file.
            logReport.Create();

            RaiseLogMessage(string.Format("LogReport creating finished. LogReportFile: {0}", logReport.ReportFile));

            RestoreContext();
            // Returns 0 whether or not the optional pieces above were found.
            return 0;
        }
    }
}
