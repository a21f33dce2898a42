/*
 * Bundles an MSI environment, a product environment and an installer result into one object whose
 * references are set once in the constructor and afterwards only read through getter properties.
 */
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    public class AnalyserCompletedResult
    {
        private MsiEnvironment m_MsiEnv;
        private ProductEnvironment m_ProdEnv ;
        private InstallerResult m_Result;

        public InstallerResult Result
        {
            get
            {
                return m_Result;
            }
        }

        /// <summary>
        /// No argument is checked, so a null passed here is stored as given and returned unchanged
        /// by the matching getter.
        /// </summary>
        public AnalyserCompletedResult(MsiEnvironment msiEnv, ProductEnvironment prodEnv, InstallerResult res)
        {
            this.m_MsiEnv = msiEnv;
            this.m_ProdEnv = prodEnv;
            this.m_Result = res;
        }

        public ProductEnvironment ProdEnv
        {
            get
            {
                return m_ProdEnv;
            }
        }

        public MsiEnvironment MsiEnv
        {
            get
            {
                return m_MsiEnv;
            }
        }
    }


}
