using System;
using System.Collections.Generic;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems
{
    /// <summary>
    /// List of available features from the PACKAGE_Features.ADS_LANLENOR/Feature.xml file
    /// </summary>
    /// <remarks>Class itself plus its content is read-only</remarks>
    public class FeatureList : SortedItems<int, string, FeatureItem>
    {
        /// <summary>
        /// Builds the flat list of every feature: each root row, sorted by Display, is added
        /// followed by its whole subtree in depth-first order.
        /// </summary>
        internal FeatureList(MsiDS.FeatureDataTable dt, IntPtr productHandle)
            : base(null, StringComparer.OrdinalIgnoreCase)
        {
            // Shared counter for Index; it holds the last index handed out while a subtree is
            // built. Example: root A gets 0, its children A1 and A2 get 1 and 2, and the next root
            // B gets 3.
            int index = 0;
            // We always want to add the root nodes first
            MsiDS.FeatureRow[] rows = dt.Select("Feature_Parent = ''", "Display") as MsiDS.FeatureRow[];
            foreach (MsiDS.FeatureRow r in rows)
            {
                FeatureItem f = new FeatureItem(r, null, ref index, productHandle);
                // Moves past the last index used by this root's subtree so the next root does not
                // reuse it.
                index++;
                AddFeatureItemRecursive(f);
            }
        }

        /// <summary>
        /// Adds the item before its descendants, so this list is in pre-order and holds every
        /// feature of the tree, not only the roots.
        /// </summary>
        void AddFeatureItemRecursive(FeatureItem it)
        {
            Add(it);
            foreach (FeatureItem childItem in it.Children)
            {
                AddFeatureItemRecursive(childItem);
            }
        }



        /// <summary>
        /// Returns the displayed features whose FeatureRequestState equals targetInstallState
        /// given as parameter and whose FeatureState differs from it.
        /// </summary>
        /// <param name="targetInstallState">The FeatureState do find.</param>
        /// <returns>List of features with given FeatureState.</returns>
        public List<string> GetFeaturesWithState(INSTALLSTATE targetInstallState)
        {
            // Starts from this list; on the top-level list, which already holds every feature,
            // children are met both directly and through the recursion below.
            return GetFeaturesWithState(targetInstallState, this, null);
        }

        /// <summary>
        /// Returns a list of features from the given FeatureItem including the previous
        /// list of strings, returns all features with given FeatureRequestState state
        /// given as parameter.
        /// The returned List does not contain any features if the give FeatureState
        /// is the same ('equals') as the targetInstallState.
        /// </summary>
        private List<string> GetFeaturesWithState(INSTALLSTATE targetInstallState, FeatureList list, List<string> existing)
        {
            // The caller's list is appended to and returned as the same instance; null starts a
            // new one.
            List<string> result = existing;
            if (result == null)
            {
                result = new List<string>();
            }
            foreach (FeatureItem i in list)
            {
                // A feature qualifies only if it is requested for the target state, is not already
                // in it, is displayed (Display not 0) and is not listed yet. The Contains check
                // keeps each name once, since an item can be met both in the flat list and as a
                // child.
                if ((i.FeatureRequestState == targetInstallState) && i.FeatureState != targetInstallState && i.IsDisplayed() && !result.Contains(i.Feature))
                {
                    result.Add(i.Feature);

                    //Always evaluate with children, we don't expand any more
                    if (i.Children.Count > 0)
                    {
                        // Descendants are searched only below a qualifying feature, and each child
                        // must pass the same test to be added.
                        result = GetFeaturesWithState(targetInstallState, i.Children, result);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Builds the direct children of parent. Null rows yield an empty list. The array is sorted
        /// in place by Display ascending, so the caller's array is reordered.
        /// </summary>
        internal FeatureList(MsiDS.FeatureRow[] rows, FeatureItem parent, IntPtr productHandle, ref int uniqueIndex)
        {
            if (rows != null)
            {
                //Sort rows
                for (int i = 0; i < rows.Length - 1; i++)
                {
                    for (int j = i + 1; j < rows.Length; j++)
                    {
                        if (rows[j].Display < rows[i].Display)
                        {
                            MsiDS.FeatureRow tmp = rows[i];
                            rows[i] = rows[j];
                            rows[j] = tmp;
                        }
                    }
                }

                foreach (MsiDS.FeatureRow fr in rows)
                {
                    // Incremented before each child so it gets the index after the last one used
                    // by the parent or by the previous sibling's subtree.
                    uniqueIndex++;
                    FeatureItem fi = new FeatureItem(fr, parent, ref uniqueIndex, productHandle);
                    this.Add(fi);
                }
            }
        }
    }


    /// <summary>
    /// Represents one element of the Feature.xml list.
    /// Holds its bundle selection state, and an info, whether its entry should be displayed.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class FeatureItem : MessageSender, ISortableItem<int, string>
    {
        private AttributesManager<FeatureAttribute> m_Attributes;
        private string m_Description;
        private string m_Directory;
        private string m_Feature;
        private string m_FeatureParent;
        private INSTALLSTATE m_FeatureRequestState = INSTALLSTATE.INSTALLSTATE_UNKNOWN;
        private INSTALLSTATE m_FeatureState = INSTALLSTATE.INSTALLSTATE_UNKNOWN;
        private int m_Level;
        private int m_Display;
        private string m_Title;
        private int m_UniqueIndex;

        private FeatureItem m_Parent = null;
        private FeatureList m_Children;

        /// <summary>
        /// m_Feature must be set before GetCurrentState, which queries by it. Children are built
        /// last so they take indices after this item's own.
        /// </summary>
        internal FeatureItem(MsiDS.FeatureRow row, FeatureItem parent, ref int uniqueIndex, IntPtr productHandle)
        {
            m_Feature = row.Feature;
            m_FeatureParent = row.Feature_Parent;
            m_Title = row.Title;
            m_Description = row.Description;
            m_Display = row.Display;
            m_Level = row.Level;
            m_Directory = row.Directory_;
            m_Attributes = new AttributesManager<FeatureAttribute>(row.Attributes);
            m_UniqueIndex = uniqueIndex;
            GetCurrentState(productHandle);

            m_Parent = parent;
            m_Children = new FeatureList(row.GetFeatureRows(), this, productHandle, ref uniqueIndex);
        }

        /// <summary>
        /// With a zero product handle both states keep their initial INSTALLSTATE_UNKNOWN. On
        /// failure both are reset to unknown, discarding whatever the call wrote to the out fields.
        /// </summary>
        private void GetCurrentState(IntPtr productHandle)
        {
            SetContext("GetCurrentState()");
            if (productHandle != IntPtr.Zero)
            {
                MSIERROR me = MsiH.MsiGetFeatureState(productHandle, m_Feature, out m_FeatureState, out m_FeatureRequestState);
                if (me != MSIERROR.ERROR_SUCCESS)
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, "Cannot get Feature State: " + me.ToString() + ". Feature: " + m_Feature);
                    m_FeatureState = INSTALLSTATE.INSTALLSTATE_UNKNOWN;
                    m_FeatureRequestState = INSTALLSTATE.INSTALLSTATE_UNKNOWN;
                }
            }
            // Every path reaches this call, so the context set above is always restored.
            RestoreContext();
        }

        public override string ToString()
        {
            // The state is argument {6}, placed out of argument order; keep placeholders and
            // arguments in step when changing the format.
            return string.Format("{0}; Title: {1}; State: {6}; Visible: {2}; Expanded: {3}; Parent: {4}; Attributes: {5}",
                m_Feature, m_Title, IsDisplayed(), IsExpanded(), m_FeatureParent, m_Attributes, FeatureState);
        }

        /// <summary>
        /// Gets or sets whether the feature is enabled or disabled for installation.
        /// </summary>
        public INSTALLSTATE FeatureRequestState
        {
            get
            {
                return m_FeatureRequestState;
            }
            set
            {
                m_FeatureRequestState = value;
            }
        }

        /// <summary>
        /// The installation state if the feature which is is defined in the database
        /// </summary>
        public INSTALLSTATE FeatureState
        {
            get
            {
                return m_FeatureState;
            }
        }

        /// <summary>
        /// Returns the fully qualified feature name including its parents.
        /// </summary>
        public string FeaturePath
        {
            get
            {
                // Built recursively up to the root and joined with backslashes; e.g. Root, Child
                // and Leaf give Root\Child\Leaf.
                string s = m_Feature;
                if (m_Parent != null)
                {
                    s = m_Parent.FeaturePath + "\\" + s;
                }
                return s;
            }
        }

        /// <summary>
        /// The parents item of this feature, 
        /// </summary>
        public FeatureItem Parent
        {
            get
            {
                return m_Parent;
            }
        }

        /// <summary>
        /// The children features of this feature.
        /// Will never be null.
        /// </summary>
        public FeatureList Children
        {
            get
            {
                return m_Children;
            }
        }

        /// <summary>
        /// Determines whether the .feature and its children should be expanded.
        /// </summary>
        /// <returns>Is .feature expanded?</returns>
        public bool IsExpanded()
        {
            // Follows the Windows Installer Display column: odd values are expanded, even ones
            // collapsed. Example: 3 is expanded, 4 collapsed; 0 also counts as collapsed here but
            // is hidden by IsDisplayed.
            return (m_Display % 2 != 0);
        }

        /// <summary>
        /// Determines whether disabled and parents of disabled feature items should be displayed.
        /// </summary>
        /// <returns>Is .feature displayed?</returns>
        public bool IsDisplayed()
        {
            // Display 0 means hidden; any other value, odd or even, is displayed.
            return (m_Display != 0);
        }

        #region public properties
        /// <summary>
        /// Results in FALSE for the following attributes: 
        /// DONTDISPLAYINST, CONFIGURABLEDIRECTORY, FEATUREAUTOADDITIONALLOWED, SYSVISIBLE
        /// </summary>
        public AttributesManager<FeatureAttribute> Attributes
        {
            get
            {
                return m_Attributes;
            }
        }

        /// <summary>
        /// Is presented in the features selection UI as the description of the features.
        /// </summary>
        public string Description
        {
            get
            {
                return m_Description;
            }
        }

        /// <summary>
        /// The directory to which this content should be installed.
        /// </summary>
        public string Directory
        {
            get
            {
                return m_Directory;
            }
        }

        /// <summary>
        /// Specifies the id of the feature.
        /// </summary>
        public string Feature
        {
            get
            {
                return m_Feature;
            }
        }

        /// <summary>
        /// Used in defining the parent or child relationship of two Windows Installer features. 
        /// Parent -> Child, Parent -> Child Parent -> Child, Child -> Child, etc.
        /// </summary>
        public string FeatureParent
        {
            get
            {
                return m_FeatureParent;
            }
        }

        /// <summary>
        /// At installation time, the public property INSTALLLEVEL is compared to the Level column value.
        /// If the value of Levelis greater than the value of Installlevel in the PropertyTable,
        /// the feature is not installed. Zero is equivalent to no value and results in feature item's level being
        /// set to the level of its parent.
        /// </summary>
        public int Level
        {
            get
            {
                return m_Level;
            }
        }

        /// <summary>
        /// Determines whether features are displayed in UI and whether feature are expanded.
        /// </summary>
        public int Display
        {
            get
            {
                return m_Display;
            }
        }

        /// <summary>
        /// Describes the UI title of the feature. This is a localized field.
        /// </summary>
        public string Title
        {
            get
            {
                return m_Title;
            }
        }


        /// <summary>
        /// Specifies the id of the feature item.
        /// This is here for GUI representation, this value is not constant and can change even during one setup run.
        /// </summary>
        public string Key
        {
            get
            {
                // Returns the same identifier as Feature.
                return m_Feature;
            }
        }

        /// <summary>
        /// The unique index given when building this list.
        /// </summary>
        public int Index
        {
            get
            {
                // Pre-order position assigned during construction, starting at 0 for the first
                // root.
                return m_UniqueIndex;
            }
        }

        #endregion

    }
}
