/*
 * Builds a name-keyed list of language-dependent text resources from the resources data table. The
 * ResourceList constructor first groups the rows by property name, ignoring case, into maps from
 * LCID to text. It then wraps each group in a Resource, which hands its map to a ResourceProperty
 * and takes the property name as its own name. Value and GetResource both read through that
 * ResourceProperty.
 */
using System;

using System.Collections.Generic;
using System.Diagnostics;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems
{
    /// <summary>
    /// List of all available resources
    /// </summary>
    public class ResourceList : NamedElements<Resource>
    {
        /// <summary>
        /// Grouping before any Resource is created gives each property exactly one Resource,
        /// however many language rows it has.
        /// </summary>
        internal ResourceList(MsiDS.ADS_LANLENOR_ResourcesDataTable dt)
        {
            //Assemble necessary data
            Dictionary<string, Dictionary<int, string>> properties = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);

            //Collect necessary data set
            foreach (MsiDS.ADS_LANLENOR_ResourcesRow row in dt.Rows)
            {
                int lcid = row.LCID_;
                string property = row.Property;
                string t = row.Value;
                if (!properties.ContainsKey(property))
                {
                    properties.Add(property, new Dictionary<int, string>());
                }
                // A repeated property and LCID pair keeps the text of the last row read, e.g. two
                // "Title" rows for LCID 1031 leave only the second text.
                if (properties[property].ContainsKey(lcid))
                {
                    properties[property][lcid] = t;
                }
                else
                {
                    properties[property].Add(lcid, t);
                }
            }
            //Insert data into resource list
            foreach (string propName in properties.Keys)
            {
                Resource r = new Resource(propName, properties[propName]);
                Add(r, DuplicateBehavior.Replace);
            }
        }
    }

    /// <summary>
    /// A resource with language dependent strings
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public class Resource : NamedElement
    {
        private ResourceProperty m_Resource;

        internal Resource(string propName, Dictionary<int, string> langStrings)
        {
            this.m_Resource = new ResourceProperty(propName, langStrings, null);
            // The element name is the property name, so lookups in the list use the same names as
            // the table rows.
            SetName(propName);
        }

        public string Value
        {
            get
            {
                return m_Resource.Value;
            }
        }

        public ResourceProperty GetResource
        {
            get
            {
                return m_Resource;
            }
        }
    }
}
