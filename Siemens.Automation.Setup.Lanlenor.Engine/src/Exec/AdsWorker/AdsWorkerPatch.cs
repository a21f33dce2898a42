using System;
using System.Collections.Generic;
using System.Linq;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Core.Tools;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
    /// <summary>
    /// Dieses Subpatch muss explizit angelegt werden, da wo muss über MsiApplyPatch die Patch installiert werden.
    /// </summary>
    public class PatchWorker : MsiWorker
    {
        protected override MSIERROR DoMsiAction(string msiFile, string msiCommandLine)
        {
            MSIERROR msiresult = (MSIERROR)(int)Siemens.Automation.Setup.Core.Msi.Interop.MsiH.MsiApplyPatch(msiFile, null, INSTALLTYPE.msiInstallTypeDefault, msiCommandLine);
            return msiresult;
        }
    }

    /// <summary>
    /// Generic class used to execute 'patch' installation unit. 
    /// This class uses MsiApplyPatch API for installing(reinstalling) patches.
    /// In case patches are already installed, installation will be avoided. This prevents for pending operations(restart required)
    /// or double installation of patches.
    /// </summary>
    public class AdsWorkerPatch : AdsWorkerSetupPackage
    {
        private SetupUnitPatch m_PatchUnit;

        /// <summary>
        /// Initializes a new instance of the AdsWorkerPatch class.
        /// </summary>
        public AdsWorkerPatch() : base(new PatchWorker())
        {
        }

        protected override OperationResult<WorkerPrepareResult> OnWorkerPrepare(IInstallWorker baseWorker, AdsWorkerArguments args)
        {
            // prepare is the place where we create the msi commmand line. The call of install is so async, we are not
            // shure if all data is available 

            OperationResult<WorkerPrepareResult> workerPrepareResult = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error, "Worker not property initialized. SetupUnitPatch is wrong");

            m_PatchUnit = args.SetupUnit as SetupUnitPatch;

            if (m_PatchUnit != null)
            {
                if (m_PatchUnit.Action != SelectionAction.AddLocal)
                {
                    return new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Skip);
                }

                SetContext("OnWorkerPrepare()");

                MsiSetup patchMsiSetup = m_PatchUnit.MsiSetup as MsiSetup;
                PatchWorker worker = baseWorker as PatchWorker;

                if (worker == null)
                {
                    RaiseLogMessage(LogMessageSeverity.LogError, "'baseWorker' parameter is either null or not of type MsiWorker");
                    RestoreContext();
                    return workerPrepareResult;
                }
                bool found = false;
                bool alreadyInstalled = false;

                foreach (IMsiSetup targetProduct in m_PatchUnit.KnownTargetProducts)
                {
                    string resultString = null;
                    MsiH.GetProductInfo(targetProduct.ProductCode.ToString(), INSTALLPROPERTY.LANGUAGE, out resultString);

                    if (!String.IsNullOrEmpty(resultString))
                    {
                        // Wenn Kandidat installiert ist, dann muskl man sehen ob der Patch schon installiert ist. Don't try to install the patch twice.
                        List<string> installedPatches = MsiH.GetInstalledPatches(targetProduct.ProductCode.Standard);
                        if (installedPatches.Contains(m_PatchUnit.PatchGUID) == true)
                        {
                            alreadyInstalled = true;
                        }
                        else
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (found == true)
                {
                    InitInstaller(worker, m_PatchUnit);
                    AdsWorkerSetupPackage.CheckForFurtherProperties(worker, m_PatchUnit);
                    
                    worker.AddProperty("ADS_LANLENOR", "1");
                    
                    workerPrepareResult = AdsWorkerSetupPackage.CheckForRunningProcesses(m_PatchUnit);
                }
                else
                {
                    if (alreadyInstalled)
                    {
                        RaiseLogMessage("Update won't be installed, because it is already installed");
                    }
                    else if (m_PatchUnit.TargetProducts != null)
                    {
                        RaiseLogMessage("Update won't be installed, because there are no appropriate products installed: " + String.Join(",", m_PatchUnit.TargetProducts.ToArray()));
                    }
                    else
                    {
                        RaiseLogMessage("Update won't be installed, because there are no appropriate products defined: TargetPoducts=null");
                    }
                    workerPrepareResult = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Skip);
                }
            }

            return workerPrepareResult;
        }
    }

    
}
