using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop
{
    public class WellKnownProductProperty : WellKnownBundleProperty
    {
        /// <summary>
        /// The two-argument constructor makes the property optional.
        /// </summary>
        public WellKnownProductProperty(int value, string friendlyName) : this(value, friendlyName, true) { }
        public WellKnownProductProperty(int value, string friendlyName, bool isOptional) : base(value, friendlyName, isOptional) { }

        /// <summary>Contains the ProductCode</summary>
        public static readonly WellKnownProductProperty ProductCode = new WellKnownProductProperty(0, "ProductCode", false);
        /// <summary>Contains the Product name</summary>
        public static readonly WellKnownProductProperty ProductName = new WellKnownProductProperty(1, "ProductName", false);
        /// <summary>Contains the product version</summary>
        public static readonly WellKnownProductProperty ProductVersion = new WellKnownProductProperty(2, "ProductVersion", false);
        /// <summary>Contains the release</summary>
        public static readonly WellKnownProductProperty Release = new WellKnownProductProperty(3, "Release", false);
        /// <summary>Contains the release of the currently installed product instance (determined on setup startup)</summary>
        public static readonly WellKnownProductProperty InstalledRelease = new WellKnownProductProperty(4, "InstalledRelease");
        /// <summary>Contains the registry key where the current installed product may be registered in Uninstall registry key</summary>
        public static readonly WellKnownProductProperty ProductRegKey = new WellKnownProductProperty(5, "ProductRegKey", true);
        /// <summary>Contains the product company</summary>
        public static readonly WellKnownProductProperty Company = new WellKnownProductProperty(6, "Company", false);
        /// <summary>Contains the displayabble version (e.g. V09.00.17)</summary>
        public static readonly WellKnownProductProperty DisplayVersion = new WellKnownProductProperty(7, "DisplayVersion", false);
        /// <summary>Contains the product group (name of the product not unique!)</summary>
        public static readonly WellKnownProductProperty ProductGroup = new WellKnownProductProperty(8, "ProductGroup", false);
        /// <summary>Contains the technical version (major(advancedMajor.minor).buildVersion)</summary>
        public static readonly WellKnownProductProperty TechnVersion = new WellKnownProductProperty(9, "TechnVersion", false);

        #region from Setup Specification (Chapter 4.2)
        /// <summary>Contains the install level, determining which feature tree is installed (1..x)</summary>
        public static readonly WellKnownProductProperty InstallLevel = new WellKnownProductProperty(10, "INSTALLLEVEL", true);
        /// <summary>Contains the feature names to be installed locally listed with ","</summary>
        public static readonly WellKnownProductProperty AddLocal = new WellKnownProductProperty(11, "ADDLOCAL", true);
        /// <summary>Contains the feature names to be removed listed with ","</summary>
        public static readonly WellKnownProductProperty Remove = new WellKnownProductProperty(12, "REMOVE", true);
        /// <summary>Contains the feature names to be reinstalled listed with ","</summary>
        public static readonly WellKnownProductProperty Reinstall = new WellKnownProductProperty(13, "REINSTALL", true);
        /// <summary>Contains the desired installation path for this product instance including install drive</summary>
        public static readonly WellKnownProductProperty InstallDir = new WellKnownProductProperty(14, "INSTALLDIR", true);
        /// <summary>Contains the name of the product instance edition (e.g. "PCS 7 (PCS7 Basic)")</summary>
        public static readonly WellKnownProductProperty EditionMain = new WellKnownProductProperty(15, "EditionMain", false);
        /// <summary>Contains the registry key where the current installed product may be registered in Uninstall registry key</summary>
        public static readonly WellKnownProductProperty EditionRegKey = new WellKnownProductProperty(16, "EditionRegKey", false);
        /// <summary>contains a list of all product languages (comma separated (i.e. "DEU,ENU")</summary>
        public static readonly WellKnownProductProperty ProductLanguages = new WellKnownProductProperty(17, "ProductLanguages", false);
        /// <summary>Contains the product languages setup must install (comma separated list)</summary>
        public static readonly WellKnownProductProperty ProductLanguagesMust = new WellKnownProductProperty(18, "ProductLanguagesMust", true);
        /// <summary>Contains the product languages registry key of the already installed instance (comma separated list)</summary>
        public static readonly WellKnownProductProperty ProductLanguagesRegKey = new WellKnownProductProperty(19, "ProductLanguagesRegKey", true);
        /// <summary>Contains the product language to be installed</summary>
        public static readonly WellKnownProductProperty InstallLanguage = new WellKnownProductProperty(20, "INSTALLLANGUAGE", true);
        /// <summary>Contains the product compatibility path (depending on setup version: lib content) and operating system (e.g. c:\products\lib;c:\products\lib-Win7)</summary>
        public static readonly WellKnownProductProperty CompatibilityLibPath = new WellKnownProductProperty(21, "CompatibilityLibPath", true);
        #endregion

        /// <summary> contains the product title (translated by feature title, established by the fixed RC name "9101_TITLE_BUILD_FEATURE_NAME") </summary>
        public static readonly WellKnownProductProperty ProductFeatureTitle = new WellKnownProductProperty(22, "ProductFeatureTitle", true);
        /// <summary> contains the product title (translated by main config title) </summary>
        public static readonly WellKnownProductProperty ProductMain = new WellKnownProductProperty(23, "ProductMain", true);


        /// <summary>Contains the to-be-installed languages</summary>
        public static readonly WellKnownProductProperty InstallLanguages = new WellKnownProductProperty(24, "INSTALLLANGUAGES", true);
        /// <summary>Contains the installation directory without subfolder</summary>
        public static readonly WellKnownProductProperty InstallDir_WOS = new WellKnownProductProperty(25, "INSTALLDIR_WOS", true);

        /// <summary>Contains the flag to state if this instnace is a major product or not</summary>
        public static readonly WellKnownProductProperty MajorProduct = new WellKnownProductProperty(26, "MajorProduct", true);
    }

    public class WellKnownBundleProperty : WellKnownProperty
    {
        public WellKnownBundleProperty(int value, string friendlyName) : this(value, friendlyName, true) { }
        public WellKnownBundleProperty(int value, string friendlyName, bool isOptional) : base(value, friendlyName, isOptional) { }

        /// <summary>Contains the ARP folder (for product independent content)</summary>
        public static readonly WellKnownBundleProperty ArpFolder = new WellKnownBundleProperty(0, "ARPFOLDER");
        /// <summary>Contains the RESOURCES folder (for product independent content)</summary>
        public static readonly WellKnownBundleProperty ResourcesFolder = new WellKnownBundleProperty(1, "RESOURCESFOLDER");
        /// <summary>Contains the BUNDLEFOLDER (containing the setup content)</summary>
        public static readonly WellKnownBundleProperty BundleFolder = new WellKnownBundleProperty(2, "BUNDLEFOLDER");

        /// <summary>Contains the bundle title (configuration title in SetupConfig.xml)</summary>
        public static readonly WellKnownBundleProperty BundleTitle = new WellKnownBundleProperty(3, "BUNDLETITLE");
        /// <summary>Contains the short bundle title (configuration short title in SetupConfig.xml)</summary>
        public static readonly WellKnownBundleProperty BundleTitleShort = new WellKnownBundleProperty(4, "BUNDLETITLESHORT");

        /// <summary>Contains the file name of the global log file</summary>
        public static readonly WellKnownBundleProperty AutInstLog = new WellKnownBundleProperty(5, "AUTINSTLOG");
        /// <summary>Contains the maximum number of log files</summary>
        public static readonly WellKnownBundleProperty LogFileCount = new WellKnownBundleProperty(6, "LOGFILECOUNT");
        /// <summary>Contains the log file name</summary>
        public static readonly WellKnownBundleProperty LogFileName = new WellKnownBundleProperty(7, "LOGFILENAME");
        /// <summary>Contains the log level setting</summary>
        public static readonly WellKnownBundleProperty LogLevel = new WellKnownBundleProperty(8, "LOGLEVEL");
        /// <summary>Contains the operations file name or path (setup should write all file and registry operations)</summary>
        public static readonly WellKnownBundleProperty OpFile = new WellKnownBundleProperty(9, "OPFILE");

        /// <summary>Contains (and defines) if the setup shall create desktop icons</summary>
        public static readonly WellKnownBundleProperty CreateDesktopIcon = new WellKnownBundleProperty(10, "CREATEDESKTOPICON");
        /// <summary>Contains (and defines) if the setup shall create start menu entries</summary>
        public static readonly WellKnownBundleProperty CreateStartMenu = new WellKnownBundleProperty(11, "CREATESTARTMENUICON");

        /// <summary>Contains the list of the currently installed products (with their instance names)</summary>
        public static readonly WellKnownBundleProperty ListOfInstalledProducts = new WellKnownBundleProperty(12, "ListOfInstalledProducts");

        /// <summary>Contains the language in which the Setup messages should be displayed</summary>
        public static readonly WellKnownBundleProperty SetupLanguage = new WellKnownBundleProperty(13, "SETUP_LANG");
    }


    #region class Property
    /// <summary>
    /// Represents a named value read from a setup specific location and allwos writing.
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public class Property : MessageSender, INamedElement
    {
        /// <summary>
        /// \w+ allows only letters, digits and underscore, so "[A-B]" is not a placeholder;
        /// GetValidPropertyName likewise turns '-' and ' ' into '_'.
        /// </summary>
        public const string PlaceholderPattern = @"\[(?<placeholder>\w+)\]";


        private string m_Name = null;
        private bool m_IsLanguageDependent = false;
        private List<string> m_DependsOf;
        private string m_RawValue;
        private PropertyList m_Manager;

        /// <summary>
        /// Indicates if the property has to be interpreted as a folder path (setup will ensure that they always ends with a '\')
        /// </summary>
        public bool IsFolderPath 
        { 
            get
            {
                return GetIsFolderPath();
            }
            set
            {
                m_IsFolderPath = value;
            }
        }
        private bool m_IsFolderPath = false;
       
        /// <summary>
        /// overrideable member returning if value is a folderPath
        /// </summary>
        /// <returns></returns>
        protected virtual bool GetIsFolderPath()
        {
            return m_IsFolderPath;
        }

        /// <summary>
        /// Initializes a new instance using the properties name and raw value (using a well known property)
        /// </summary>
        /// <param name="wellKnowProperty">The properties name</param>
        /// <param name="rawValue">The raw value</param>
        public Property(WellKnownProperty wellKnowProperty, string rawValue, PropertyList mgr)
            : this(wellKnowProperty.FriendlyName, rawValue, mgr)
        {
        }

        /// <summary>
        /// Initializes a new instance using the properties name (using a well known property)
        /// </summary>
        /// <param name="wellKnowProperty">The properties name</param>
        public Property(WellKnownProperty wellKnowProperty, PropertyList mgr)
            : this(wellKnowProperty.FriendlyName, null, mgr)
        {
        }
        /// <summary>
        /// Initializes a new instance using the properties name
        /// </summary>
        /// <param name="name">The properties name</param>
        public Property(string name, PropertyList mgr)
            : this(name, null, mgr)
        {
        }

        /// <summary>
        /// Initializes a new instance using the properties name and raw value
        /// </summary>
        /// <param name="name">The properties name (Space ' ' and Minus '-' characters will be replaced by '_')</param>
        /// <param name="rawValue">The raw value (String constants will be stored 'as is', placeholders references other Properties to be resolved)</param>
        /// 
        public Property(string name, string rawValue, PropertyList mgr)
        {
            m_Name = GetValidPropertyName(name);
            m_Manager = mgr;
            // The dependency list is built before the property is added, so the manager sees it
            // complete.
            SetRawValue(rawValue);

            if(m_Manager != null)
            {
                // auto add to prop mgr, when specified as constructor param
                m_Manager.Add(this);
            }
        }

        public static string GetValidPropertyName(string insecureName)
        {
            // Null or empty names become "UNKNOWN"; e.g. "My Prop-1" becomes "My_Prop_1".
            string result = "UNKNOWN";
            if (!string.IsNullOrEmpty(insecureName))
            {
                result = insecureName.Replace(" ", "_");
                result = result.Replace("-", "_");
            }
            return result;
        }

        /// <summary>
        /// Returns a Property instance initialized with the passed property name and property value. If property value is a windows registry path a RegistryProperty
        /// instance is returned.
        /// </summary>
        /// <param name="name">The property name</param>
        /// <param name="value">The property value</param>
        /// <returns></returns>
        public static Property ParseStringAsProperty(string name, string value, PropertyList mgr)
        {
            Property result = null;
            if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(name))
            {
                if(mgr == null)
                {
                    // Without a list, the property goes into a new list that includes the bundle
                    // properties and is registered nowhere else.
                    mgr = new PropertyList(Installer.BundleProperties);
                }

                if (!string.IsNullOrEmpty(value) && RegistryEx.IsRooted(value))
                {
                    foreach (RegistryEx.MsiRootKey rootKey in Enum.GetValues(typeof(RegistryEx.MsiRootKey)))
                    {
                        if (value.StartsWith(RegistryEx.GetRootKeyName(rootKey)))
                        {
                            int msiKey = (int)rootKey;
                            if (value.EndsWith(";x64", StringComparison.OrdinalIgnoreCase))
                            {
                                msiKey = msiKey + 10;
                                // The ";x64" suffix adds 10 to the root key, e.g. root 2 becomes
                                // 12; the RegistryProperty constructor maps values above 9 back
                                // and sets Is64Bit.
                                value = value.Substring(0, value.Length - ";x64".Length);
                            }
                            // The relative path is split at its last '\': "SOFTWARE\A\B\Ver" gives
                            // key "SOFTWARE\A\B" and value name "Ver".
                            result = new RegistryProperty(name, msiKey, System.IO.Path.GetDirectoryName(RegistryEx.GetRelativePath(value)), System.IO.Path.GetFileName(RegistryEx.GetRelativePath(value)), mgr);
                            break;

                        }
                    }
                }

                // A rooted value whose start matches no root key name is kept as a plain property.
                if (result == null)
                {
                    // ...seems to be real value...
                    result = new Property(name, value, mgr);
                }
            }
            return result;
        }

        public void SetRawValue(string rawValue)
        {
            // Each call replaces the dependency list, so it always matches the current raw value.
            m_DependsOf = new List<string>();
            m_RawValue = rawValue;
            m_DependsOf.AddRange(FindPlaceholders(rawValue));
        }

        /// <summary>
        /// Finds all placeholders in the passed raw value
        /// </summary>
        /// <returns>Returns referenced preoperty names</returns>
        public static List<string> FindPlaceholders(string rawValue)
        {
            List<string> dependsOf = new List<string>();
            if (!string.IsNullOrEmpty(rawValue))
            {
                MatchCollection matches = Regex.Matches(rawValue, Property.PlaceholderPattern);


                foreach (Match match in matches)
                {
                    // match.Value includes the brackets, which are cut off: "[INSTALLDIR]bin"
                    // gives "INSTALLDIR". Repeated placeholders are listed once per occurrence.
                    if (!string.IsNullOrEmpty(match.Value) && (match.Value.Length > 2))
                    {
                        dependsOf.Add(match.Value.Substring(1, match.Value.Length - 2));
                    }
                }
            }
            return dependsOf;
        }

        public string RawValue
        {
            get
            {
                return m_RawValue;
            }
            set
            {
                SetRawValue(value);
            }
        }

        public PropertyList Manager
        {
            get { return m_Manager; }
        }

        /// <summary>
        /// Gets the list of names of properties this property depends of
        /// </summary>
        public List<string> DependsOf
        {
            get
            {
                // A copy is returned, so callers cannot change the list used for resolution.
                return new List<string>(m_DependsOf);
            }
        }

        /// <summary>
        /// Gets the list of circular reference paths starting at this property
        /// </summary>
        public List<string> CrossReferences
        {
            get
            {
                List<string> result = new List<string>();

                // check for each dependendcy for the occurence in our Mgr...
                foreach (string dependencyName in m_DependsOf)
                {
                    string crossReference = GetCrossReferences(dependencyName, Manager, null);
                    if (!string.IsNullOrEmpty(crossReference))
                    {
                        // ...add found cross references...
                        result.Add(crossReference);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the list of properties this property depends of
        /// </summary>
        public List<Property> DependsOfProperties
        {
            get
            {
                SetContext("DependsOfProperties()");

                List<Property> dependsOfProperties = new List<Property>();
                if (Manager != null)
                {
                    // ...convert dependsOf names to properties (if available)
                    foreach (string dependencyName in DependsOf)
                    {
                        if (Manager.Contains(dependencyName))
                        {
                            dependsOfProperties.Add(Manager[dependencyName]);
                        }
                    }
                }

                RestoreContext();
                return dependsOfProperties;
            }
        }

        private string GetCrossReferences(string level1Name, PropertyList propMgr, List<string> propertiesPath)
        {
            string result = null;

            // ...build up propertyList...
            List<string> crossReferences = null;
            if (propertiesPath == null)
            {
                crossReferences = new List<string>();
                crossReferences.Add(Name);
            }
            else
            {

                // Each call works on its own copy of the path, so names added on one branch are
                // not seen by sibling branches.
                crossReferences = new List<string>(propertiesPath);
            }


            // ...if is already contained in path we have a cross reference...
            if (crossReferences.Contains(level1Name))
            {
                result = String.Join("->", crossReferences.ToArray()) + "->" + level1Name;
            }
            else
            {
                crossReferences.Add(level1Name);

                if (Manager != null)
                {
                    // ...not yet reached current property or existing...
                    if (Manager.Contains(level1Name))
                    {
                        // Lookup goes through the manager's indexer, which also searches included
                        // lists and, in a product list, can make a state property.
                        Property depProperty = Manager[level1Name];

                        foreach (string dependend in depProperty.m_DependsOf)
                        {
                            result = GetCrossReferences(dependend, propMgr, crossReferences);
                            if (!string.IsNullOrEmpty(result))
                            {
                                // ...we already know the answer (may be null (if no cross references found))
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        public bool IsLanguageDependent
        {
            get
            {
                // Evaluates the dependencies transitively; one language-dependent dependency makes
                // this one language dependent too.
                if (!m_IsLanguageDependent)
                {
                    // ...check from dependend props...
                    if ((DependsOfProperties != null) && (DependsOfProperties.Count > 0))
                    {
                        foreach (Property dependsOfProperty in DependsOfProperties)
                        {
                            if (dependsOfProperty.IsLanguageDependent)
                            {
                                return true;
                            }
                        }
                    }
                }
                return m_IsLanguageDependent;
            }
            protected set
            {
                m_IsLanguageDependent = value;
            }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public string Value
        {
            get
            {

                // get original value
                string value = GetValue();

                // make sure that folder paths always end with '\'
                if (IsFolderPath && !string.IsNullOrEmpty(value) && !value.EndsWith(@"\", StringComparison.OrdinalIgnoreCase))
                {
                    value = value + @"\";
                }

                return value;
            }
        }

        /// <summary>
        /// Overrideable method to return the value
        /// </summary>
        /// <returns></returns>
        protected virtual string GetValue()
        {
            string value = m_RawValue;
            // ...if we have cross references we can't calculate the return value...
            if (this.CrossReferences.Count > 0)
            {
                value = string.Empty;
            }

            if (!string.IsNullOrEmpty(value))
            {
                // ...replace any assigned attributes...
                foreach (Property existingProperty in DependsOfProperties)
                {
                    string toReplaceStr = "[" + existingProperty.Name + "]";
                    int pos = value.IndexOf(toReplaceStr, StringComparison.OrdinalIgnoreCase);
                    while (pos >= 0)
                    {
                        // Each dependency is replaced through its own Value, so nested
                        // placeholders resolve recursively and folder paths bring their trailing
                        // '\'. Matching ignores case, and every occurrence is replaced.
                        value = value.Substring(0, pos) + existingProperty.Value + value.Substring(pos + toReplaceStr.Length);
                        pos = value.IndexOf(toReplaceStr, StringComparison.OrdinalIgnoreCase);
                    }
                }

                // check for all remaining placeholders
                List<string> remainingPlaceholders = Property.FindPlaceholders(value);

                // our property name seems to be a placeholder if property doesn't exist...
                foreach (string remainingPlaceholder in remainingPlaceholders)
                {
                    value = value.Replace(("[" + remainingPlaceholder + "]"), string.Empty);
                }

            }
            return value;
        }

        public override string ToString()
        {
            string valueStr = "<null>";
            string rawValueStr = "<null>";
            // Value is evaluated here, so showing a property can read the registry or resolve
            // placeholders.
            if(Value != null)
            {
                valueStr = Value;
            }
            if(RawValue != null)
            {
                rawValueStr = RawValue;
            }
            return string.Format("{0}: {1} = '{2}' (RawValue: '{3}')", this.GetType().Name, Name, valueStr, rawValueStr); 
        }
    }
    #endregion

    /// <summary>
    /// A list of properties (primarily used in Lanlenor engine)
    /// </summary>
    /// <remarks>Internal implementation based on Case insensitive key comparison</remarks>
    public class PropertyList : NamedElements<Property>
    {
        private PropertyList m_IncludedProperties;
        private IEqualityComparer<string> m_StringComparer;

        public PropertyList()
            : this(null, (IEqualityComparer<string>)null)
        {
        }

        public PropertyList(IEqualityComparer<string> comparer)
            : this(null, comparer)
        {
        }

        public PropertyList(PropertyList included, IEqualityComparer<string> comparer)
            : base(comparer)
        {
            m_IncludedProperties = included;
            // A null comparer falls back to OrdinalIgnoreCase for the key scans below.
            if (comparer == null)
            {
                comparer = StringComparer.OrdinalIgnoreCase;
            }
            m_StringComparer = comparer;
        }

        public PropertyList(PropertyList included)
            : this(included, StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Performs a Contains() call merging the included properties list optionally provided in constructor (read from bundle properties by installer)
        /// </summary>
        /// <param name="item">The item to be searched for in list</param>
        /// <returns></returns>
        public override bool Contains(Property item)
        {
            bool result = base.Contains(item);

            if (!result && (m_IncludedProperties != null))
            {
                // ...perform the check on included properties (bundle properties)
                result = m_IncludedProperties.Contains(item);
            }

            return result;
        }

        public override bool Contains(string key)
        {
            bool result = false;

            // ...manually search for key...
            foreach (string placeHolder in this.Keys)
            {
                if (m_StringComparer.Equals(placeHolder, key))
                {
                    result = true;
                    break;
                }
            }

            if (!result && (m_IncludedProperties != null))
            {
                // ...perform the check on included properties (bundle properties)
                result = m_IncludedProperties.Contains(key);
            }

            return result;
        }

        public override Property Get(string key)
        {
            SetContext("Get()");

            Property result = null;

            // ...manually search for key...
            foreach (string placeHolder in this.Keys)
            {
                if (m_StringComparer.Equals(placeHolder, key))
                {
                    result = base.Get(placeHolder);
                    break;
                }
            }

            // When the name is not found here or in any included list, an error is logged and null
            // returned; callers use Contains first to avoid the log.
            if ((result == null) && (m_IncludedProperties != null) && m_IncludedProperties.Contains(key))
            {
                result = m_IncludedProperties.Get(key);
            }
            if (result == null)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Requested property not found: " + key);
            }

            RestoreContext();

            return result;
        }

        /// <summary>
        /// Gets a property
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override Property this[string key]
        {
            get
            {
                return this.Get(key);
            }
        }

        /// <summary>
        /// Sets the raw value of a property
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetPropertyValue(string name, string value)
        {
            // If the name exists only in an included list, that included property's raw value is
            // changed, not a new local one.
            if (Contains(name))
            {
                this.Get(name).SetRawValue(value);
            }
            else
            {
                new Property(name, value, this);
            }
        }

        public string GetPropertyValue(string name)
        {
            string result = string.Empty;
            // A missing property gives an empty string without logging.
            if (Contains(name))
            {
                result = this.Get(name).Value;
            }
            return result;
        }



        /// <summary>
        /// Replaces all listed attribute keys in passed string with their property values
        /// </summary>
        /// <param name="rawValue">the string to replace all attributes in</param>
        public string ResolvePlaceholders(string rawValue)
        {
            SetContext("ResolvePlaceholders()");
            string result = rawValue;

            // ...replace any assigned attributes...
            List<string> remainingPlaceholders = Property.FindPlaceholders(rawValue);
            foreach (string remainingPlaceholder in remainingPlaceholders)
            {
                string replaceWithStr = string.Empty;
                // Unknown placeholders are removed with an error logged for each occurrence. The
                // replacement is ordinal and case-sensitive on the text as written.
                if (Contains(remainingPlaceholder))
                {
                    replaceWithStr = this[remainingPlaceholder].Value;
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Error, string.Format("Placeholder [{0}] cannot be resolved in rawValue '{1}'", remainingPlaceholder, rawValue));
                }
                result = result.Replace("[" + remainingPlaceholder + "]", replaceWithStr);
            }

            RestoreContext();
            return result;
        }
    }

    public class RegistryProperty: Property
    {
        // of Type: <registryPath> periodespace <registryName>, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MyProperty
        // of Type: <registryPath> period + space + <FolderProperty>, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\
        // of Type: <msiRegistryType> + minus + <msiRegistryRelativePath>, e.g. 1-Software_Microsoft_MyProperty

        private string m_RootName;
        private string m_KeyName;
        private string m_ValueName;

        private Property m_DefaultValue;
        private bool m_Is64Bit = false;
        public bool Is64Bit
        {
            get { return m_Is64Bit; }
            set { m_Is64Bit = value; }
        } 
        public Property DefaultValue
        {
            get { return m_DefaultValue; }
            set { m_DefaultValue = value; }
        }
        public string ValueName
        {
            get
            {
                return m_ValueName;
            }
        }

        public string KeyName
        {
            get
            {
                return m_KeyName;
            }
        }

        public string RootName
        {
            get
            {
                return m_RootName;
            }
        } 


        public RegistryProperty(string property, int rootKey, string keyPath, string valueName, PropertyList mgr) : base(property, mgr)
        {
            // Root keys 10 and above mean the 64-bit view of root key minus 10.
            if (rootKey > 9)
            {
                m_Is64Bit = true;
                rootKey = rootKey - 10;
            }

            m_RootName = RegistryEx.GetRootKeyName(rootKey);
            // A key path that repeats the root name has it and the following '\' stripped, so the
            // root is not written twice in the raw value.
            if (keyPath.StartsWith(m_RootName, StringComparison.OrdinalIgnoreCase))
            {
                keyPath = keyPath.Substring(m_RootName.Length + 1 /* skip initial '\' */);
            }
            m_KeyName = keyPath;
            m_ValueName = valueName;
            // The raw value is "root\key\value". Since it is resolved as a normal property,
            // placeholders in key or value names are expanded when read.
            SetRawValue(string.Format(@"{0}\{1}\{2}", m_RootName, m_KeyName, m_ValueName));
        }

        public RegistryProperty(ProductDs.PropertyLocatorRow locatorRow, PropertyList mgr) : base(locatorRow.Property, mgr)
        {
            int rootKeyType = locatorRow.Type;
            if(rootKeyType > 9)
            {
                m_Is64Bit = true;
                rootKeyType = rootKeyType - 10;
            }
            // Only roots 0-3, or 10-13 with the 64-bit flag, are accepted; anything else throws.
            if((rootKeyType > 3) || (rootKeyType < 0))
            {
                throw new SetupException("RegistryProperty cannot be initialized from LocatorRow with type " + locatorRow.Type.ToString());
            }

            m_RootName = RegistryEx.GetRootKeyName(rootKeyType);
            m_KeyName = locatorRow.Path;
            if (!string.IsNullOrEmpty(m_KeyName))
            {
                // Separators are trimmed so that the format below puts exactly one '\' between
                // root, key and value name.
                m_KeyName = m_KeyName.TrimStart(new char[] { '\\' });
                m_KeyName = m_KeyName.TrimEnd(new char[] { '\\' });
                
            }
            // Without a name, the raw value ends in '\' and the key's default value is read.
            if (!locatorRow.IsNameNull())
            {
                m_ValueName = locatorRow.Name;
            }
            SetRawValue(string.Format(@"{0}\{1}\{2}", m_RootName, m_KeyName, m_ValueName));
        }

        private string m_CachedValue = null;

        /// <summary>
        /// Retrieves value from registry
        /// </summary>
        /// <remarks>
        /// Disabled registry flush, value may be outdated (for example installer changed system). To ensure getting the latest value set m_Installer SystemHasBeenChanged flag when registry values where modified
        /// </remarks>
        /// <returns></returns>
        protected override string GetValue()
        {
            // overwite current registry mode wit the mode specified in property definition
            var currentRegRegMode = RegistryEx.Is64Mode;

            // cache the value
            if (m_CachedValue != null && !Installer.SystemHasBeenChanged)
            {
                return this.m_CachedValue;
            }

            string value = null;
            // Is64Mode and ReadOnlyAccess are global RegistryEx settings: they are set for this
            // read and put back below, so other registry users keep their own view.
            RegistryEx.Is64Mode = Is64Bit;
            var oldRadaOnlySetting = RegistryEx.ReadOnlyAccess;
            RegistryEx.ReadOnlyAccess = true;
            // The base resolves placeholders in the stored "root\key\value" path. A trailing '\'
            // means the value name was empty, so the key's default value is read.
            string registryPath = base.GetValue();

            if (!string.IsNullOrEmpty(registryPath))
            {
                if (registryPath.EndsWith(@"\", StringComparison.Ordinal))
                {
                    // ...it seems to be a registry key...
                    registryPath = registryPath.TrimEnd(new char[] { '\\' });
                    if (RegistryEx.KeyExists(registryPath))
                    {
                        // Formatting with "{0}" turns a missing default value into an empty string
                        // and any other type into its string form.
                        value = string.Format("{0}", RegistryEx.GetKey(registryPath).GetValue(null));
                    }
                    else
                    {
                        value = string.Empty;
                    }
                }
                else if (RegistryEx.ValueExists(registryPath))
                {
                    // ...it seems to be a registry value...
                    value = RegistryEx.GetValue<string>(registryPath, string.Empty);
                }
                else
                {
                    value = string.Empty;
                }
            }
            // DefaultValue is used only when the resolved path is empty. A missing key or value
            // gives an empty string, not null, so the default is not used then.
            if ((value == null) && (m_DefaultValue != null))
            {
                value = this.m_DefaultValue.Value;
            }
            RegistryEx.ReadOnlyAccess = oldRadaOnlySetting;

            // restore registry reflection node that was set before calling propery value
            RegistryEx.Is64Mode = currentRegRegMode;

            // A null result leaves the cache empty, so the next read goes to the registry again.
            this.m_CachedValue = value;
            return value;
        }
    }

    public class ResourceProperty : Property
    {
        private Dictionary<int, string> m_RawValues;

        public static void InitializeResourceProperties(ProductDs.PropertyResourceDataTable dataTable, PropertyList mgr)
        {
            Dictionary<string, Dictionary<int, string>> allLanguageDependentValues = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);

            if (dataTable != null)
            {
                foreach (ProductDs.PropertyResourceRow propertyResourceRow in dataTable)
                {
                    string propertyName = propertyResourceRow.Property;
                    Dictionary<int, string> languageDependentValues;
                    if (allLanguageDependentValues.ContainsKey(propertyName))
                    {
                        languageDependentValues = allLanguageDependentValues[propertyName];
                    }
                    else
                    {
                        // ...create new one if not existing...
                        languageDependentValues = new Dictionary<int, string>();
                        allLanguageDependentValues.Add(propertyName, languageDependentValues);
                    }

                    // ...add single value...
                    if (languageDependentValues.ContainsKey(propertyResourceRow.LCID_))
                    {
                        // A later row for the same property and LCID overwrites the earlier one.
                        // Property names are grouped ignoring case.
                        languageDependentValues[propertyResourceRow.LCID_] = propertyResourceRow.Value;
                    }
                    else
                    {
                        languageDependentValues.Add(propertyResourceRow.LCID_, propertyResourceRow.Value);
                    }
                }
            }

            // ...add all resource deped properties to manager (auto add)...
            foreach (string propertyName in allLanguageDependentValues.Keys)
            {
                new ResourceProperty(propertyName, allLanguageDependentValues[propertyName], mgr);
            }
        }

        public ResourceProperty(string propertyName, Dictionary<int, string> languageDependentValues, PropertyList mgr)
            : base(propertyName, null, mgr)
        {
            // Marked language dependent, which also makes every property referring to it language
            // dependent.
            this.IsLanguageDependent = true;
            m_RawValues = languageDependentValues;
        }

        protected override string GetValue()
        {
            int localLCID = Installer.SetupLanguageId;

            string value = null;
            if (m_RawValues != null)
            {
                // Fallback order: the setup language, then LCID 0, then 1033, then whichever entry
                // the dictionary enumerates first.
                if (m_RawValues.ContainsKey(localLCID))
                {
                    value = m_RawValues[localLCID];
                }
                else if (m_RawValues.ContainsKey(0))
                {
                    value = m_RawValues[0];
                }
                else if(m_RawValues.ContainsKey(1033))
                {
                    value = m_RawValues[1033];
                }
                else
                {
                    foreach(string anyValue in this.m_RawValues.Values)
                    {
                        value = anyValue;
                        break;
                    }
                }
            }

            // as the only difference is the get_value, call our base methods for value read out....
            SetRawValue(value);
            return base.GetValue();
        }


    }

    public class StateProperty : Property
    {
        public enum StatePropertyKind
        {
            Unknown,
            SetupUnitState,
            SetupUnitAction,
            SetupUnitLock,
            ComponentState,
            ComponentAction,
            ComponentLock,
            FeatureState,
            FeatureAction,
            FeatureLock,
            LanguageState,
            LanguageAction,
            LanguageLock
        }

        private StatePropertyKind m_Kind;

        public StatePropertyKind Kind
        {
            get
            {
                return m_Kind;
            }
        }

        private string m_ItemKey;
        private Product m_Product;
        public StateProperty(string name, Product prod, PropertyList mgr) : base(name, mgr)
        {
            m_Product = prod;
            if (!string.IsNullOrEmpty(name) && (name.Length > 5))
            {
                m_ItemKey = name.Substring(5);
                // The prefix is compared in upper case, so "__fs_core" is a FeatureState for item
                // "core". Names of five characters or fewer stay Unknown with no item key.
                switch (name.Substring(0,5).ToUpperInvariant())
                {
                    case "__UA_":
                        m_Kind = StatePropertyKind.SetupUnitAction;
                        break;
                    case "__UL_":
                        m_Kind = StatePropertyKind.SetupUnitLock;
                        break;
                    case "__US_":
                        m_Kind = StatePropertyKind.SetupUnitState;
                        break;                    
                    case "__CA_":
                        m_Kind = StatePropertyKind.ComponentAction;
                        break;
                    case "__CS_":
                        m_Kind = StatePropertyKind.ComponentState;
                        break;
                    case "__CL_":
                        m_Kind = StatePropertyKind.ComponentLock;
                        break;
                    case "__FA_":
                        m_Kind = StatePropertyKind.FeatureAction;
                        break;
                    case "__FS_":
                        m_Kind = StatePropertyKind.FeatureState;
                        break;
                    case "__FL_":
                        m_Kind = StatePropertyKind.FeatureLock;
                        break;
                    case "__LA_":
                        m_Kind = StatePropertyKind.LanguageAction;
                        break;
                    case "__LS_":
                        m_Kind = StatePropertyKind.LanguageState;
                        break;
                    case "__LL_":
                        m_Kind = StatePropertyKind.LanguageLock;
                        break;
                    default:
                        m_Kind = StatePropertyKind.Unknown;
                        break;
                }
            }
        }


        protected override string GetValue()
        {
            // The result is computed on every read and never cached, so it follows the item's
            // current state. Lock kinds yield "1" or "0".
            string value = SelectionAction.Null.ToString();
            if(m_Product != null)
            {
                switch (m_Kind)
                {
                    case StatePropertyKind.SetupUnitState:
                        // SetupUnits and Components are looked up with their Contains; features
                        // and languages below are matched by Name with ordinal, case-sensitive
                        // equality. An item that is not found gives the default value.
                        if (m_Product.SetupUnits.Contains(m_ItemKey))
                        {
                            value = string.Format("{0}", m_Product.SetupUnits[m_ItemKey].State);
                        }
                        break;
                    case StatePropertyKind.SetupUnitAction:
                        if (m_Product.SetupUnits.Contains(m_ItemKey))
                        {
                            value = string.Format("{0}", m_Product.SetupUnits[m_ItemKey].Action);
                        }
                        break;
                    case StatePropertyKind.SetupUnitLock:
                        if (m_Product.SetupUnits.Contains(m_ItemKey))
                        {
                            value = string.Format("{0}",m_Product.SetupUnits[m_ItemKey].IsLocked ? 1 : 0);
                        }
                        break;
                    case StatePropertyKind.ComponentState:
                        if (m_Product.Components.Contains(m_ItemKey))
                        {
                            value = string.Format("{0}", m_Product.Components[m_ItemKey].State);
                        }
                        break;
                    case StatePropertyKind.ComponentAction:
                        if (m_Product.Components.Contains(m_ItemKey))
                        {
                            value = string.Format("{0}", m_Product.Components[m_ItemKey].Action);
                        }
                        break;
                    case StatePropertyKind.ComponentLock:
                        if (m_Product.Components.Contains(m_ItemKey))
                        {
                            value = string.Format("{0}", m_Product.Components[m_ItemKey].IsLocked ? 1 : 0);
                        }
                        break;
                    case StatePropertyKind.FeatureState:
                        foreach (ProductFeature prodFeature in m_Product.Features)
                        {
                            if (prodFeature.Name == m_ItemKey)
                            {
                                value = string.Format("{0}", prodFeature.State);
                                break;
                            }
                        }
                        break;
                    case StatePropertyKind.FeatureAction:
                        foreach (ProductFeature prodFeature in m_Product.Features)
                        {
                            if (prodFeature.Name == m_ItemKey)
                            {
                                value = string.Format("{0}", prodFeature.Action);
                                break;
                            }
                        }
                        break;
                    case StatePropertyKind.FeatureLock:
                        foreach (ProductFeature prodFeature in m_Product.Features)
                        {
                            if (prodFeature.Name == m_ItemKey)
                            {
                                value = string.Format("{0}",prodFeature.IsLocked ? 1 : 0);
                                break;
                            }
                        }
                        break;
                    case StatePropertyKind.LanguageAction:
                        foreach (ProductLanguage prodLanguage in m_Product.ProductLanguages)
                        {
                            if (prodLanguage.Name == m_ItemKey)
                            {
                                value = string.Format("{0}", prodLanguage.Action);
                                break;
                            }
                        }
                        break;
                    case StatePropertyKind.LanguageState:
                        foreach (ProductLanguage prodLanguage in m_Product.ProductLanguages)
                        {
                            if (prodLanguage.Name == m_ItemKey)
                            {
                                value = string.Format("{0}", prodLanguage.State);
                                break;
                            }
                        }
                        break;
                    case StatePropertyKind.LanguageLock:
                        foreach (ProductLanguage prodLanguage in m_Product.ProductLanguages)
                        {
                            if (prodLanguage.Name == m_ItemKey)
                            {
                                value = string.Format("{0}", prodLanguage.IsLocked ? 1 : 0);
                                break;
                            }
                        }
                        break;
                }
            }

            return value;
        }
    }

}
