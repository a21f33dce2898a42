using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    /// <summary>
    /// Creates a log report. 
    /// The structure of the log report:
    /// 
    /// Reports
    ///  |
    ///  |- Setup_report.cab                    - created at the current run
    ///  |- Setup_report_OLD_<DATE>.cab         - can be chosen by the user to upload
    /// 
    /// </summary>
    public class LogReport : MessageSender
    {
        #region Events
        /// <summary>
        /// Raised after both Create and CreateAsync, on the calling thread or the worker's
        /// completion.
        /// </summary>
        public event EventHandler<LogReportCompletedEventArgs> LogReportCompleted;

        private void OnLogReportCompleted()
        {
            if (LogReportCompleted != null)
            {
                // m_ReportFile is only assigned when a cabinet is created, so after a failed run
                // it still holds the previous report or null.
                LogReportCompletedEventArgs arg = new LogReportCompletedEventArgs(m_ReportFile);
                LogReportCompleted(this, arg);
            }
        }
        #endregion Events

        #region Constructor

        public LogReport()
        {
        }

        #endregion Constructor

        #region Members

        public const string ReportDirName = "Reports";
        public const string ReportFileName = "Setup_report";
        public const string ReportFileExt = "cab";
        /// <summary>
        /// Counts only the archived _OLD_ reports; the current Setup_report.cab comes on top.
        /// </summary>
        public const int MaxReportsCount = 5; // consider about SCDB size (max. allowed 10 MB)

        List<string> m_AdditionalFiles = new List<string>();
        private BackgroundWorker m_Worker = null;
        private string m_ReportFile;

        #endregion Members

        #region Properties

        /// <summary>
        /// Gets the actual log report.
        /// </summary>
        public string ReportFile
        {
            get
            {
                return m_ReportFile;
            }
        }

        /// <summary>
        /// Indicates if log report is currently creation.
        /// This can be used, if async creation of log report is executed.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                bool retVal = false;
                if (m_Worker != null)
                {
                    retVal = m_Worker.IsBusy;
                }
                return retVal;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Can use to add additional log file, which is not part of Temp log dir.
        /// If log file file doesn't exist, it will be ignored without any exception.
        /// </summary>
        public List<string> AdditionalFiles
        {
            get
            {
                return m_AdditionalFiles;
            }
        }

        public void Create()
        {
            CreateInternal();
            OnLogReportCompleted();
        }

        /// <summary>
        /// Creats Log report in async mode - at the end it will call event LogReportCompleted.
        /// </summary>
        public void CreateAsync()
        {
            // Each call creates a new worker, and IsBusy reflects only the latest one.
            m_Worker = new BackgroundWorker();
            m_Worker.DoWork += new DoWorkEventHandler(m_Worker_DoWork);
            m_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_Worker_RunWorkerCompleted);
            m_Worker.WorkerReportsProgress = false;
            m_Worker.WorkerSupportsCancellation = false;
            m_Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Raised whatever the outcome of DoWork; callers should check ReportFile.
        /// </summary>
        private void m_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnLogReportCompleted();
        }

        private void m_Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            CreateInternal();
        }

        /// <summary>
        /// The Reports folder is a subfolder of the directory that holds the log file.
        /// </summary>
        public static string GetReportsDir()
        {
            //lint -e{702} - LogFile is Singleton and can't become non-static
            LogFile logger = LogFile.GetInstance();
            string logDir = Path.GetDirectoryName(logger.FullPath);
            return Path.Combine(logDir, ReportDirName);
        }

        private void CreateInternal()
        {
            SetContext("CreateInternal()");
            if (CabCompression.CanUseCabCompression())
            {
                // determine files which will be added into cab
                List<string> additionalFiles = new List<string>();
                // Copy under the lock so the loop below works on a stable snapshot, even on the
                // background thread.
                lock (m_AdditionalFiles)
                {
                    additionalFiles.AddRange(m_AdditionalFiles);
                }

                LogFile logger = LogFile.GetInstance();
                //lint -e{702} - LogFile is Singleton and can't become non-static
                string logDir = Path.GetDirectoryName(logger.FullPath);
                // The listing is non-recursive and taken before the cabinet is built, so the
                // Reports subfolder and the new report are not included.
                string[] files = Directory.GetFiles(logDir);
                string reportDir = GetReportsDir();
                string reportFile = Path.Combine(reportDir, ReportFileName + "." + ReportFileExt);

                try
                {
                    if (!Directory.Exists(reportDir))
                    {
                        Directory.CreateDirectory(reportDir);
                    }
                    // archive existing report, request comes from In-Installer 
                    // user will be ask at the next start to send an old report
                    if (File.Exists(reportFile))
                    {
                        FileInfo fi = new FileInfo(reportFile);
                        // The name has the form Setup_report_OLD_yyyy-MM-dd_HH-mm-ss.cab. Two
                        // reports with the same timestamp collide, so the older archive is deleted
                        // first because File.Move fails if the target exists.
                        string oldFileName = ReportFileName + "_OLD_" + fi.LastWriteTime.ToString("yyyy-MM-dd_HH-mm-ss") + "." + ReportFileExt;
                        oldFileName = Path.Combine(reportDir, oldFileName);
                        if (File.Exists(oldFileName))
                        {
                            File.Delete(oldFileName);
                        }
                        File.Move(reportFile, oldFileName);
                    }
                    // delete too old reports
                    string[] oldReports = Directory.GetFiles(reportDir, ReportFileName + "_OLD_*." + ReportFileExt);
                    if (oldReports.Length > MaxReportsCount)
                    {
                        // The timestamp format sorts chronologically as text, so the oldest
                        // archives come first. For example, with 7 archives the 2 oldest are
                        // deleted, leaving 5.
                        SortedList<string, string> reportList = new SortedList<string, string>();
                        foreach (string oldReport in oldReports)
                        {
                            reportList.Add(Path.GetFileName(oldReport), oldReport);
                        }
                        int reportCount = reportList.Count;
                        foreach(string oldReport in reportList.Values)
                        {
                            if (reportCount <= MaxReportsCount)
                            {
                                break; // don't delete to new files
                            }
                            File.Delete(oldReport);
                            reportCount--;
                        }
                    }
                }
                catch (Exception)
                {
                    // no write access to RCD_TEMP root dir for Network user, LogDir CAN'T be created or removed => NO error if it fail
                    // don't print message because logging is maybe not available -> will generate exception
                }

                // determine files which will be added to cab - inlcude
                CabCompression cab = new CabCompression(reportFile);
                // Stays null on any failure below, which triggers the error message after the
                // finally block.
                String report = null;
                cab.CompType = CabCompression.CompressionType.MsZip;

                try
                {
                    // add all files from Setup\Log folder, ignore old result files
                    foreach (string file in files)
                    {
                        // Skips earlier report cabinets lying in the log directory: any path
                        // containing "Setup_report" that ends with ".cab".
                        if (!file.Contains(Path.GetFileNameWithoutExtension(reportFile)) ||
                            !file.EndsWith(Path.GetExtension(reportFile), StringComparison.OrdinalIgnoreCase))
                        {
                            cab.Files.Add(file);
                        }
                    }
                    // add additional files if file exists
                    foreach (string file in additionalFiles)
                    {
                        if (!String.IsNullOrEmpty(file))
                        {
                            // Relative paths are resolved against the current working directory.
                            // Files already in the list, for example from the log folder, are not
                            // added twice.
                            string fullLogFile = Path.GetFullPath(file);
                            if (File.Exists(fullLogFile))
                            {
                                if (!cab.FileIsAlreadyInList(fullLogFile))
                                {
                                    cab.Files.Add(fullLogFile);
                                }
                            }
                            else
                            {
                                // A missing file only produces a warning; the report is still
                                // created.
                                RaiseLogMessage(LogMessageSeverity.Warning, "Additional log file doesn't exist: " + file);
                            }
                        }
                    }
                    report = cab.CreateCabinet();
                    m_ReportFile = report;
                }
                catch (Exception e)
                {
                    RaiseLogMessage(LogMessageSeverity.Warning, e);
                }
                finally
                {
                    // Runs on success and on failure.
                    cab.Dispose();
                }
                if (String.IsNullOrEmpty(report))
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "Log report creation failed.");
                }
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Possibility to create log report will be disabled, because the MakeCab.exe is not found.");
            }
            // Pairs with the SetContext call at the start of the method.
            RestoreContext();
        }

        #endregion Public methods
    }

    #region LogReportCompletedEventArgs
    public class LogReportCompletedEventArgs : EventArgs
    {
        private string m_LogReportFile = String.Empty;

        public string LogReportFile
        {
            get
            {
                return m_LogReportFile;
            }
        }

        public LogReportCompletedEventArgs(string logReportFile)
        {
            m_LogReportFile = logReportFile;
        }
    }
    #endregion LogReportCompletedEventArgs
}
