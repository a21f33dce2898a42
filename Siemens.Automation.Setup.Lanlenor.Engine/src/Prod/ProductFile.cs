namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	using System;
	using System.Diagnostics;
	using System.Collections.Generic;
    using System.IO;
    using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
	using Siemens.Automation.Setup.Core;
    using Siemens.Automation.Setup.Lanlenor.Engine.Param;


    /// <summary>
    /// Represents a Product (i.e. a Setup Package File) as installation-based element
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public class ProductFile : InstallableItemFollowingContainer
	{
        private int m_Index;
        private ProductDs.SetupUnitRow m_SuRow;
        private Product m_Product;
        private string m_FileId;


		#region Creation/Destruction

        /// <summary>
		/// Constructor.
		/// </summary>
		public ProductFile()
        {
            // Each instance gets its own GUID as its key in the setup unit's Containers, so
            // several files pointing at the same setup unit are each registered there instead of
            // colliding.
            m_FileId = Guid.NewGuid().ToString();
		}
		#endregion


        public Product Product
        {
            get { return m_Product; }
        }

		#region Initialization

         /// <summary>
		/// Initializes this InstallableItem from a product data set
		/// </summary>
        /// <param name="suRow">Product data row from parameter data set.</param>
		internal string Initialize(ProductDs.SetupUnitRow suRow, Product prod)
        {
            SetContext("Initialize()");
            // GetName and ToString read m_SuRow, so it is assigned before this file is added to
            // any collection or used in a message.
            m_SuRow = suRow;
            m_Index = suRow.Index;
            m_Product = prod;

            string reason = "Error initializing ProductFile: " + this.ToString();

            // Register file to the product's collection of files
            if (!m_Product.Files.Contains(suRow.SpfCode))
            {
                m_Product.Files.Add(this);
            }

            // Get the SetupUnit
            if (prod.SetupUnits.Contains(suRow.SpfCode))
            {
                InstallableItem su = prod.SetupUnits[suRow.SpfCode];

                if (!su.Containers.Contains(m_FileId))
                {
                    su.Containers.Add(this, m_FileId);
                }

                // Add reference of the Setup Unit (as Object reference, not by name) to this file
                if (!Parts.Contains(su.Name))
                {
                    Parts.Add(new InstallableItemRelation(su, suRow["Condition"], suRow["Attributes"], prod.Properties));
                }
                // A null reason tells the caller that initialization succeeded; any non-empty
                // string is the failure text.
                reason = null;
            }
            else
            {
                reason = "ProductFile cannot be initialized, because it contains reference on non-existent SPF code=" + suRow.SpfCode;
                reason += string.Format(" (ProductXML={0} references SetupUnit={1} which is not found on the bundle. Check RegKey in version.ini)", prod.ProductDataSet.CorrespondingXMLFile, suRow.SpfCode);
            }

            if (!string.IsNullOrEmpty(reason))
            {
                // Only failures are logged; a successful run logs nothing here.
                RaiseLogMessage(reason);
            }
            // Every path reaches this line, keeping it paired with the SetContext call above.
            RestoreContext();
            return reason;
        }

		#endregion

		#region Properties

		/// <summary>
        /// The original index defined by the manifest of this file
		/// </summary>
        public int Index
        {
            get { return m_Index; }
        }

		#endregion

        #region Installation/Update/Uninstallation relevant methods

		/// <summary>
		/// Calculates the InstallState from the refering Setup/File elements.
		/// </summary>
		/// <returns>Returns the calculated install state.</returns>
        protected override InstallState GetInstallState()
		{
			InstallState state = base.GetInstallState();

            // Calculate the file state from all referencing Setup Unit elements
			// A file's install state is limited to the install state defined by its setup unit package
            if (FirstPart != null)
            {
                // When a setup unit is linked, its state fully replaces the base result rather
                // than being merged with it.
                state = FirstPart.InstallState;
            }

			return state;
		}






        /// <summary>
        /// Reads the version number and exists-state, determined by this refering setup package. 
        /// </summary>
        public override void RefreshInstallState()
        {
            SetContext("RefreshInstallState()");
            
            // Both versions are cleared first, so a file with no setup unit reports none rather
            // than keeping values from an earlier refresh.
            VersionInstalled = null;
            VersionAvailable = null;

            if (FirstPart != null)
            {
                // The setup unit is refreshed before its versions are copied, so this file gets
                // the current values.
                FirstPart.RefreshInstallState();
                VersionAvailable = FirstPart.VersionAvailable;
                VersionInstalled = FirstPart.VersionInstalled;
            }

            this.RaiseLogMessage(LogMessageSeverity.Debug, "Install state of file refreshed: " + this.ToString());
            RestoreContext();
        }




        /// <summary>
        /// Gets a text representation with all the information of this installation-based element.
        /// </summary>
        /// <returns>Returns a generic list of strings.</returns>
        public override List<string> GetStringRepresentation()
        {
            List<string> repr = new List<string>();
            repr.Add("File: " + this.ToString());
            if (FirstPart != null)
            {
                List<string> setupRepr = FirstPart.GetStringRepresentation();
                foreach (string line in setupRepr)
                {
                    repr.Add("Setup unit: " + line);
                }
            }
            else
            {
                repr.Add("No setup unit present.");
            }
            return repr;
        }





        /// <summary>
        /// Converts this file object to its string representation.
        /// </summary>
        /// <returns>Returns this file as a string representation.</returns>
        public override string ToString()
        {
            string text = "Not initialized ProductFile";
            if (m_SuRow != null)
            {
                // Gives text like "<SpfCode>. Index: 2. File's InstallState: <state>".
                text = m_SuRow.SpfCode + ". Index: " + Index.ToString();
                text += ". File's InstallState: " + this.InstallState;
            }
            return text;
        }

        #endregion




        protected override string GetName()
        {
            string name = "NONAME";
            if (m_SuRow != null)
            {
                name = m_SuRow.SpfCode;
            }
            return name;
        }
    }
}
