// Stand-in for Siemens.Automation.Setup.Core.Param.VersionIni of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core.Param
{
    /// <summary>
    /// The <c>version.ini</c> beside a setup package: section [Identification] names the package
    /// (RegKey, NameDispl, SetupClass, Release, ProductCode, UpgradeCode, MsiFile, Setup64).
    /// </summary>
    public class VersionIni : ConfigFile
    {
        #region nested class Definition
        /// <summary>Sections and keys of a version.ini.</summary>
        public class Definition : SectionDefinition
        {
            private Definition(int value, Type section, string sectionName, bool isOptional, bool isList)
                : base(value, section, sectionName, isOptional, isList)
            {
            }

            /// <summary>[Identification]; optional, so that a foreign version.ini loads and is recognized as such.</summary>
            public static readonly Definition SectionIdentification =
                new Definition(0, typeof(Identification), Identification.Empty.SectionName, true, false);

            /// <summary>Keys of [Identification].</summary>
            public class Identification : SectionValueDefinition
            {
                private Identification(int value, string valueName)
                    : base(value, "Identification", valueName)
                {
                }

                /// <summary>empty value</summary>
                public static readonly Identification Empty = new Identification(0, "Empty");
                /// <summary>Display name of the package.</summary>
                public static readonly Identification NameDispl = new Identification(1, "NameDispl");
                /// <summary>Registry key name (short name) of the package.</summary>
                public static readonly Identification RegKey = new Identification(2, "RegKey");
                /// <summary>Setup class: PRODUCT, COMPONENT, EDITION_CLIENT, EDITION_MAIN, GLOBAL, LANGPACK, PATCH_HOTFIX, PATCH_SERVICEPACK.</summary>
                public static readonly Identification SetupClass = new Identification(3, "SetupClass");
                /// <summary>Release (version) of the package.</summary>
                public static readonly Identification Release = new Identification(4, "Release");
                /// <summary>MSI product code.</summary>
                public static readonly Identification ProductCode = new Identification(5, "ProductCode");
                /// <summary>MSI upgrade code.</summary>
                public static readonly Identification UpgradeCode = new Identification(6, "UpgradeCode");
                /// <summary>The .msi file, relative to the media directory.</summary>
                public static readonly Identification MsiFile = new Identification(7, "MsiFile");
                /// <summary>True for a 64-bit setup.</summary>
                public static readonly Identification Setup64 = new Identification(8, "Setup64");
            }
        }
        #endregion

        #region constructors
        /// <summary>An empty version.ini; fill it with <see cref="IniFile.LoadFile"/>.</summary>
        public VersionIni()
            : base(typeof(Definition))
        {
        }
        #endregion

        #region public properties
        /// <summary>[Identification] RegKey; empty if missing.</summary>
        public string RegKey
        {
            get { return ReadSectionValue(Definition.Identification.RegKey, string.Empty); }
        }

        /// <summary>[Identification] SetupClass; empty if missing.</summary>
        public string SetupClass
        {
            get { return ReadSectionValue(Definition.Identification.SetupClass, string.Empty); }
        }

        /// <summary>[Identification] NameDispl; empty if missing.</summary>
        public string NameDispl
        {
            get { return ReadSectionValue(Definition.Identification.NameDispl, string.Empty); }
        }
        #endregion

        #region public methods
        /// <summary>True if the file is a Siemens setup's version.ini: [Identification] names RegKey and SetupClass.</summary>
        public bool IsSiemensVersionIni()
        {
            return !string.IsNullOrEmpty(RegKey) && !string.IsNullOrEmpty(SetupClass);
        }
        #endregion
    }
}
