using System;
using Siemens.Automation.Setup.Core.Param;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    /// <summary>
    /// The class declares no members of its own. Everything specific to this file format lies in
    /// the three arguments given to the base constructor and in the nested Definition type.
    /// </summary>
    public class LanlenorIni : ConfigFileWithLanguages
    {
        /// <summary>
        /// The schema goes to the base as a Type, not as instances. Reading General.IniVersion here
        /// triggers General's static initialization, so General's entries exist before the base
        /// constructor runs.
        /// </summary>
        public LanlenorIni()
            : base(typeof(Definition), "1.0.0.0", Definition.General.IniVersion)
        {

        }

        /// <summary>
        /// Acts as a typed enumeration of sections. The constructor is private, so the static
        /// fields below are the only Definition instances there can be. Their numbers run from 0 to
        /// 29 with no gaps, so a new section would take 30.
        /// </summary>
        public class Definition : SectionDefinition
        {
            /// <summary>
            /// Every argument is forwarded unchanged to SectionDefinition. The value is the section
            /// number and the section is the key class. A non-null obsoleteMessage carries text
            /// saying the section was moved or is to be deleted. Each section given such text has a
            /// key class that lists only Empty.
            /// </summary>
            private Definition(int value, Type section, string sectionName, bool isOptional, bool isList,
                string obsoleteMessage)
                : base(value, section, sectionName, isOptional, isList, obsoleteMessage)
            {

            }


            /// <summary>
            /// Number 0. GENERAL and DIALOGSETUPLANGUAGE are the only two sections built with
            /// isOptional false. The name is read from General.Empty, which General constructs with
            /// the section string "GENERAL".
            /// </summary>
            public static readonly Definition SectionGeneral =
                new Definition(0, typeof(General), General.Empty.SectionName, false, false, null);

            /// <summary>
            /// Optional, and like GENERAL built with isList false. Its keys are the Uninstall
            /// entries, all of which pass "UNINSTALL" as their section string.
            /// </summary>
            public static readonly Definition SectionUninstall =
                new Definition(1, typeof(Uninstall), Uninstall.Empty.SectionName, true, false, null);


            /// <summary>
            /// The second of the two sections built with isOptional false. Its key class,
            /// DialogSetupLanguage, passes "DIALOGSETUPLANGUAGE" to its base.
            /// </summary>
            public static readonly Definition SectionDialogSetupLanguage = new Definition(2, typeof(DialogSetupLanguage),
                                                                                           DialogSetupLanguage.Empty.
                                                                                               SectionName, false, false,
                                                                                           null);

            /// <summary>
            /// Unlike every other section, its name is read from another schema,
            /// SpfFile.Definition.ClassicOpFile. The registered type is the local ClassicOpFile
            /// subclass further down, which derives from that same class. A rename of that section
            /// on the SpfFile side therefore carries over to this file.
            /// </summary>
            public static readonly Definition SectionClassicOpFile =
                new Definition(3, typeof(ClassicOpFile), SpfFile.Definition.ClassicOpFile.Empty.SectionName, true,
                               false, null);

            /// <summary>
            /// From number 4 on, most sections pass isList true. This one also carries "(moved)"
            /// obsolete text, and BundleArrangement defines no key beyond Empty.
            /// </summary>
            public static readonly Definition SectionBundleArrangement = new Definition(4, typeof(BundleArrangement),
                                                                                        BundleArrangement.Empty.
                                                                                            SectionName, true, true,
                                                                                        "(moved) Structure of visible features is now defined in the Product.xml");

            /// <summary>
            /// Starter is the only key class whose every entry beyond Empty carries an obsolete
            /// message.
            /// </summary>
            public static readonly Definition SectionStarter = new Definition(5, typeof(Starter), Starter.Empty.SectionName,
                                                                              true, true, null);


            /// <summary>
            /// Field, class and section string use three different names here:
            /// SectionEstimatedTime, Eta and "ETA". Search by the class or the string rather than
            /// the field name.
            /// </summary>
            public static readonly Definition SectionEstimatedTime = new Definition(6, typeof(Eta), Eta.Empty.SectionName,
                                                                                    true, true, null);

            /// <summary>
            /// The field and class say UninstallOrder, but the section string that class passes to
            /// its base is "DEINSTALLORDER". That is also the name the obsolete message uses.
            /// </summary>
            public static readonly Definition SectionUninstallOrder = new Definition(7, typeof(UninstallOrder),
                                                                                     UninstallOrder.Empty.SectionName,
                                                                                     true, true,
                                                                                     "(to delete) DEINSTALLORDER section is no more allowed. Order of uninstall will be calculated automatically.");

            public static readonly Definition SectionSetupReport = new Definition(8, typeof(SetupReport),
                                                                                  SetupReport.Empty.SectionName, true,
                                                                                  true, null);

            public static readonly Definition SectionLicenseFile = new Definition(9, typeof(LicenseFile),
                                                                                  LicenseFile.Empty.SectionName, true,
                                                                                  true, null);

            /// <summary>
            /// Uses exactly the same obsolete text as number 4, BUNDLEARRANGEMENT. Both point to
            /// the same replacement.
            /// </summary>
            public static readonly Definition SectionInstallProgress = new Definition(10, typeof(InstallProgress),
                                                                                      InstallProgress.Empty.SectionName,
                                                                                      true, true,
                                                                                      "(moved) Structure of visible features is now defined in the Product.xml");

            public static readonly Definition SectionTerms = new Definition(11, typeof(Terms), Terms.Empty.SectionName,
                                                                            true, true, null);

            /// <summary>
            /// Marked "(moved)". Like the other obsoleted sections, its key class InstallOrder
            /// lists only Empty.
            /// </summary>
            public static readonly Definition SectionInstallOrder = new Definition(12, typeof(InstallOrder),
                                                                                   InstallOrder.Empty.SectionName, true,
                                                                                   true,
                                                                                   "(moved) Order of installation is now defined in the Product.xml");

            public static readonly Definition SectionPlusProducts = new Definition(13, typeof(PlusProducts),
                                                                                   PlusProducts.Empty.SectionName, true,
                                                                                   true, null);

            public static readonly Definition SectionReadme = new Definition(14, typeof(Readme), Readme.Empty.SectionName,
                                                                             true, true, null);

            /// <summary>
            /// Marked "(to delete)". Its message says the install languages are now worked out from
            /// the setup packages.
            /// </summary>
            public static readonly Definition SectionDialogInstallLanguage = new Definition(15,
                                                                                            typeof(DialogInstallLanguage),
                                                                                            DialogInstallLanguage.Empty.
                                                                                                SectionName, true, true,
                                                                                            "(to delete) Product's install languages will be automatically calculated (from setup packages). This section is no more necessary");

            public static readonly Definition SectionOs = new Definition(16, typeof(Os), Os.Empty.SectionName, true,
                                                                         true, null);

            /// <summary>
            /// The obsolete text names GENERAL's MinimalSplashTime key, number 10 in General, as
            /// the place where the one remaining setting now lives.
            /// </summary>
            public static readonly Definition SectionDialogSplash = new Definition(17, typeof(DialogSplash),
                                                                                   DialogSplash.Empty.SectionName, true,
                                                                                   true,
                                                                                   "(to delete/moved) This section is no more necessary. The only parameter for defining minimum splash screen display time is now defined in the sectoin [GENERAL] -> 'MinimalSplashTime'");

            /// <summary>
            /// Carries "(moved)" text that points to INSTALLLEVEL. DialogChooseProduct lists only
            /// Empty.
            /// </summary>
            public static readonly Definition SectionDialogChooseProduct = new Definition(18, typeof(DialogChooseProduct),
                                                                                          DialogChooseProduct.Empty.
                                                                                              SectionName, true, true,
                                                                                          "(moved) Predefined combinations of features is now defined in the Product.xml (works with INSTALLLEVEL)");

            /// <summary>
            /// Obsolete with "(to delete)" text, and its key class DialogLicense lists only Empty.
            /// </summary>
            public static readonly Definition SectionDialogLicense = new Definition(19, typeof(DialogLicense),
                                                                                    DialogLicense.Empty.SectionName,
                                                                                    true, true,
                                                                                    "(to delete) This section is no more necessary.");

            /// <summary>
            /// IE, PATHS and LOGFILE, numbers 20 to 22, are optional sections built with isList
            /// false. Each has a fixed list of named keys.
            /// </summary>
            public static readonly Definition SectionIe = new Definition(20, typeof(Ie), Ie.Empty.SectionName, true, false,
                                                                         null);

            public static readonly Definition SectionPaths = new Definition(21, typeof(Paths), Paths.Empty.SectionName,
                                                                            true, false, null);

            public static readonly Definition SectionLogfile = new Definition(22, typeof(Logfile),
                                                                              Logfile.Empty.SectionName, true, false,
                                                                              null);

            /// <summary>
            /// Here too the field, type and string differ: SectionProdInfo, InstInfo and
            /// "INSTINFO".
            /// </summary>
            public static readonly Definition SectionProdInfo = new Definition(23, typeof(InstInfo),
                                                                               InstInfo.Empty.SectionName, true, true,
                                                                               null);

            public static readonly Definition SectionSkipDialog = new Definition(24, typeof(SkipDialog),
                                                                                SkipDialog.Empty.SectionName, true,
                                                                                true, null);

            /// <summary>
            /// The field says ProdInfoAutoInstall, while the class is AutoInstInfo with the string
            /// "AUTOINSTINFO".
            /// </summary>
            public static readonly Definition SectionProdInfoAutoInstall = new Definition(25, typeof(AutoInstInfo),
                                                                                          AutoInstInfo.Empty.SectionName,
                                                                                          true, true, null);

            /// <summary>
            /// The field says ProdErrorInfo, while the class is ErrorInfo with the string
            /// "ERRORINFO".
            /// </summary>
            public static readonly Definition SectionProdErrorInfo = new Definition(26, typeof(ErrorInfo),
                                                                                    ErrorInfo.Empty.SectionName, true,
                                                                                    true, null);

            /// <summary>
            /// The key class CustomProperties lists only Empty, so this section's schema names no
            /// fixed keys.
            /// </summary>
            public static readonly Definition SectionCustomProperties = new Definition(27, typeof(CustomProperties),
                                                                                       CustomProperties.Empty.
                                                                                           SectionName, true, true, null);

            public static readonly Definition SectionDialogProductSelection = new Definition(28,
                                                                                             typeof(
                                                                                                 DialogProductSelection),
                                                                                             DialogProductSelection.
                                                                                                 Empty.SectionName, true,
                                                                                             true, null);



            /// <summary>
            /// The highest section number, 29.
            /// </summary>
            public static readonly Definition SectionDialogOverview = new Definition(29, typeof(DialogOverview),
                                                                                       DialogOverview.
                                                                                           Empty.SectionName, true,
                                                                                       true, null);
            /// <summary>
            /// All the key classes below share one pattern. A private constructor fixes the section
            /// string, so only the static fields inside the class can be keys of that section. Each
            /// class except ClassicOpFile defines Empty with number 0, and Definition reads the
            /// section name from it.
            /// </summary>
            public class DialogChooseProduct : SectionValueDefinition
            {
                private DialogChooseProduct(int value, string valueName)
                    : base(value, "DIALOGCHOOSEPRODUCT", valueName)
                {

                }

                /// <summary>
                /// The only entry of DIALOGCHOOSEPRODUCT. It gives the section entry a SectionName
                /// to read.
                /// </summary>
                public static readonly DialogChooseProduct Empty = new DialogChooseProduct(0,"Empty");

            }


            /// <summary>
            /// Backs the obsoleted section number 15. It holds nothing but Empty.
            /// </summary>
            public class DialogInstallLanguage : SectionValueDefinition
            {
                private DialogInstallLanguage(int value, string valueName)
                    : base(value, "DIALOGINSTALLLANGUAGE", valueName)
                {

                }

                public static readonly DialogInstallLanguage Empty = new DialogInstallLanguage(0, "Empty");
            }

            /// <summary>
            /// Backs the obsoleted section number 17. Its single entry is Empty.
            /// </summary>
            public class DialogSplash : SectionValueDefinition
            {
                private DialogSplash(int value, string valueName)
                    : base(value, "DIALOGSPLASH", valueName)
                {

                }
                public static readonly DialogSplash Empty = new DialogSplash(0, "Empty");
            }

            /// <summary>
            /// Backs the obsoleted section number 19. Empty is its single entry.
            /// </summary>
            public class DialogLicense : SectionValueDefinition
            {
                private DialogLicense(int value, string valueName)
                    : base(value, "DIALOGLICENSE", valueName)
                {

                }
                public static readonly DialogLicense Empty = new DialogLicense(0, "Empty");
            }
            /// <summary>
            /// Keys of the optional LOGFILE section, numbered 0 to 5.
            /// </summary>
            public class Logfile : SectionValueDefinition
            {
                /// <summary>
                /// Chains to the four-argument form with isOptional true and no obsolete text.
                /// Every LOGFILE key built this way is therefore explicitly optional, whereas most
                /// other classes leave those values to the base's three-argument constructor.
                /// </summary>
                private Logfile(int value, string valueName)
                    : this(value, valueName, true, null)
                {
                    
                }

                private Logfile(int value, string valueName, bool isOptional, string obsoleteMessage)
                    : base(value, "LOGFILE", valueName, isOptional, obsoleteMessage)
                {
                    
                }

                public static readonly Logfile Empty = new Logfile(0, "Empty");
                /// <summary>
                /// OEMLogFile is the one LOGFILE key that uses the long form directly, in order to
                /// attach "(to delete)" text.
                /// </summary>
                public static readonly Logfile OEMLogFile = new Logfile(1, "OEMLogFile", true, "(to delete) This parameter is no more allowed");
                public static readonly Logfile OEMLogPath = new Logfile(2, "OEMLogPath");
                public static readonly Logfile FileCount = new Logfile(3, "FileCount");
                public static readonly Logfile Level = new Logfile(4, "Level");
                public static readonly Logfile Name = new Logfile(5, "Name");
            }


            /// <summary>
            /// Keys of the optional IE section, numbered 0 to 3. All of them use the short
            /// constructor.
            /// </summary>
            public class Ie : SectionValueDefinition
            {
                private Ie(int value, string valueName)
                    : base(value, "IE", valueName)
                {

                }

                public static readonly Ie Empty = new Ie(0, "Empty");
                public static readonly Ie Check = new Ie(1, "Check");
                public static readonly Ie MinVersion = new Ie(2, "MinVersion");
                public static readonly Ie OnlyWarning = new Ie(3, "OnlyWarning");
            }

            /// <summary>
            /// Keys of the optional PATHS section, numbered 0 to 3, with no optional flag or
            /// obsolete text given.
            /// </summary>
            public class Paths : SectionValueDefinition
            {
                private Paths(int value, string valueName)
                    : base(value, "PATHS", valueName)
                {

                }

                public static readonly Paths Empty = new Paths(0, "Empty");
                public static readonly Paths Bundle = new Paths(1, "Bundle");
                public static readonly Paths InstDirMax = new Paths(2, "InstDirMax");
                public static readonly Paths InstDirVisible = new Paths(3, "InstDirVisible");
            }

            /// <summary>
            /// TERMS defines no key beyond Empty.
            /// </summary>
            public class Terms : SectionValueDefinition
            {
                private Terms(int value, string valueName)
                    : base(value, "TERMS", valueName)
                {

                }

                public static readonly Terms Empty = new Terms(0,"Empty");
            }

            /// <summary>
            /// OS defines no key beyond Empty.
            /// </summary>
            public class Os : SectionValueDefinition
            {
                private Os(int value, string valueName)
                    : base(value, "OS", valueName)
                {

                }

                public static readonly Os Empty = new Os(0, "Empty");
            }

            public class Readme : SectionValueDefinition
            {
                private Readme(int value, string valueName)
                    : base(value, "README", valueName)
                {

                }

                public static readonly Readme Empty = new Readme(0, "Empty");
            }

            public class InstInfo : SectionValueDefinition
            {
                private InstInfo(int value, string valueName)
                    : base(value, "INSTINFO", valueName)
                {

                }

                public static readonly InstInfo Empty = new InstInfo(0, "Empty");
            }

            public class AutoInstInfo : SectionValueDefinition
            {
                private AutoInstInfo(int value, string valueName)
                    : base(value, "AUTOINSTINFO", valueName)
                {

                }

                public static readonly AutoInstInfo Empty = new AutoInstInfo(0, "Empty");
            }



            public class ErrorInfo : SectionValueDefinition
            {
                private ErrorInfo(int value, string valueName)
                    : base(value, "ERRORINFO", valueName)
                {

                }

                public static readonly ErrorInfo Empty = new ErrorInfo(0, "Empty");
            }

            public class PlusProducts : SectionValueDefinition
            {
                private PlusProducts(int value, string valueName)
                    : base(value, "PLUSPRODUCTS", valueName)
                {

                }

                public static readonly PlusProducts Empty = new PlusProducts(0, "Empty");
            }

            public class InstallOrder : SectionValueDefinition
            {
                private InstallOrder(int value, string valueName)
                    : base(value, "INSTALLORDER", valueName)
                {

                }

                public static readonly InstallOrder Empty = new InstallOrder(0, "Empty");
            }

            public class SkipDialog : SectionValueDefinition
            {
                private SkipDialog(int value, string valueName)
                    : base(value, "SKIPDIALOG", valueName)
                {

                }

                public static readonly SkipDialog Empty = new SkipDialog(0, "Empty");
            }

            public class LicenseFile : SectionValueDefinition
            {
                private LicenseFile(int value, string valueName)
                    : base(value, "LICENSEFILE", valueName)
                {

                }

                public static readonly LicenseFile Empty = new LicenseFile(0, "Empty");
            }

            public class SetupReport : SectionValueDefinition
            {
                private SetupReport(int value, string valueName)
                    : base(value, "SETUPREPORT", valueName)
                {

                }

                public static readonly SetupReport Empty = new SetupReport(0, "Empty");
            }

            /// <summary>
            /// Eta is the class behind the ETA section, number 6 above.
            /// </summary>
            public class Eta : SectionValueDefinition
            {
                private Eta(int value, string valueName)
                    : base(value, "ETA", valueName)
                {

                }

                public static readonly Eta Empty = new Eta(0, "Empty");

                public static readonly Eta MaxInstallTime = new Eta(0, "MaxInstallTime");
            }

            public class InstallProgress : SectionValueDefinition
            {
                private InstallProgress(int value, string valueName)
                    : base(value, "INSTALLPROGRESS", valueName)
                {

                }

                public static readonly InstallProgress Empty = new InstallProgress(0, "Empty");
            }

            public class UninstallOrder : SectionValueDefinition
            {
                private UninstallOrder(int value, string valueName)
                    : base(value, "DEINSTALLORDER", valueName)
                {

                }

                public static readonly UninstallOrder Empty = new UninstallOrder(0, "Empty");
            }

            /// <summary>
            /// STARTER has two constructors. The short one is used only by Empty; the long one is
            /// used by the three obsolete keys.
            /// </summary>
            public class Starter : SectionValueDefinition
            {
                private Starter(int value, string valueName)
                    : base(value, "STARTER", valueName)
                {

                }

                /// <summary>
                /// Passes isOptional and obsoleteMessage to the base. Each of the three keys below
                /// sets isOptional true and gives the same message.
                /// </summary>
                private Starter(int value, string valueName, bool isOptional, string obsoleteMessage)
                    : base(value, "STARTER", valueName, isOptional, obsoleteMessage)
                {

                }

                public static readonly Starter Empty = new Starter(0, "Empty");


                /// <summary>
                /// CopyFile is optional and obsolete, so its presence in the file matches a known
                /// key that carries a deprecation text.
                /// </summary>
                public static readonly Starter CopyFile =
                    new Starter(1, "CopyFile", true, "This parameter is no more necessary in the LANLENOR.ini");

                public static readonly Starter Lanlenor =
                    new Starter(2, "LANLENOR", true, "This parameter is no more necessary in the LANLENOR.ini");

                public static readonly Starter LANLENORStarter =
                    new Starter(2, "LANLENORStarter", true, "This parameter is no more necessary in the LANLENOR.ini");

            }

            public class BundleArrangement : SectionValueDefinition
            {
                private BundleArrangement(int value, string valueName)
                    : base(value, "BUNDLEARRANGEMENT", valueName)
                {

                }

                public static readonly BundleArrangement Empty = new BundleArrangement(0, "Empty");
            }

            /// <summary>
            /// GENERAL's keys run from 0 to 22 with no gaps. Only FrameLicense and EditionSpfCode
            /// use the long constructor, and both are optional with "(to delete)" text.
            /// </summary>
            public class General : SectionValueDefinition
            {
                /// <summary>
                /// The short form leaves the optional flag and obsolete text to the base's
                /// three-argument constructor.
                /// </summary>
                private General(int intValue, string valueName)
                    : base(intValue, "GENERAL", valueName)
                {

                }
                /// <summary>
                /// Used only by FrameLicense and EditionSpfCode.
                /// </summary>
                private General(int intValue, string valueName, bool isOptional, string obsoleteMessage)
                    : base(intValue, "GENERAL", valueName, isOptional, obsoleteMessage)
                {

                }

                public static readonly General Empty = new General(0, "Empty");

                public static readonly General BundleRelease = new General(1, "BundleRelease");

                public static readonly General BundleTitle = new General(2, "BundleTitle");

                public static readonly General BundleTitleShort = new General(3, "BundleTitleShort");

                public static readonly General CheckAdmin = new General(4, "CheckAdmin");

                public static readonly General IniVersion = new General(5, "IniVersion");

                public static readonly General KMVersion = new General(6, "KMVersion");

                public static readonly General AvoidEmptyCompSetup = new General(7, "AvoidEmptyCompSetup");

                public static readonly General SetupTimeout = new General(8, "SetupTimeout");

                public static readonly General NoSelectionBundle = new General(9, "NoSelectionBundle");

                /// <summary>
                /// The DIALOGSPLASH obsolete message points here as the replacement setting.
                /// </summary>
                public static readonly General MinimalSplashTime = new General(10, "MinimalSplashTime");

                /// <summary>
                /// The key name string is "Framelicense" with a lower-case l, while the field is
                /// FrameLicense. Code must look the key up by the string, not by the field name.
                /// </summary>
                public static readonly General FrameLicense =
                    new General(11, "Framelicense", true, "(to delete) This parameter is no more necessary with current version of Installer Assistant");

                /// <summary>
                /// The key string is "EditionSPFCode" in capitals, while the field is
                /// EditionSpfCode.
                /// </summary>
                public static readonly General EditionSpfCode =
                    new General(12, "EditionSPFCode", true, "(to delete) This parameter is no more necessary with current version of Installer Assistant");

                /// <summary>
                /// A key with the same name also exists in DIALOGPRODUCTSELECTION. The two are
                /// separate objects with different section strings and numbers: 13 here, 2 there.
                /// </summary>
                public static readonly General MinimalTypicalEnabled = new General(13, "MinimalTypicalEnabled");

                public static readonly General MandatorySepro = new General(14, "MandatorySepro");

                public static readonly General BundleFamily = new General(15, "BundleFamily");

                public static readonly General AllowModify = new General(16, "AllowModify");

                public static readonly General Copyright = new General(17, "Copyright");

                public static readonly General DiskSpaceReservedMB = new General(18, "DiskSpaceReservedMB");

                public static readonly General DisableCheckForUpdates = new General(19, "DisableCheckForUpdates");

                public static readonly General BundleTitleShortFormatted = new General(20, "BundleTitleShortFormatted");

                public static readonly General InvalidAddOnFormSignatureError = new General(21,"InvalidAddonFormSignatureAction");

                public static readonly General AllowRepair = new General(22, "AllowRepair");
            }


            /// <summary>
            /// Keys of the optional UNINSTALL section, numbered 0 to 10.
            /// </summary>
            public class Uninstall : SectionValueDefinition
            {
                /// <summary>
                /// Used by DisplayName and CopyTo to set the optional flag and obsolete text
                /// explicitly.
                /// </summary>
                private Uninstall(int intValue, String valueName, bool isOptional, string obsoleteMessage)
                    : base(intValue, "UNINSTALL", valueName, isOptional, obsoleteMessage)
                {

                }

                /// <summary>
                /// Used by all the other keys, including Empty. It passes only the number, the
                /// section string and the name.
                /// </summary>
                private Uninstall(int intValue, String valueName)
                    : base(intValue, "UNINSTALL", valueName)
                {
                    
                }

                public static readonly Uninstall Empty = new Uninstall(0, "Empty");

                /// <summary>
                /// Uses the long form only to pass isOptional false with no obsolete text. That
                /// makes DisplayName the one UNINSTALL key whose required status is set by explicit
                /// arguments.
                /// </summary>
                public static readonly Uninstall DisplayName = new Uninstall(1, "DisplayName",false,null);

                public static readonly Uninstall DisplayVersion = new Uninstall(2, "DisplayVersion");

                public static readonly Uninstall Publisher = new Uninstall(3, "Publisher");

                public static readonly Uninstall URLInfoAbout = new Uninstall(4, "URLInfoAbout");

                public static readonly Uninstall URLUpdateInfo = new Uninstall(5, "URLUpdateInfo");

                /// <summary>
                /// Optional and obsolete. Its message names the CommonFilesSubDir entry, number 10
                /// below, as the replacement.
                /// </summary>
                public static readonly Uninstall CopyTo =
                    new Uninstall(6, "CopyTo", true,
                                  "This parameter is obsolete. Use 'CommonFilesSubDir' instead of CopyTo");

                public static readonly Uninstall HelpLink = new Uninstall(7, "HelpLink");

                public static readonly Uninstall HelpTelephone = new Uninstall(8, "HelpTelephone");

                public static readonly Uninstall Readme = new Uninstall(9, "Readme");

                public static readonly Uninstall CommonFilesSubDir = new Uninstall(10, "CommonFileSubDir");
            }

            /// <summary>
            /// Keys of DIALOGSETUPLANGUAGE, one of the two sections created with isOptional false.
            /// </summary>
            public class DialogSetupLanguage : SectionValueDefinition
            {
                private DialogSetupLanguage(int intValue, String valueName)
                    : base(intValue, "DIALOGSETUPLANGUAGE", valueName)
                {
                    
                }

                private DialogSetupLanguage(int intValue, String valueName, bool isOptional, string obsoleteMessage)
                    : base(intValue, "DIALOGSETUPLANGUAGE", valueName, isOptional, obsoleteMessage)
                {

                }

                public static readonly DialogSetupLanguage Empty = new DialogSetupLanguage(0,"Empty");

                public static readonly DialogSetupLanguage OrderSetupLanguage = new DialogSetupLanguage(1, "OrderSetupLanguage");

                /// <summary>
                /// DefaultLanguage is optional and carries "(to delete)" text. OrderSetupLanguage,
                /// by contrast, uses the short form.
                /// </summary>
                public static readonly DialogSetupLanguage DefaultLanguage =
                    new DialogSetupLanguage(2, "DefaultLanguage", true, "(to delete) This parameter is no more necessary with current version of Installer Assistant");
            }

            /// <summary>
            /// Keys of DIALOGPRODUCTSELECTION, numbered 0 to 2.
            /// </summary>
            public class DialogProductSelection : SectionValueDefinition
            {
                private DialogProductSelection(int intValue, String valueName)
                    : base(intValue, "DIALOGPRODUCTSELECTION", valueName)
                {

                }

                private DialogProductSelection(int intValue, String valueName, bool isOptional, string obsoleteMessage)
                    : base(intValue, "DIALOGPRODUCTSELECTION", valueName, isOptional, obsoleteMessage)
                {

                }

                public static readonly DialogProductSelection Empty = new DialogProductSelection(0, "Empty");

                public static readonly DialogProductSelection ShowCreateDesktopIconCheckbox = new DialogProductSelection(1, "ShowCreateDesktopIconCheckbox");

                /// <summary>
                /// Has the same key name as GENERAL's number 13 but is a separate object with the
                /// section string "DIALOGPRODUCTSELECTION".
                /// </summary>
                public static readonly DialogProductSelection MinimalTypicalEnabled = new DialogProductSelection(2, "MinimalTypicalEnabled");
            }

            /// <summary>
            /// Keys of DIALOGOVERVIEW. The section is number 29, and ShowProductLanguages is its
            /// only key besides Empty.
            /// </summary>
            public class DialogOverview : SectionValueDefinition
            {
                private DialogOverview(int intValue, String valueName)
                    : base(intValue, "DIALOGOVERVIEW", valueName)
                {

                }

                private DialogOverview(int intValue, String valueName, bool isOptional, string obsoleteMessage)
                    : base(intValue, "DIALOGOVERVIEW", valueName, isOptional, obsoleteMessage)
                {

                }

                public static readonly DialogOverview Empty = new DialogOverview(0, "Empty");

                public static readonly DialogOverview ShowProductLanguages = new DialogOverview(1, "ShowProductLanguages");
            }


            /// <summary>
            /// A local subclass that lets section number 3 register a type nested here, while the
            /// section name and keys stay with SpfFile.Definition.ClassicOpFile. It declares no
            /// entries of its own, and Definition reads Empty from the SpfFile class.
            /// </summary>
            public class ClassicOpFile : SpfFile.Definition.ClassicOpFile
            {
                /// <summary>
                /// Public, unlike the private constructors of the sibling classes. No section
                /// string is passed here, only the number and the key name.
                /// </summary>
                public ClassicOpFile(int intValue, string valueName)
                    : base(intValue, valueName)
                {
                    
                }
            }


            /// <summary>
            /// Keys of CUSTOMPROPERTIES, number 27 above.
            /// </summary>
            public class CustomProperties : SectionValueDefinition
            {
                private CustomProperties(int value, string valueName)
                    : base(value, "CUSTOMPROPERTIES", valueName)
                {

                }

                /// <summary>
                /// The only entry, so the schema names no fixed keys for this section.
                /// </summary>
                public static readonly CustomProperties Empty = new CustomProperties(0, "Empty");


            }

        }
    }
}
