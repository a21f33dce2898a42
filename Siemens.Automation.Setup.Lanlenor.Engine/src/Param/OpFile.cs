using System;
using Siemens.Automation.Setup.Core.Param;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    /// <summary>
    /// The OP file handed to a classic (non-MSI) setup: what to install ([DESCRIPTION]) and the answers to its
    /// dialogs ([SETUPREQUESTS]).
    /// </summary>
    public class OpFile : ConfigFile
    {
        #region constructor

        /// <summary>An empty OP file.</summary>
        public OpFile()
            : base(typeof(Definition))
        {
        }

        #endregion

        #region public methods

        /// <summary>
        /// Takes over the non-empty values of a section of another configuration file (the CLASSICOPFILE section of
        /// LANLENOR.ini or of an SPF file) into [SETUPREQUESTS], overruling the values set before.
        /// </summary>
        /// <param name="source">the configuration file to read</param>
        /// <param name="sectionName">the section to take over</param>
        public void ReadFromSection(ConfigFile source, string sectionName)
        {
            // A null source or a missing section leaves this file untouched and is not treated as
            // an error.
            if (source == null || !source.ContainsSection(sectionName))
            {
                return;
            }

            IIniSection section = source[sectionName];
            foreach (string key in section.Keys)
            {
                // A key that is listed without a value reads as null here.
                string value = section.GetValue<string>(key, null);
                // Empty values are skipped so they never blank out a value written earlier.
                // Example: LANLENOR.ini gives DestinationDrive=D, and the SPF file gives
                // DestinationDrive= with nothing after it. After both are read, D stays.
                if (!string.IsNullOrEmpty(value))
                {
                    // The target section's name comes from the Empty value of SetupRequests, which
                    // is built with "SETUPREQUESTS". Keys are copied as they stand, including keys
                    // not listed in SetupRequests. A later call wins for every key it carries a
                    // value for, so read the sections in order of rising priority.
                    WriteValue(Definition.SetupRequests.Empty.SectionName, key, value);
                }
            }
        }

        #endregion

        #region Definition

        /// <summary>
        /// The sections and values of an OP file.
        /// </summary>
        public class Definition : SectionDefinition
        {
            /// <summary>Creates a section definition.</summary>
            public Definition(int value, Type sectionType, string sectionName, bool isOptional, bool isList)
                : base(value, sectionType, sectionName, isOptional, isList)
            {
            }

            #region Sections

            /// <summary>The [DESCRIPTION] section.</summary>
            public static readonly Definition SectionDescription = new Definition(
                0, typeof(Description), Description.Empty.SectionName, false, false);
            /// <summary>The [SETUPREQUESTS] section.</summary>
            public static readonly Definition SectionSetupRequests = new Definition(
                1, typeof(SetupRequests), SetupRequests.Empty.SectionName, false, false);

            #endregion

            /// <summary>
            /// Values of the [DESCRIPTION] section: the product and its setup program.
            /// </summary>
            public class Description : SectionValueDefinition
            {
                /// <summary>Creates a value definition.</summary>
                public Description(int value, string valueName)
                    : base(value, "DESCRIPTION", valueName)
                {
                }

                /// <summary>empty value</summary>
                public static readonly Description Empty = new Description(0, "Empty");
                /// <summary>the product's title</summary>
                public static readonly Description ProductTitle = new Description(1, "ProductTitle");
                /// <summary>the setup program</summary>
                public static readonly Description SetupFile = new Description(2, "SetupFile");
                /// <summary>the setup program's parameters</summary>
                public static readonly Description SetupFileParameters = new Description(3, "SetupFileParameters");
            }

            /// <summary>
            /// Values of the [SETUPREQUESTS] section: the answers to the classic setup's dialogs.
            /// </summary>
            public class SetupRequests : SectionValueDefinition
            {
                /// <summary>Creates a value definition.</summary>
                public SetupRequests(int value, string valueName)
                    : base(value, "SETUPREQUESTS", valueName)
                {
                }

                /// <summary>empty value</summary>
                public static readonly SetupRequests Empty = new SetupRequests(0, "Empty");
                /// <summary>drive to transfer licence keys to</summary>
                public static readonly SetupRequests AuthorizationDestination = new SetupRequests(1, "AuthorizationDestination");
                /// <summary>drive to take licence keys from</summary>
                public static readonly SetupRequests AuthorizationDrive = new SetupRequests(2, "AuthorizationDrive");
                /// <summary>1 if a licence transfer is requested</summary>
                public static readonly SetupRequests AuthorizationRequested = new SetupRequests(3, "AuthorizationRequested");
                /// <summary>drive of the common files</summary>
                public static readonly SetupRequests CommonDrive = new SetupRequests(4, "CommonDrive");
                /// <summary>drive to install to</summary>
                public static readonly SetupRequests DestinationDrive = new SetupRequests(5, "DestinationDrive");
                /// <summary>path to install to (without drive)</summary>
                public static readonly SetupRequests DestinationPath = new SetupRequests(6, "DestinationPath");
                /// <summary>serial number</summary>
                public static readonly SetupRequests Id = new SetupRequests(7, "Id");
                /// <summary>the user's company</summary>
                public static readonly SetupRequests NameOfCompany = new SetupRequests(8, "NameOfCompany");
                /// <summary>the user's name</summary>
                public static readonly SetupRequests NameOfUser = new SetupRequests(9, "NameOfUser");
                /// <summary>1 to skip the operating system check</summary>
                public static readonly SetupRequests NoOSCheck = new SetupRequests(10, "NoOSCheck");
                /// <summary>letters of the languages to install</summary>
                public static readonly SetupRequests LanguagesToInstall = new SetupRequests(11, "LanguagesToInstall");
                /// <summary>the setup's language</summary>
                public static readonly SetupRequests Setuplanguage = new SetupRequests(12, "Setuplanguage");
                /// <summary>the language to start the product in</summary>
                public static readonly SetupRequests StartLanguage = new SetupRequests(13, "StartLanguage");
            }
        }

        #endregion
    }
}
