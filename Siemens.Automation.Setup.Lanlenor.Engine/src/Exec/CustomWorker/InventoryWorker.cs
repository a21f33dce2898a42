/*
 * Takes a snapshot of the setup inventory and writes it as an XML file next to the log file. The
 * context string given to the constructor is passed on through GetStartArguments and used both in
 * the log context and in the file name, e.g. a context of "Pre" yields
 * Inventory_<yyyyMMdd_HHmmss>_Pre.xml. Logging is switched off while the inventory is gathered and
 * switched back to its previous level before the file is written.
 */
using System;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    public class InventoryWorker : InstallWorkerTemplate
    {

        #region [PROTECTED] Methods
        protected override object DoWorkInternal(object[] args)
        {
            string context = string.Empty;
            if (args.Length > 0)
            {
                // A first argument that is not a string gives null, which formats as nothing, so
                // the context reads "Inventory_()".
                context = args[0] as string; 
            }
            SetContext(string.Format("Inventory_{0}()", context));
            RaiseLogMessage(LogMessageSeverity.Action, "START analyzing Setup Inventory");
            RaiseLogMessage("Analysis started...");

            LogFile logFile = LogFile.GetInstance();

            int oldLogLevel = logFile.LogLevel;     // read old log level
            // Level 0 silences the log file while the inventory is gathered; the previous level is
            // put back right after Initialize.
            logFile.LogLevel = 0;  // disable log messages

            Lanlenor.Engine.Inventory.InventoryBase invent = new Lanlenor.Engine.Inventory.InventoryBase();
            invent.Initialize();

            logFile.LogLevel = oldLogLevel;         // restore old log level

            RaiseLogMessage("End of analysis.");

            string inventoryPath = System.IO.Path.GetDirectoryName(LogFile.GetInstance().FullPath);
            // The timestamp to the second keeps inventories taken at different times apart; the
            // context suffix distinguishes inventories written by workers with different contexts.
            inventoryPath = System.IO.Path.Combine(inventoryPath, string.Format("Inventory_{0:yyyyMMdd_HHmmss}_{1}.xml", DateTime.Now, context));

            RaiseLogMessage("Writing Inventory.xml into " + inventoryPath);
            // Writes the gathered inventory to the computed path; the true flag is passed straight
            // through to WriteXML.
            invent.WriteXML(inventoryPath, true);

            RaiseLogMessage(LogMessageSeverity.ActionEnd, "END analyzing Setup Inventory");
            RestoreContext();
            return (int)InstallerError.Success;
        }


        protected override object[] GetStartArguments()
        {
            return new object[] { InventoryContext };
        }

        #endregion

        public string InventoryContext
        {
            get;
            private set;
        }

        #region [PUBLIC] Construction
        public InventoryWorker(string context) : base()
        {
            InventoryContext = context;
        }
        #endregion
    }
}
