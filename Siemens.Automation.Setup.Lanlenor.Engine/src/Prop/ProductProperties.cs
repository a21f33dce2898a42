using System;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop
{
    /// <summary>
    /// The properties of one product, read from its Product.xml (Property, PropertyResource, PropertyLocator tables),
    /// on top of the included bundle or global properties. For a product, the state properties of its items
    /// (__FS_/__FA_/__FL_ features, __US_/__UA_/__UL_ setup units, __CS_/__CA_/__CL_ components, __LS_/__LA_/__LL_ languages)
    /// are made on first use.
    /// </summary>
    public class ProductProperties : PropertyList
    {
        #region private members
        private readonly Product m_Product;
        #endregion

        #region constructors

        /// <summary>
        /// The properties of a product dataset, including <paramref name="included"/> (bundle or global properties).
        /// </summary>
        public ProductProperties(ProductDs productXml, PropertyList included)
            : base(included)
        {
            if (productXml == null)
            {
                return;
            }

            foreach (ProductDs.PropertyRow row in productXml.Property)
            {
                // Rooted registry values become a RegistryProperty. Null comes back only for an
                // empty name or value, and such rows are still kept here as plain properties.
                if (Property.ParseStringAsProperty(row.Property, row.Value, this) == null)
                {
                    new Property(row.Property, row.Value, this);
                }
            }

            ResourceProperty.InitializeResourceProperties(productXml.PropertyResource, this);

            foreach (ProductDs.PropertyLocatorRow row in productXml.PropertyLocator)
            {
                // Types 0-3 name a registry root and 10-13 the same roots in the 64-bit view; e.g.
                // type 12 is root 2 read 64-bit. Types 4-9 and 14 or above are only logged, since
                // the RegistryProperty constructor throws for them.
                int rootKey = row.Type % 10;
                if (row.Type >= 0 && row.Type < 14 && rootKey <= 3)
                {
                    new RegistryProperty(row, this);
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Property locator of type {0} is not supported: {1}", row.Type, row.Property));
                }
            }
        }

        /// <summary>
        /// The properties of a product (its dataset), including the bundle properties, with the state properties of its items.
        /// </summary>
        public ProductProperties(Product product)
            : this(product.ProductDataSet, Installer.BundleProperties)
        {
            // Set only after the chained constructor has read every row, so no state property can
            // be made while those rows are added.
            m_Product = product;
        }

        #endregion

        #region PropertyList

        /// <summary>True if the property exists (a state property of an existing item is made here).</summary>
        public override bool Contains(string key)
        {
            // The own and included lists are searched first, so a stored property with a
            // state-like name wins and no item is looked up.
            return base.Contains(key) || AddStateProperty(key);
        }

        /// <summary>The property (a state property of an existing item is made here), or null.</summary>
        public override Property Get(string key)
        {
            // If no item matches, nothing is added and base.Get logs an error and returns null.
            if (!base.Contains(key))
            {
                AddStateProperty(key);
            }
            return base.Get(key);
        }

        /// <summary>The property (a state property of an existing item is made here), or null.</summary>
        public override Property this[string key]
        {
            get { return Get(key); }
        }

        #endregion

        #region private methods

        private bool AddStateProperty(string key)
        {
            // A state key is two underscores, a kind letter and two more characters, then the item
            // name; e.g. "__FS_Core" gives letter 'F' and item "Core".
            if (m_Product == null || string.IsNullOrEmpty(key) || key.Length <= 5 || !key.StartsWith("__", StringComparison.Ordinal))
            {
                return false;
            }

            string item = key.Substring(5);
            bool exists;
            switch (char.ToUpperInvariant(key[2]))
            {
                case 'U':
                    exists = m_Product.SetupUnits != null && m_Product.SetupUnits.Contains(item);
                    break;
                case 'C':
                    exists = m_Product.Components != null && m_Product.Components.Contains(item);
                    break;
                case 'F':
                    exists = m_Product.Features != null && m_Product.Features.Contains(item);
                    break;
                case 'L':
                    exists = m_Product.ProductLanguages != null && m_Product.ProductLanguages.Contains(item);
                    break;
                default:
                    exists = false;
                    break;
            }

            if (!exists)
            {
                return false;
            }
            // The new StateProperty adds itself to this list; the result is true only if its
            // five-character prefix names one of the known kinds.
            StateProperty state = new StateProperty(key, m_Product, this);
            return state.Kind != StateProperty.StatePropertyKind.Unknown;
        }

        #endregion
    }
}
