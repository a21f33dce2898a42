using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems
{
    #region ProductRequiredList

    /// <summary>
    /// List of all informations about required products.
    /// Access to entries via index.
    /// </summary>
    public class ProductRequiredList : SortedItems<int, int, ProductRequired>
    {
        #region Construction
        
        /// <summary>
        /// Builds one entry per table row, in row order. A row that is not an
        /// ADS_LANLENOR_ProductsRequiredRow throws InvalidCastException, and a null table throws at
        /// dt.Rows.
        /// </summary>
        internal ProductRequiredList(MsiDS.ADS_LANLENOR_ProductsRequiredDataTable dt)
        {
            foreach (var row in dt.Rows)
            {
                ProductRequired productRequired = new ProductRequired((MsiDS.ADS_LANLENOR_ProductsRequiredRow)row);
                Add(productRequired);
            }
        }
        
        #endregion
    }
    #endregion

    #region ProductRequired
    /// <summary>
    /// Represents one required product.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class ProductRequired : ISortableItem<int, int>
    {
        #region Construction

        /// <summary>
        /// Copies the column values once, so later changes to the row are not seen here. Versions
        /// stay as raw text.
        /// </summary>
        internal ProductRequired(MsiDS.ADS_LANLENOR_ProductsRequiredRow row)
        {
            m_Index = row.Index;
            m_NameDispl = row.NameDispl;
            m_ShortName = row.ShortName;
            m_VersionMax = row.VersionMax;
            m_VersionMin = row.VersionMin;
            // false is the fallback passed to ConvertString, so an entry counts as optional unless
            // the Required column converts to true.
            m_Required = Siemens.Automation.Setup.Core.Tools.General.ConvertString<bool> (row.Required, false);
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // Required is placeholder {5} but is printed second. When adding a field, keep the
            // placeholder numbers in step with the argument list.
            return String.Format("{0}: Name: {1}; Required: {5}; Short: {2}; VersionMin: {3}; VersionMax: {4};", m_Index, m_NameDispl,
                                 m_ShortName, m_VersionMin, m_VersionMax, m_Required);
        }

        #endregion

        #region Properties

        /// <summary>
        /// True if the product is required, false if optional.
        /// </summary>
        public bool Required
        {
            get { return m_Required; }
        }

        /// <summary>
        /// Index of the relevant row in ADS_LANLENOR_ProductsRequired
        /// </summary>
        public int Index
        {
            get { return m_Index; }
        }

        /// <summary>
        /// Returns the value of the column NameDispl.
        /// </summary>
        public string NameDispl
        {
            get { return m_NameDispl; }
        }

        /// <summary>
        /// Returns the value of the column ShortName.
        /// </summary>
        public string ShortName
        {
            get { return m_ShortName; }
        }

        /// <summary>
        /// Maximum version for the update process.
        /// </summary>
        public string VersionMax
        {
            get { return m_VersionMax; }
        }

        /// <summary>
        /// Minimum version for the update process.
        /// </summary>
        public string VersionMin
        {
            get { return m_VersionMin; }
        }

        /// <summary>
        /// Same as Index, returned as key.
        /// </summary>
        public int Key
        {
            get { return m_Index; }
        }
        #endregion
        #region private fields

        private int m_Index;
        private string m_NameDispl;
        private string m_ShortName;
        private string m_VersionMax;
        private string m_VersionMin;
        private bool m_Required;
        #endregion
    }

    #endregion
}
