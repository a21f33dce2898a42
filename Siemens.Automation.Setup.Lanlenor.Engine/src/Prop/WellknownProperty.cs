/*
 * Declares a fixed set of property names as static instances of an EnumClass subclass. Each
 * carries a distinct number and an optional flag. A second class declares four more names,
 * numbered 0 to 3, on a bundle-property base. Every WellKnownProperty here uses the two-argument
 * constructor, so all of them are marked optional. Several names, such as OS_VERSION_STRING and
 * PROGRAMFILESFOLDER, are referenced in brackets by the condition tests without being created
 * there.
 */
using System;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop
{
    /// <summary>
    /// Represents a "well-known" LANLENOR property.
    /// This is used by the runtime support libraries for the LANLENOR
    /// Well known property is a property that will be calculatet by the runtime,
    /// if the setup developer will not provide value.
    /// To define new property just add new readonly public static member to this class
    ///    public static readonly WellKnownProperty NewProperty = new WellKnownProperty(<value>, <name>);
    ///    here <value> - is a number begining from 2 and <name> - name of the property
    /// </summary>
    public class WellKnownProperty : EnumClass
    {
        /// <summary>
        /// Set only in the constructor and read through IsOptional.
        /// </summary>
        private bool m_IsOptional;

        /// <summary>
        /// Defaults isOptional to true.
        /// </summary>
        public WellKnownProperty(int value, string friendlyName) : this(value, friendlyName, true) 
        {
        }

        /// <summary>
        /// The number and name go to the EnumClass base; only the optional flag is stored here.
        /// </summary>
        public WellKnownProperty(int value, string friendlyName, bool isOptional)
            : base(value, friendlyName)
        {
            m_IsOptional = isOptional;
        }

        public bool IsOptional
        {
            get { return m_IsOptional; }
        }


        /// <summary>
        /// Numbers run from 5 to 42 with 13 unused; a new entry needs a number not listed here.
        /// </summary>
        public static readonly WellKnownProperty ProgramFilesFolder = new WellKnownProperty(5, "PROGRAMFILESFOLDER");
        /// <summary>
        /// SYSTEMFOLDER here and SystemFolder further down are separate entries with different
        /// numbers whose names differ only in letter case.
        /// </summary>
        public static readonly WellKnownProperty SYSTEMFOLDER = new WellKnownProperty(6, "SYSTEMFOLDER");
        public static readonly WellKnownProperty System32Folder = new WellKnownProperty(7, "SYSTEM32FOLDER");
        public static readonly WellKnownProperty TempFolder = new WellKnownProperty(8, "TEMPFOLDER");
        public static readonly WellKnownProperty WindowsFolder = new WellKnownProperty(9, "WINDOWSFOLDER");
        public static readonly WellKnownProperty PersonalFolder = new WellKnownProperty(10, "PERSONALFOLDER");
        public static readonly WellKnownProperty CommonAppDataFolder = new WellKnownProperty(11, "COMMONAPPDATAFOLDER");
        public static readonly WellKnownProperty CommonFilesFolder = new WellKnownProperty(12, "COMMONFILESFOLDER");
        public static readonly WellKnownProperty OsAlias = new WellKnownProperty(14, "OS_ALIAS");
        public static readonly WellKnownProperty OsFamily = new WellKnownProperty(15, "OS_FAMILY");
        public static readonly WellKnownProperty OsMask = new WellKnownProperty(16, "OS_MASK");
        public static readonly WellKnownProperty OsName = new WellKnownProperty(17, "OS_NAME");
        public static readonly WellKnownProperty OsPlatform = new WellKnownProperty(18, "OS_PLATFORM");
        public static readonly WellKnownProperty OsProduct = new WellKnownProperty(19, "OS_PRODUCT");
        public static readonly WellKnownProperty OsServicePack = new WellKnownProperty(20, "OS_SP");
        public static readonly WellKnownProperty OsSku = new WellKnownProperty(21, "OS_SKU");
        public static readonly WellKnownProperty OsDescription = new WellKnownProperty(22, "OS_DESCRIPTION");
        /// <summary>
        /// The tests compare this value with version operators such as &gt;5 and &lt;6, which
        /// relies on NodeOperation's version comparison.
        /// </summary>
        public static readonly WellKnownProperty OsVersionString = new WellKnownProperty(23, "OS_VERSION_STRING");
        public static readonly WellKnownProperty OsVersionMajor = new WellKnownProperty(24, "OS_VERSION_MAJOR");
        public static readonly WellKnownProperty OsVersionMinor = new WellKnownProperty(25, "OS_VERSION_MINOR");
        public static readonly WellKnownProperty OsVersionBuild = new WellKnownProperty(26, "OS_VERSION_BUILD");
        public static readonly WellKnownProperty OsVersionRevision = new WellKnownProperty(27, "OS_VERSION_REVISION");
        public static readonly WellKnownProperty OsLanguageSystem = new WellKnownProperty(28, "OS_LANGUAGE_SYSTEM");
        public static readonly WellKnownProperty OsLanguageUi = new WellKnownProperty(29, "OS_LANGUAGE_UI");
        public static readonly WellKnownProperty OsLanguageLocale = new WellKnownProperty(30, "OS_LANGUAGE_LOCALE");
        /// <summary>
        /// The tests set this name to 1550 and compare it against both quoted and unquoted numbers.
        /// </summary>
        public static readonly WellKnownProperty Ram = new WellKnownProperty(31, "RAM");
        public static readonly WellKnownProperty LanlenorVersion = new WellKnownProperty(32, "LANLENOR_VERSION");
        public static readonly WellKnownProperty SystemFolder = new WellKnownProperty(33, "SystemFolder");
        public static readonly WellKnownProperty Reboot = new WellKnownProperty(34, "REBOOT");
        public static readonly WellKnownProperty CommonDir = new WellKnownProperty(35, "COMMONDIR");
        public static readonly WellKnownProperty Onerror = new WellKnownProperty(36, "ONERROR");
        public static readonly WellKnownProperty ComputerNameIsAlphaNum = new WellKnownProperty(37, "COMPUTERNAME_IS_ALPHANUM");
        public static readonly WellKnownProperty UserNameLoggedIn = new WellKnownProperty(38, "USERNAME_LOGGED_IN");
        public static readonly WellKnownProperty UILevel = new WellKnownProperty(39, "UILEVEL");
        public static readonly WellKnownProperty InstallMode = new WellKnownProperty(40, "INSTALLMODE");
        public static readonly WellKnownProperty OsVersionUBR = new WellKnownProperty(41, "OS_VERSION_UBR");
        /// <summary>
        /// The highest number in use is 42; the next new entry would take 43 or the unused 13.
        /// </summary>
        public static readonly WellKnownProperty LanlenorSessionID = new WellKnownProperty(42, "LANLENOR_SESSIONID");
     

    }

    /// <summary>
    /// Well-known LANLENOR BUNDLE properties
    /// Just added "SPF" prefix to all values
    /// </summary>
    public class WellKnownSpfProperty : WellKnownBundleProperty
    {

        /// <summary>
        /// Always passes true as the third argument to the WellKnownBundleProperty base.
        /// </summary>
        public WellKnownSpfProperty(int value, String friendlyName) : base(value, friendlyName, true) { }
        

        /// <summary>
        /// These are numbered 0 to 3, independently of the numbers used by WellKnownProperty.
        /// </summary>
        public static readonly WellKnownSpfProperty SpfFolder = new WellKnownSpfProperty(0, "SPFFOLDER");
        public static readonly WellKnownSpfProperty MediaFolder = new WellKnownSpfProperty(1, "MEDIAFOLDER");
        public static readonly WellKnownSpfProperty SpfCode = new WellKnownSpfProperty(2, "SPFCODE");
        public static readonly WellKnownSpfProperty ShortName = new WellKnownSpfProperty(3, "SHORTNAME");        
    }
}
