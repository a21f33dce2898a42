/*
 * Builds a name-keyed list of installer properties from two data tables, the standard Property
 * table and the ADS_LANLENOR_Properties table, and wraps each row as a Property that holds a name
 * and a string value. Both ReadTable overloads skip any property that Contains reports as already
 * present. When one list reads both tables, the entry added earlier is kept.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems
{
    #region PropertyList

    /// <summary>
    /// List of properties defined in the Property table.
    /// Direct access using property name.
    /// </summary>
    public class PropertyList : NamedElements<Property>
    {
        #region Construction

        public PropertyList() : base()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null table is ignored. Each row is cast with as, so a row of another type reaches the
        /// Property constructor as null and yields a Property with no name set.
        /// </summary>
        internal void ReadTable(MsiDS.PropertyDataTable dt)
        {
            if (dt != null)
            {
                foreach (var row in dt.Rows)
                {
                    Property property = new Property(row as MsiDS.PropertyRow);
                    if (!Contains (property))
                    {
                        Add(property);
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the Property-table overload, for ADS_LANLENOR_Properties rows; calling it
        /// after the other overload keeps the values already added.
        /// </summary>
        internal void ReadTable(MsiDS.ADS_LANLENOR_PropertiesDataTable dt)
        {
            if (dt != null)
            {
                foreach (var row in dt.Rows)
                {
                    Property property = new Property(row as MsiDS.ADS_LANLENOR_PropertiesRow);
                    if (!Contains(property))
                    {
                        Add(property);
                    }
                }
            }
        }

        #endregion
    }

    #endregion


    #region Property

    /// <summary>
    /// Represents a property with its value.
    /// </summary>
    public class Property : NamedElement
    {
        #region Construction

        internal Property(string name, string value)
            : base()
        {
            base.SetName(name);
            m_Value = value;
        }

        internal Property(MsiDS.PropertyRow row)
            : base()
        {
            // A null row leaves both the name and the value unset, so Value then returns null.
            if (row != null)
            {
                m_Value = row.Value;
                base.SetName( row.Property );
            }

        }

        internal Property(MsiDS.ADS_LANLENOR_PropertiesRow row)
            : base()
        {
            if (row != null)
            {
                m_Value = row.Value;
                base.SetName(row.Property);
            }

        }


        #endregion
        #region Properties

        /// <summary>
        /// Returns the value of the property.
        /// </summary>
        public String Value
        {
            get { return m_Value; }
        }

        #endregion

        #region private fields

        private String m_Value;

        #endregion
    }
    #endregion
}
