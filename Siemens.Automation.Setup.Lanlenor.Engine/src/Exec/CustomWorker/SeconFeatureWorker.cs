/*
 * Runs a named Secon function as an install step. The name passed to the constructor travels
 * through GetStartArguments back into DoWorkInternal, is parsed into the FunctionName enum and,
 * for ReturnFeatures, triggers SeconSaveCurrentFirewall on the installer's security environment.
 * The worker returns its InstallerError as an int and logs a critical message when the outcome
 * counts as an error.
 */
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using System;
using static Siemens.Automation.Setup.Lanlenor.Engine.Exec.PlugIn.SeconExe;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    public class SeconFeatureWorker : InstallWorkerTemplate
    {
        #region [PROTECTED] Methods

        /// <summary>
        /// Function name given at construction; DoWorkInternal replaces it with its first argument
        /// before use.
        /// </summary>
        private string m_FunctionName;

        /// <summary>
        /// Secon Feature Worker
        /// </summary>
        /// <param name="functionName">Name of the Secon function, e.g. ReturnFeatures</param>
        public SeconFeatureWorker(string functionName)
        {
            m_FunctionName = functionName;
        }

        /// <summary>
        /// Supplies the stored function name as the first argument read by DoWorkInternal.
        /// </summary>
        protected override object[] GetStartArguments()
        {
            return new object[] { m_FunctionName };
        }


        protected override object DoWorkInternal(object[] args)
        {
            SetContext("SeconFeatureWorker()");
            RaiseLogMessage(LogMessageSeverity.Action, "START SeconFeatureWorker for " + m_FunctionName);
            InstallerError result = InstallerError.Success;
            
            if (args.Length > 0)
            {
                // The argument overrides the stored name; a non-string argument gives null and is
                // treated as empty.
                m_FunctionName = args[0] as string;
                if (!string.IsNullOrEmpty(m_FunctionName))
                {
                    try
                    {
                        // Enum.Parse is case-sensitive here, and a name that does not parse throws
                        // before the next line, so the result stays Success and only a debug
                        // message is logged.
                        FunctionName functionName = (FunctionName)Enum.Parse(typeof(FunctionName), m_FunctionName);
                        // Once the name parses, the step counts as failed unless the call below
                        // reports success.
                        result = InstallerError.FunctionFailed;
                        if (functionName == FunctionName.ReturnFeatures)
                        {
                            RaiseLogMessage(LogMessageSeverity.Debug, "Call ReturnFeatures on Secon...");

                            // Only a true return from SeconSaveCurrentFirewall turns the result
                            // back into Success.
                            bool syncResult = Installer.SecurityEnvironment.SeconSaveCurrentFirewall();
                            if (syncResult == true)
                            {
                                result = InstallerError.Success;
                            }
                        }
                        else
                        {
                            // A valid enum value other than ReturnFeatures keeps FunctionFailed.
                            RaiseLogMessage(LogMessageSeverity.Debug, "Argument for SeconFeatureWorker in unknown...");
                        }
                    }
                    catch (Exception e)
                    {
                        RaiseLogMessage(LogMessageSeverity.Debug, "Exception occured while parsing argument in SeconFeatureWorker: " + e.Message);
                    }
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, "Argument for SeconFeatureWorker was empty. Nothing to do...");
                }

                // Only results classified as errors, e.g. FunctionFailed, raise the critical
                // message; the return value is the same either way.
                if (InstallerResult.ClassifyResult(result).IsSet(InstallerResultClass.Errors))
                {
                    RaiseLogMessage(LogMessageSeverity.Critical, "Secon call has been finished with errors");
                }
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Debug, "Args list for SeconFeatureWorker was empty. Nothing to do...");
            }

            RaiseLogMessage(LogMessageSeverity.ActionEnd, "END SeconFeatureWorker for " + m_FunctionName);
            RestoreContext();
            return (int)result;
        }

        #endregion
    }
}
