/*
 * Declares the layout of an INI file for the ConfigFile base: which sections exist, whether each
 * is optional or a list, and which named values each section holds. The nested Definition type is
 * handed to the base constructor as a type, and its static readonly fields describe a general
 * section, a results section and four product sections. Each value class pairs a number with the
 * key text used in the file and an optional flag. Its shorter constructor defaults that flag to
 * optional.
 */
using System;
using Siemens.Automation.Setup.Core.Param;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    public class SeconOpFile : ConfigFile
    {
        /// <summary>
        /// Passes the Definition type rather than an instance, so the sections are described by
        /// that type's static fields.
        /// </summary>
        public SeconOpFile()
            : base(typeof(Definition))
	    {
        }

        /// <summary>
        /// Sub class to cover section and value definitions
        /// </summary>
        public class Definition : SectionDefinition
        {
            #region Public Definitions

            public Definition(int value, Type sectionType, string sectionName, bool isOptional, bool isList)
                : base(value, sectionType, sectionName, isOptional, isList)
            {
            }

            #region Sections

            /// <summary>
            /// Section numbers run 0 to 5 in declaration order. The general section is the only
            /// required one and is not a list, the results section is optional, and each product
            /// section is optional and a list. Its name is taken from General.Empty, so it follows
            /// the text that class passes to its base.
            /// </summary>
            public static readonly Definition SectionGeneral = new Definition(
                0, typeof(General), General.Empty.SectionName, false, false); 
            public static readonly Definition SectionResults = new Definition(
                1, typeof(Results), Results.Empty.SectionName, true, false);

            /// <summary>
            /// Product sections are named literally PRODUCT1 to PRODUCT4 rather than through
            /// Product.Empty, and all four share the Product value class.
            /// </summary>
            public static readonly Definition SectionProduct1 = new Definition(
                2, typeof(Product), "PRODUCT1", true, true);
            public static readonly Definition SectionProduct2 = new Definition(
                3, typeof(Product), "PRODUCT2", true, true);
            public static readonly Definition SectionProduct3 = new Definition(
                4, typeof(Product), "PRODUCT3", true, true);
            public static readonly Definition SectionProduct4 = new Definition(
                5, typeof(Product), "PRODUCT4", true, true);

            #endregion



            /// <summary>
            /// Section value definition listing all product data
            /// </summary>
            public class Product : SectionValueDefinition
            {
                /// <summary>
                /// Every product value is filed under the PRODUCT text, and only the Empty
                /// placeholder with number 0 is declared.
                /// </summary>
                public Product(int value, string valueName)
                    : base(value, "PRODUCT", valueName)
                {
                }

                public static readonly Product Empty = new Product(
                    0, "Empty");
            }

            /// <summary>
            /// Section value definition listing all result data
            /// </summary>
            public class Results : SectionValueDefinition
            {
                /// <summary>
                /// The two-argument form chains to the three-argument one with isOptional true, so
                /// only values that pass false are required.
                /// </summary>
                public Results(int value, string valueName)
                    : this(value, valueName, true)
                {
                }

                public Results(int value, string valueName, bool isOptional)
                    : base(value, "RESULTS", valueName, isOptional)
                {
                }

                public static readonly Results Empty = new Results(
                    0, "Empty");

                /// <summary>
                /// ErrorOccured is the only results value that passes false and so is required.
                /// </summary>
                public static readonly Results ErrorOccured = new Results(
                    1, "ErrorOccured", false);

                public static readonly Results CriticalError = new Results(
                    2, "CriticalError");

                public static readonly Results CriticalErrorMessage = new Results(
                    3, "CriticalErrorMessage");

                /// <summary>
                /// The key text here is ContainCriticalFeatures, which differs from the field name.
                /// It is the string, not the field name, that names the value in the file.
                /// </summary>
                public static readonly Results ContainsCriticalFeature = new Results(
                    4, "ContainCriticalFeatures");

                public static readonly Results CriticalFeatureError = new Results(
                    5, "CriticalFeatureError");

                /// <summary>
                /// Here too the key text differs from the field name, because it ends in 1.
                /// </summary>
                public static readonly Results CriticalFeatureErrorMessage = new Results(
                    6, "CriticalFeatureErrorMessage1");

                public static readonly Results RebootRequirement = new Results(
                    7, "RebootRequirement");

                public static readonly Results MessageFullPath = new Results(
                    8, "MessageFullPath");
            }

            /// <summary>
            /// Section value definition listing all generel data
            /// </summary>
            public class General : SectionValueDefinition
            {
                public General(int value, string valueName)
                    : this(value, valueName, true)
                {
                }

                public General(int value, string valueName, bool isOptional)
                    : base(value, "GENERAL", valueName, isOptional)
                {
                }

                public static readonly General Empty = new General(
                    0, "Empty");
                /// <summary>
                /// SessionID, ResourcePath, SetupLanguage and InstallationMoment are required.
                /// LogfilePath, LanguagePackPath and SaveCurrentFirewall fall back to the optional
                /// default.
                /// </summary>
                public static readonly General SessionId = new General(
                    1, "SessionID", false);
                public static readonly General ResourcePath = new General(
                    2, "ResourcePath", false);
                public static readonly General SetupLanguage = new General(
                    3, "SetupLanguage", false);
                public static readonly General InstallationMoment = new General(
                    4, "InstallationMoment", false);
                public static readonly General LogfilePath = new General(
                    5, "LogfilePath");
                public static readonly General LanguagePackPath = new General(
                    6, "LanguagePackPath");
                public static readonly General SaveCurrentFirewall = new General(
                7, "SaveCurrentFirewall");
            }

            #endregion

        }
    }
}
