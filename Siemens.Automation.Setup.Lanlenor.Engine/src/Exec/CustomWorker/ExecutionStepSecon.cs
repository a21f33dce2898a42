namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Represents the Secon install unit.
    /// </summary>
    public class ExecutionStepSecon : ExecutionStep
    {
        private int m_InstallationMoment;
        private ExecutionStepSetupUnit m_RelatedExecutionStep;

        /// <summary>
        /// Represents the reference to the setup unit to get the Secon xml file.
        /// </summary>
        public ExecutionStepSetupUnit RelatedExecutionStep
        {
            get
            {
                return m_RelatedExecutionStep;
            }
        }
        /// <summary>
        /// Calls at which Installation is worked
        /// </summary>
        /// <value>0= Before / 1=After</value>
        public int InstallationMoment
        {
            // The value is stored without range checking; only 0 and 1 get a label in ToString.
            get { return m_InstallationMoment; }
        }


        /// <summary>
        /// Initializes an object with the related setup unit and calls Secon  
        /// before or after setup unit called.
        /// </summary>
        /// <param name="relatedStep">Represents the reference to the setup unit to get the Secon xml file.</param>
        /// <param name="installationMoment">0 = Before the Setup Unit / 1 = After the Setup Unit</param>
        public ExecutionStepSecon(ExecutionStepSetupUnit relatedStep, int installationMoment)
            : base(StepArt.SecurityControl, relatedStep.StepInfo)
        {
            // relatedStep must not be null, because its StepInfo is read in the base call; this
            // Secon step carries the same step info as its setup unit.
            m_InstallationMoment = installationMoment;
            m_RelatedExecutionStep = relatedStep;
        }

        /// <summary>
        /// Returns the important information about Secon step.
        /// </summary>
        public override string ToString()
        {
            string strInstallationMoment = string.Empty;
            // Any value other than 0 or 1 adds no suffix. For example, moment 1 yields the base
            // text followed by ";After".
            if (m_InstallationMoment == 0)
            {
                strInstallationMoment = ";Before";
            }
            else if (m_InstallationMoment == 1)
            {
                strInstallationMoment = ";After";
            }
            return base.ToString() + strInstallationMoment;
        }
    }

}
