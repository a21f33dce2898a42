using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems
{
    #region ProductForbiddenList

    /// <summary>
    /// List of all informations about forbidden products.
    /// Access to entries via index.
    /// </summary>
    public class ProductForbiddenList : SortedItems<int, int, ProductForbidden>
    {
        #region Construction

        /// <summary>
        /// Builds one entry per table row, in row order. Every row is cast to
        /// ADS_LANLENOR_ProductsForbiddenRow, so a row of any other type throws
        /// InvalidCastException, and a null table throws at dt.Rows.
        /// </summary>
        internal ProductForbiddenList(MsiDS.ADS_LANLENOR_ProductsForbiddenDataTable dt)
        {
            foreach (var row in dt.Rows)
            {
                ProductForbidden productForbidden = new ProductForbidden((MsiDS.ADS_LANLENOR_ProductsForbiddenRow) row);
                Add(productForbidden);
            }
        }

        #endregion
    }

    #endregion

    #region ProductForbidden
    
    /// <summary>
    /// Represents one forbidden product.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class ProductForbidden : ISortableItem<int, int>
    {
        #region Construction

        /// <summary>
        /// Copies the column values once, so later changes to the row are not seen here. Both
        /// version limits are kept as the raw column text and are not parsed or checked.
        /// </summary>
        internal ProductForbidden(MsiDS.ADS_LANLENOR_ProductsForbiddenRow row)
        {
            m_Index = row.Index;
            m_NameDispl = row.NameDispl;
            m_ShortName = row.ShortName;
            m_VersionMax = row.VersionMax;
            m_VersionMin = row.VersionMin;
        }

        #endregion
        #region Methods

        public override string ToString()
        {
            return String.Format("{0}: Name: {1}; Short: {2}; VersionMin: {3}; VersionMax: {4};", m_Index, m_NameDispl,
                                 m_ShortName, m_VersionMin, m_VersionMax);
        }

        #endregion
        #region Properties

       /// <summary>
       /// Index in corresponding row of ADS_LANLENOR_ProductsForbidden.
       /// </summary>
        public int Index
        {
            get { return m_Index; }
        }

       /// <summary>
       /// Returns value of the column NameDispl.
       /// </summary>
        public string NameDispl
        {
            get { return m_NameDispl; }
        }

       /// <summary>
       /// Returns value of the column ShortName.
       /// </summary>
        public string ShortName
        {
            get { return m_ShortName; }
        }

       /// <summary>
       /// UpdateVersion: Maximum version up to which this product will be updated
       /// </summary>
        public string VersionMax
        {
            get { return m_VersionMax; }
        }

       /// <summary>
       /// UpdateVersion: Minimum version up from which this product will be updated
       /// </summary>
        public string VersionMin
        {
            get { return m_VersionMin; }
        }

       /// <summary>
       /// Returns the Index as key.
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
        #endregion
    }
    #endregion
}
