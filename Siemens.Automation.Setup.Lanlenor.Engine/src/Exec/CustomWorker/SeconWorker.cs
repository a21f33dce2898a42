/*
 * Runs one external security-configuration call for a setup unit, either before or after that
 * unit's install or uninstall. The constructor stores the step, GetStartArguments hands it back as
 * the only argument, and DoWorkInternal unpacks it. DoWorkInternal asks
 * Installer.SecurityEnvironment for an OP file and the executable path, then picks a SeconExe
 * function from the unit's action, the step's moment and, after the unit has run, its result. It
 * runs the executable and reloads the same OP file to log its results section. The returned code
 * is Success only when the call ran, returned 0 and the OP file could be read back; the skip paths
 * also return Success.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using System.IO;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.PlugIn;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;

using Siemens.Automation.Setup.Core.Runtime.Worker;
using System.Diagnostics;
using System.Xml.XPath;



namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Represents worker to excute a Secon call.
    /// </summary>
    public class SeconWorker : InstallWorkerTemplate
    {
        #region private members

        /// <summary>
        /// Set by the constructor and returned through GetStartArguments, so it arrives in
        /// DoWorkInternal as args[0].
        /// </summary>
        private ExecutionStepSecon m_Step;
        /// <summary>
        /// Path returned by CreateSeconOpFile; the same file is passed to the executable as input
        /// and later reloaded to read the results section it holds afterwards.
        /// </summary>
        private string m_OpFile;
        /// <summary>
        /// Return code of the executable, where 0 counts as success; it is also overwritten with a
        /// nonzero value when the OP file cannot be reloaded, so the final check treats that case
        /// as a failure.
        /// </summary>
        private int m_SeconRetValue;

        #endregion

        /// <summary>
        /// Initialize the worker with the correct execution step to call the Secon with
        /// </summary>
        /// <param name="step"></param>
        public SeconWorker(ExecutionStepSecon step)
        {
            m_Step = step;
        }

        /// <summary>
        /// Provides the object with which the DoWork was started
        /// </summary>
        /// <returns></returns>
        protected override object[] GetStartArguments()
        {
            // One-element array; DoWorkInternal reads it back with an as-cast on args[0].
            return new object[] { m_Step };

        }

        /// <summary>
        /// Calls the Secon with the supported parameters.
        /// </summary>
        /// <param name="args">SeCon ExecutionStep</param>
        /// <returns></returns>
        protected override object DoWorkInternal(object[] args)
        {
            // Paired with RestoreContext at the end; the method has no early return, so every
            // branch reaches it.
            SetContext("ExecuteSeconWork()");

            // Get input parameter 
            ExecutionStepSecon step = args[0] as ExecutionStepSecon;
            // The start value matters for the paths that skip the call: a null setup unit, or a
            // product that needs no activity, only logs an error and still returns Success.
            InstallerError ret = InstallerError.Success;

            RaiseLogMessage(LogMessageSeverity.Debug, "START SeconWorker for " + step.ToString());

            // get the setup unit related to the Secon step
            SetupUnitFromBundle setupUnitFromBundle = step.RelatedExecutionStep.SetupUnitFromBundle;
            // Null when the related step carries no setup unit from the bundle.
            if (setupUnitFromBundle != null)
            {
                // Execute Secon only for Products with a security description.
                if (setupUnitFromBundle.SeconProduct.NeedsSeconActivity)
                {
                    // Error Case expectation
                    ret = InstallerError.FunctionFailed;

                    // Step 1) Create OP-File for Secon
                    //-----------------------------------
                    RaiseLogMessage("Creating OPFile for SeCon...");
                    // InstallationMoment (0 before, 1 after) is passed so that the file is built
                    // for the right timing.
                    m_OpFile = Installer.SecurityEnvironment.CreateSeconOpFile(setupUnitFromBundle.SeconProduct, step.InstallationMoment, -1);
                    // Both checks are needed: a null or empty path, or a path with no file behind
                    // it, leads to the error branch below with ret left at FunctionFailed.
                    if (!String.IsNullOrEmpty(m_OpFile) && File.Exists(m_OpFile))
                    {
                        // The file was created, so we can continue...
                        RaiseLogMessage("OPFile for SeCon created: " + m_OpFile);
                        // The executable path is looked up for a one-element list holding only
                        // this unit's product.
                        string SeconExePath = Installer.SecurityEnvironment.GetSeconExePath(new List<SeconProduct>() { setupUnitFromBundle.SeconProduct });

                        // If the executable is missing, no call is made, and the check below keeps
                        // ret at FunctionFailed.
                        if (File.Exists(SeconExePath))
                        {
                            // Step 2) initiate Secon function
                            //------------------------------------
                            SeconExe.FunctionName fnName = SeconExe.FunctionName.Null;
                            // Example: for Remove at moment 1 with a failed unit,
                            // UninstallFeatures is skipped and CancelSetFeatures is chosen; any
                            // action other than Remove follows the install rules.
                            if (setupUnitFromBundle.Action == SelectionAction.Remove)
                            {
                                // Rule for Uninstallation
                                // Before Uninstall ->UninstallFeatures
                                // After SUCCEEDED  Uninstall -> UninstallFeatures
                                // After FAILED     Uninstall -> CancelSetFeatures
                                if (step.InstallationMoment == 0)
                                {
                                    RaiseLogMessage("Call Secon in mode: Before Uninstall");
                                    fnName = SeconExe.FunctionName.UninstallFeatures;
                                }
                                else
                                {
                                    // Any moment other than 0 is handled as "after", including
                                    // values other than 1.
                                    if (step.RelatedExecutionStep.Result.SetupSucceeded == true)
                                    {
                                        RaiseLogMessage("Call Secon in mode: After Uninstall");
                                        fnName = SeconExe.FunctionName.UninstallFeatures;
                                    }
                                    else
                                    {
                                        RaiseLogMessage("Call Secon in mode: After FAILED Uninstall");
                                        fnName = SeconExe.FunctionName.CancelSetFeatures;
                                    }
                                }
                            }
                            else
                            {
                                // Rule for Installation
                                // Before Install -> ApplyFeatures
                                // After  SUCCEEDED Install -> ApplyFeatures
                                // After  FAILED    Install -> CancelSetFeatures
                                if (step.InstallationMoment == 0)
                                {
                                    RaiseLogMessage("Call Secon in mode: Before Install");
                                    fnName = SeconExe.FunctionName.ApplyFeatures;
                                }
                                else
                                {
                                    if (step.RelatedExecutionStep.Result.SetupSucceeded == true)
                                    {
                                        RaiseLogMessage("Call Secon in mode: After Install");
                                        fnName = SeconExe.FunctionName.ApplyFeatures;
                                    }
                                    else
                                    {
                                        RaiseLogMessage("Call Secon in mode: After FAILED Install");
                                        fnName = SeconExe.FunctionName.CancelSetFeatures;
                                    }
                                }
                            }


                            // Initialize Info
                            SeconExe.ProcessProperties.FileName = SeconExePath;
                            // ProcessProperties is set on SeconExe itself rather than per call, so
                            // these two assignments must come before CallFunction.
                            SeconExe.ProcessProperties.WorkingDirectory = setupUnitFromBundle.SeconProduct.WorkDirectory;

                            // Step 2) initiate Secon function
                            //------------------------------------
                            m_SeconRetValue = SeconExe.CallFunction(fnName, m_OpFile, setupUnitFromBundle.SeconProduct.Timeout);
                            // The product's Timeout is passed with the function name and OP file
                            // path.
                            RaiseLogMessage(LogMessageSeverity.Notification, "SeCon's return value: " + m_SeconRetValue.ToString());
                            // Only a return value of 0 leads to reading the OP file; any other
                            // value is logged above and leaves ret at FunctionFailed.
                            if (m_SeconRetValue == 0)
                            {
                                // OP File has been succesfully read - Successfully transmitted to Secon is assumed

                                // Step 3) Analyze OpFile         
                                // --------------------------
                                SeconOpFile opFile = new SeconOpFile();
                                // LoadFile returning false sends control to the branch that
                                // replaces the return value with a nonzero one.
                                if (opFile.LoadFile(this.m_OpFile))
                                {

                                    // Take over the contents of the results section of the OpFile
                                    RaiseLogMessage("Content of the RESULTS-Section");
                                    string criticError = opFile.ReadSectionValue<string>(SeconOpFile.Definition.Results.CriticalError, null);
                                    // Every line of the results section is logged as it stands;
                                    // nothing in it changes ret.
                                    foreach (string readInLine in opFile.ReadSection(SeconOpFile.Definition.Results.Empty.SectionName))
                                    {
                                        RaiseLogMessage(readInLine);
                                    }
                                }
                                else
                                {
                                    // Any nonzero value makes the check below fail, so ret stays
                                    // FunctionFailed.
                                    m_SeconRetValue = -333;
                                    RaiseLogMessage(LogMessageSeverity.Error, "Reading of OPFILE failed");
                                }
                            }
                        }
                        // Example: executable present, return 0 and OP file loaded gives Success;
                        // executable present but return 5 keeps FunctionFailed.
                        if (File.Exists(SeconExePath) && m_SeconRetValue == 0)
                        {
                            // If everything went without problems, then succeeded must be communicated
                            ret = InstallerError.Success;
                        }
                    }
                    else
                    {
                        // m_OpFile may be null or empty here, in which case the message ends with
                        // nothing after the colon.
                        RaiseLogMessage(LogMessageSeverity.Error, "Creating of SeCon's OPFile failed. Cannot find OPFile: " + this.m_OpFile);
                    }
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "Call of the SeconWorker on SetupUnit without Security XML");
                }
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Call of the SeconWorker on NON-SetupUnit step");
            }

            // Log result

            if (InstallerResult.ClassifyResult(ret).IsSet(InstallerResultClass.Errors))
            {
                // The warning only adds a log line; the returned code is not changed by it.
                RaiseLogMessage(LogMessageSeverity.Warning, "Secon call has been finished with errors");
            }

            RaiseLogMessage(LogMessageSeverity.DebugEnd, "END SeconWorker for " + step.ToString());

            RestoreContext();
            // The enum is returned as its int value, boxed as object.
            return (int)ret;
        }   

    }
}
