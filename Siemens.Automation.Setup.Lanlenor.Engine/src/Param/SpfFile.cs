using System;
using System.IO;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
	/// <summary>
	/// Represents spf setup definition file in the media
	/// </summary>
	[System.Diagnostics.DebuggerDisplayAttribute("{ToString()}")]
	public class SpfFile : ConfigFileWithLanguages
	{
		/// <summary>Descents from ISectionsDefinition which is defined for this class</summary>
		public class Definition : SectionDefinition
		{
			/// <summary>
			/// Private, so the set of sections is exactly the static fields below. The arguments
			/// are the value, the section type, the section name, whether the section is optional,
			/// whether it is a list, and an obsolete message. The values run from 0 to 13, so a new
			/// section would take 14.
			/// </summary>
			private Definition(int value, Type section, string sectionName, bool isOptional, bool isList, string obsoleteMessage)
				: base(value, section, sectionName, isOptional, isList, obsoleteMessage) { }

			/* general sections */

			/// <summary>The only 'required' section</summary>
			public static readonly Definition SectionGeneral            = new Definition(0,  typeof(General),            General.Empty.SectionName,            false, false, null);
			/// <summary>Optional, may be null</summary>
			public static readonly Definition SectionMsi                = new Definition(1,  typeof(Msi),                Msi.Empty.SectionName,                true,  false, null);
			/// <summary>Optional, may be null</summary>
			public static readonly Definition SectionDefaultPath        = new Definition(2,  typeof(DefaultPath),        DefaultPath.Empty.SectionName,        true,  false, null);
			/// <summary>Optional, may be null</summary>
			public static readonly Definition SectionLicense            = new Definition(3,  typeof(License),            License.Empty.SectionName,            true,  true,  null);
			/// <summary>Optional, may be null</summary>
			public static readonly Definition SectionVersions           = new Definition(4,  typeof(Versions),           Versions.Empty.SectionName,           true,  true,  null);
			/// <summary>Optional, may be null</summary>
			public static readonly Definition SectionClassicUninstall   = new Definition(5,  typeof(ClassicUninstall),   ClassicUninstall.Empty.SectionName,   true,  true,  null);
			/// <summary>Optional, may be null</summary>
			public static readonly Definition SectionClassicOpFile      = new Definition(6,  typeof(ClassicOpFile),      ClassicOpFile.Empty.SectionName,      true,  false, null);

			/* obsolete sections */
			/// <summary>Optional, may be null</summary>
			public static readonly Definition SectionClassicUninstallOld= new Definition(7, typeof(ClassicUninstallOld), ClassicUninstallOld.Empty.SectionName, true,  true,
				"(to rename) This section was renamed due to non-existent DEnglish word 'DEINSTALL' in 'UNINSTALL'");
			/// <summary>Optional, may be null</summary>
			public static readonly Definition SectionDiskSpace          = new Definition(8,  typeof(DiskSpace),          DiskSpace.Empty.SectionName,          true,  true,  null);

			/// <summary>Optional, may be null; This section is DEPRECATED and not supported anymore</summary>
			public static readonly Definition SectionDialogChooseProduct = new Definition(9,  typeof(DialogChooseProduct), DialogChooseProduct.Empty.SectionName, true, true,
				"(to delete) This seciton is no more necessary because of changed behavior of the product's target path");

			/// <summary>Optional, may be null; This section is DEPRECATED and not supported anymore</summary>
			public static readonly Definition SectionDialog             = new Definition(10, typeof(Dialog),             Dialog.Empty.SectionName,             true, true,
				"(to delete) This seciton is no more necessary because of changed behavior of the product's target path");

			/// <summary>Optional, may be null; This section is DEPRECATED by the Product.xml component properties</summary>
			public static readonly Definition SectionProperties         = new Definition(11, typeof(Properties),         Properties.Empty.SectionName,         true, true,
				"(to delete/moved) The properties of particular product's feature will be now defined in Product.xml");
			/// <summary>Optional, may be null; This section is DEPRECATED by the Product.xml component dependencies</summary>
			public static readonly Definition SectionDependencies       = new Definition(12, typeof(Dependencies),       Dependencies.Empty.SectionName,       true, true,
				"(to delete/moved) The dependencies of particular product's feature will be now defined in Product.xml");

			/// <summary>Optional, may be null; section to install the SeCon tool which upgrades an update installation</summary>
			public static readonly Definition SectionSeCon       = new Definition(13, typeof(SeCon),       SeCon.Empty.SectionName,       true, true, null);

			/// <summary>
			/// SeCon section; for installation of and update support for SeCon
			/// </summary>
			public class SeCon : SectionValueDefinition
			{
				/// <summary>
				/// SeconProduct.Initialize reads the SECON section through the FriendlyName of
				/// these values.
				/// </summary>
				public SeCon(int value, string valueName)
					: base(value, "SECON", valueName) { }
				/// <summary>
				/// Used only for its SectionName, to find and fetch the section in
				/// SpfFile.SeconProduct.
				/// </summary>
				public static readonly SeCon Empty          = new SeCon(0, "Empty");
				/// <summary>
				/// Parsed as a property by SeconProduct; an empty value is ignored.
				/// </summary>
				public static readonly SeCon InstallDir     = new SeCon(1, "InstallDir");
				/// <summary>
				/// Read as a plain string, with no property parsing.
				/// </summary>
				public static readonly SeCon Anchor         = new SeCon(2, "Anchor");
				public static readonly SeCon CommonDir      = new SeCon(3, "CommonDir");
				/// <summary>
				/// Read as a plain string. It is written straight to the field, so the set-once
				/// setter is not involved.
				/// </summary>
				public static readonly SeCon UpgradeCode    = new SeCon(4, "UpgradeCode");
				/// <summary>
				/// Defaults to false when absent.
				/// </summary>
				public static readonly SeCon Supports64Bit  = new SeCon(5, "Supports64Bit");
				/// <summary>
				/// When absent, SeconProduct keeps its initial 20, and GetValue falls back to 20 as
				/// well.
				/// </summary>
				public static readonly SeCon Timeout        = new SeCon(6, "Timeout");
			}
			
			/// <summary>
			/// General section
			/// </summary>
			public class General : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public General(int intValue, string valueName)
					: base(intValue, "GENERAL", valueName) { }

				/// <summary>empty value</summary>
				public static readonly General Empty            = new General(0,    "Empty");
				/// <summary>SPF value</summary>
				public static readonly General SetupType        = new General(1,    "SetupType");
				/// <summary>SPF value</summary>
				public static readonly General SetupShortName   = new General(2,    "SetupShortName");
				/// <summary>SPF value</summary>
				public static readonly General SpfCode          = new General(3,    "SPFCode");
				/// <summary>SPF value</summary>
				public static readonly General SpfVersion       = new General(4,    "SPFVersion");
				/// <summary>SPF value</summary>
				public static readonly General NeedOpFile       = new General(5,    "NeedOPFile");
				/// <summary>SPF value</summary>
				public static readonly General SetupTimeout     = new General(6,    "SetupTimeout");
				/// <summary>SPF value</summary>
				public static readonly General ProductType      = new General(7,    "ProductType");
				/// <summary>SPF value</summary>
				public static readonly General CanChangeLanguage= new General(8,    "CanChangeLanguage");
				/// <summary>SPF value</summary>
				public static readonly General Condition        = new General(9,    "Condition");
				/// <summary>SPF value</summary>
				public static readonly General CopyToPackageCache= new General(10,  "CopyToPackageCache");
			}

			/// <summary>
			/// MSI section (optional)
			/// </summary>
			public class Msi : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public Msi(int intValue, string valueName)
					: base(intValue, "MSI", valueName) { }

				/// <summary>empty value</summary>
				public static readonly Msi Empty = new Msi(0, "Empty");
				/// <summary>SPF value</summary>
				public static readonly Msi MsiFile = new Msi(1, "MSIFile");
				/// <summary>SPF value</summary>
				public static readonly Msi InstallPatchSeparately = new Msi(2, "InstallPatchSeparately");
			}

			/// <summary>
			/// DefaultPath section (optional)
			/// </summary>
			public class DefaultPath : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public DefaultPath(int intValue, string valueName)
					: base(intValue, "DEFAULTPATH", valueName) { }

				/// <summary>empty value</summary>
				public static readonly DefaultPath Empty                 = new DefaultPath(0, "Empty");
				/// <summary>SPF value</summary>
				public static readonly DefaultPath DefaultPathValue      = new DefaultPath(1, "DefaultPath");
				/// <summary>SPF value</summary>
				public static readonly DefaultPath DefaultPathRegPath    = new DefaultPath(2, "DefaultPathRegPath");
				/// <summary>SPF value</summary>
				public static readonly DefaultPath DefaultPathRegCriterium= new DefaultPath(3, "DefaultPathRegCriterium");
			}

			/// <summary>
			/// License section (optional, value is important)
			/// </summary>
			public class License : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public License(int intValue, string valueName)
					: base(intValue, "LICENSE", valueName) { }

				/// <summary>empty value</summary>
				public static readonly License Empty = new License(0, "Empty");
			}

			/// <summary>
			/// Versions section (optional)
			/// </summary>
			public class Versions : SectionValueDefinition
			{
				/// <summary>
				/// These numbers are not the numeric values of RegistryValueKind, where String is
				/// 1, DWord 4 and QWord 11. A conversion has to map by name or case, not by cast,
				/// and 2 is not assigned here.
				/// </summary>
				public enum eRegValueType
				{
					/// <summary>Corresponds to the RegistryValueKind.String type</summary>
					REG_SZ = 0,
					/// <summary>Corresponds to the RegistryValueKind.DWord type</summary>
					REG_DWORD = 1,
					/// <summary>Corresponds to the RegistryValueKind.QWord type</summary>
					REG_QWORD = 3
				};

				/// <summary>Constructor</summary>
				public Versions(int intValue, string valueName)
					: base(intValue, "VERSIONS", valueName) { }

				/// <summary>empty value</summary>
				public static readonly Versions Empty                   = new Versions(0, "Empty");
				/// <summary>SPF value</summary>
				public static readonly Versions Build                   = new Versions(1, "Build");
				/// <summary>SPF value</summary>
				public static readonly Versions Action                  = new Versions(2, "Action");
				/// <summary>SPF value</summary>
				public static readonly Versions Condition               = new Versions(3, "Condition");
				/// <summary>SPF value</summary>
				public static readonly Versions Parameter               = new Versions(4, "Parameter");
				/// <summary>SPF value</summary>
				public static readonly Versions FileFolderRegKey        = new Versions(5, "FileFolderRegKey");
				/// <summary>SPF value</summary>
				public static readonly Versions RegKey                  = new Versions(6, "RegKey");
				/// <summary>SPF value</summary>
				public static readonly Versions CompareAllBuildNumbers  = new Versions(7, "CompareAllBuildNumbers");
				/// <summary>SPF value</summary>
				public static readonly Versions ActionMaxCount          = new Versions(8, "ActionMaxCount");
				/// <summary>SPF value</summary>
				public static readonly Versions FileKey                 = new Versions(9, "FileKey");
				/// <summary>SPF value</summary>
				public static readonly Versions RegValueType            = new Versions(10, "RegValueType");
			}

			/// <summary>
			/// DiskSpace section (optional)
			/// </summary>
			public class DiskSpace : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public DiskSpace(int intValue, string valueName)
					: base(intValue, "DISKSPACE", valueName) { }

				/// <summary>empty value</summary>
				public static readonly DiskSpace Empty      = new DiskSpace(0, "Empty");
				/// <summary>SPF value</summary>
				public static readonly DiskSpace System     = new DiskSpace(1, "System");
				/// <summary>SPF value</summary>
				public static readonly DiskSpace Program    = new DiskSpace(2, "Program");
				/// <summary>SPF value</summary>
				public static readonly DiskSpace Temp       = new DiskSpace(3, "Temp");
			}

			/// <summary>
			/// DialogChooseProduct section (optional)
			/// </summary>
			public class DialogChooseProduct : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public DialogChooseProduct(int intValue, string valueName)
					: base(intValue, "DIALOGCHOOSEPRODUCT", valueName) { }

				/// <summary>empty value</summary>
				public static readonly DialogChooseProduct Empty = new DialogChooseProduct(0, "Empty");
			}

			/// <summary>
			/// Properties section (optional)
			/// </summary>
			public class Properties : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public Properties(int intValue, string valueName)
					: base(intValue, "PROPERTIES", valueName) { }

				/// <summary>empty value</summary>
				public static readonly Properties Empty = new Properties(0, "Empty");
			}

			/// <summary>
			/// Dependencies section (optional)
			/// </summary>
			public class Dependencies : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public Dependencies(int intValue, string valueName)
					: base(intValue, "DEPENDENCIES", valueName) { }

				/// <summary>empty value</summary>
				public static readonly Dependencies Empty = new Dependencies(0, "Empty");
			}

			/// <summary>
			/// Dialog section (optional)
			/// </summary>
			public class Dialog : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public Dialog(int intValue, string valueName)
					: base(intValue, "DIALOG", valueName) { }

				/// <summary>empty value</summary>
				public static readonly Dialog Empty = new Dialog(0, "Empty");
			}

			/// <summary>
			/// Obsolete:
			/// ClassicUninstall section (optional)
			/// </summary>
			public class ClassicUninstallOld : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public ClassicUninstallOld(int intValue, string valueName)
					: base(intValue, "CLASSICDEINSTALL", valueName) { }

				/// <summary>empty value</summary>
				public static readonly ClassicUninstallOld Empty = new ClassicUninstallOld(0, "Empty");
			}

			/// <summary>
			/// ClassicUninstall section (optional)
			/// </summary>
			public class ClassicUninstall : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public ClassicUninstall(int intValue, string valueName)
					: base(intValue, "CLASSICUNINSTALL", valueName) { }

				/// <summary>empty value</summary>
				public static readonly ClassicUninstall Empty               = new ClassicUninstall(0, "Empty");
				/// <summary>SPF value</summary>
				public static readonly ClassicUninstall UninstallMaxCount   = new ClassicUninstall(1, "UninstallMaxCount");
				/// <summary>SPF value</summary>
				public static readonly ClassicUninstall UninstallRegKey     = new ClassicUninstall(2, "UninstallRegKey");
				/// <summary>SPF value</summary>
				public static readonly ClassicUninstall UninstallParam      = new ClassicUninstall(3, "UninstallParam");
				/// <summary>SPF value</summary>
				public static readonly ClassicUninstall UninstallIgnoreCommandLine = new ClassicUninstall(4, "UninstallIgnoreCommandLine");
			}

			/// <summary>
			/// ClassicOpFile section (optional)
			/// </summary>
			public class ClassicOpFile : SectionValueDefinition
			{
				/// <summary>Constructor</summary>
				public ClassicOpFile(int intValue, string valueName)
					: base(intValue, "CLASSICOPFILE", valueName) { }

				/// <summary>empty value</summary>
				public static readonly ClassicOpFile Empty                  = new ClassicOpFile(0, "Empty");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile Setuplanguage          = new ClassicOpFile(1, "Setuplanguage");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile LanguagesToInstall     = new ClassicOpFile(2, "LanguagesToInstall");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile StartLanguage          = new ClassicOpFile(3, "StartLanguage");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile NameOfUser             = new ClassicOpFile(4, "NameOfUser");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile NameOfCompany          = new ClassicOpFile(5, "NameOfCompany");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile Id                     = new ClassicOpFile(6, "ID");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile SetupMode              = new ClassicOpFile(7, "SetupMode");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile DestinationDrive       = new ClassicOpFile(8, "DestinationDrive");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile DestinationPath        = new ClassicOpFile(9, "DestinationPath");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile CommonDrive            = new ClassicOpFile(10, "CommonDrive");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile AuthorizationDrive     = new ClassicOpFile(11, "AuthorizationDrive");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile LicenseSource          = new ClassicOpFile(12, "LicenseSource");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile AuthorizationDestination= new ClassicOpFile(13, "AuthorizationDestination");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile LicenseDestination     = new ClassicOpFile(14, "LicenseDestination");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile AuthorizationRequested = new ClassicOpFile(15, "AuthorizationRequested");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile LicenseRequested       = new ClassicOpFile(16, "LicenseRequested");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile InstType               = new ClassicOpFile(17, "InstType");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile JumpOverParam          = new ClassicOpFile(18, "JumpOverParam");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile RsInstallVersion       = new ClassicOpFile(19, "RSInstallVersion");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile NoOSCheck              = new ClassicOpFile(20, "NoOSCheck");
				/// <summary>SPF value</summary>
				public static readonly ClassicOpFile LicenseManagerHandling = new ClassicOpFile(21, "LicenseManagerHandling");
			}

			/// <summary>
			/// LanguagePlaceHolder section
			/// </summary>
			public class LanguagePlaceHolder : SectionValueDefinition
			{
				/// <summary>
				/// constructor
				/// </summary>
				public LanguagePlaceHolder(int intValue, string valueName, string obsoleteMessage)
					: base(intValue, "LanguagePlaceHolder", valueName, true, obsoleteMessage) { }

				/// <summary>constructor</summary>
				public LanguagePlaceHolder(int intValue, string valueName)
					: base(intValue, "LanguagePlaceHolder", valueName) { }

				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder Empty        = new LanguagePlaceHolder(0, "Empty");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder Title        = new LanguagePlaceHolder(1, "Title", "(to delete) This parameter won't be used, because no SetupUnit-specific information will be displayed in the application anymore");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder Description  = new LanguagePlaceHolder(2, "Description", "(to delete) This parameter won't be used, because no SetupUnit-specific information will be displayed in the application anymore");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder SetupFile    = new LanguagePlaceHolder(3, "SetupFile");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder SetupFileParameters= new LanguagePlaceHolder(4, "SetupFileParameters");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder ReturnOk     = new LanguagePlaceHolder(5, "ReturnOk");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder ReturnError  = new LanguagePlaceHolder(6, "ReturnError");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder ReturnReboot = new LanguagePlaceHolder(7, "ReturnReboot");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder Critical     = new LanguagePlaceHolder(8, "Critical");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder Silent       = new LanguagePlaceHolder(9, "Silent");
				/// <summary>value</summary>
				public static readonly LanguagePlaceHolder WaitForApplicationTitle = new LanguagePlaceHolder(10, "WaitForApplicationTitle");
			}
		}

		/// <summary>
		/// Built over the bundle properties given to the constructor. LoadFile adds SpfFolder,
		/// MediaFolder, SpfCode and ShortName, and ResolvePlaceholder adds the two install
		/// directories on first use.
		/// </summary>
		private PropertyList m_SpfProperties;
		/// <summary>
		/// Created lazily by the SeconProduct property and cached from then on.
		/// </summary>
		private SeconProduct m_SeconProduct;
		/// <summary>
		/// This value can be available without load the entire .spf file.
		/// </summary>
		public SeconProduct SeconProduct
		{
			get
			{
				if (m_SeconProduct == null) /* (don't attempt to load for multiple times if not found) */
				{
					// The object is created and cached before the section lookup. A file without a
					// SECON section, or an access before LoadFile, therefore leaves a SeconProduct
					// that is never initialized: its SeconEntries stay null, NeedsSeconActivity is
					// false, and a later load does not retry.
					m_SeconProduct = new SeconProduct();
					if (this.ContainsSection(Definition.SeCon.Empty.SectionName))
					{
						Core.Param.IIniSection section = this[Definition.SeCon.Empty.SectionName];
						// The return value of Initialize is not checked. The work directory passed
						// is the SPF folder, which is null when Path is empty.
						m_SeconProduct.Initialize(section, GetSpfDirectory());
					}
				}
				// Never null after the first call.
				return m_SeconProduct;
			}
		}

		/// <summary>Constructor</summary>
		public SpfFile()
			: this(Installer.BundleProperties) { }

		/// <summary>Constructor</summary>
		public SpfFile(BundleProperties props)
			: base(typeof(Definition), "1.0.0.0", Definition.General.SpfVersion)
		{
			// The parameterless constructor passes Installer.BundleProperties here.
			m_SpfProperties = new PropertyList(props);
		}

		/// <summary>
		/// Loads the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		public override bool LoadFile(string path)
		{
			// The built-in properties below are added only after a successful base load, because
			// their values come from Path and the loaded sections. Each Property is constructed
			// with m_SpfProperties and not kept in a variable; placeholder resolution goes through
			// that list.
			bool loaded = base.LoadFile(path);
			if (loaded)
			{
				// 1. builtin (fail-safe) properties
				new Property(
					WellKnownSpfProperty.SpfFolder,
					GetSpfDirectory(),
					m_SpfProperties);

				// Comes after SpfFolder because GetMediaDirectory reads Path and the MSI and
				// language sections. Its value is null only when Path is empty.
				new Property(
					WellKnownSpfProperty.MediaFolder,
					GetMediaDirectory(),
					m_SpfProperties);
				 
				// A missing value gives an empty string rather than null, so this property, like
				// ShortName, is registered after every successful load.
				new Property(
					WellKnownSpfProperty.SpfCode,
					ReadSectionValue<string>(Definition.General.SpfCode, string.Empty),
					m_SpfProperties);		// SPF code

				new Property(
					WellKnownSpfProperty.ShortName,
					ReadSectionValue<string>(Definition.General.SetupShortName, string.Empty),
					m_SpfProperties);
			}
			// False means no built-in property was added.
			return loaded;
		}

		/// <summary>
		/// Handles P_PATH_MANAGER (path placeholders) <br/>
		/// For OP file preparation.. but not use at the moment.
		/// </summary>
		public string ResolvePlaceholder(string rawValue)
		{
			// 1. builtin (fail-safe) properties
			if (m_SpfProperties.Contains(WellKnownProductProperty.InstallDir.FriendlyName) == false)
			{
				// Added only when missing, so the first value of Installer.InstallDir seen here is
				// kept. A later change of Installer.InstallDir is not picked up by this list.
				new Property(
					WellKnownProductProperty.InstallDir.FriendlyName,
					Installer.InstallDir,
					m_SpfProperties);
			}
			// Same first-value-wins rule for InstallDir_WOS.
			if (m_SpfProperties.Contains(WellKnownProductProperty.InstallDir_WOS.FriendlyName) == false)
			{
				new Property(
					WellKnownProductProperty.InstallDir_WOS.FriendlyName,
					Installer.InstallDir_WOS,
					m_SpfProperties);
			}

			// 2. Resolve with the property list
			return m_SpfProperties.ResolvePlaceholders(rawValue);
		}
		/// <summary>
		/// 1. checks that the Path ("full" path name) is valid
		/// </summary>
		public string GetSpfDirectory()
		{
			// Null when Path is null or empty. Path.GetDirectoryName also gives null for a root
			// path such as "C:\", so callers must handle null.
			string dir = null;
			if (! string.IsNullOrEmpty(Path))
			{
				dir = System.IO.Path.GetDirectoryName(Path);
			}
			return dir;
		}

		/// <summary>
		/// Based on the priority:
		///	<ol>
		///		<li>From the [MSI].MSIFile</li>
		///		<li>From the [LANGUAGE PLACEHOLDER].SetupFile</li>
		///		<li>From the SPF directory</li>
		///	</ol>
		/// </summary>
		/// <remarks>
		/// Use language dependent setup files
		/// </remarks>
		public string GetMediaDirectory()
		{
			string mediaDir = null;
			string spfDir = GetSpfDirectory();
			if (! string.IsNullOrEmpty(spfDir))
			{
				// MSIFile wins whenever it yields a non-null value; SetupFile is read only when it
				// yields null. If MSIFile yields an empty string, the fallback is skipped and the
				// join below gives the SPF directory with a trailing backslash, e.g. "D:\Media" +
				// "\" + "" = "D:\Media\".
				mediaDir = ReadSectionValue<string>(Definition.Msi.MsiFile, default(string));	// priority value | it may be a directory or a file
				if (mediaDir == null)
					mediaDir = ReadLanguageIndependentValue<string>(Definition.LanguagePlaceHolder.SetupFile.FriendlyName, null);	// priority/fallback value | it may be a directory or a file
				
				if (mediaDir != null)
				{
					// Trimming keeps exactly one separator at the join, e.g. "D:\Media\" and
					// "\Setup\app.msi" give "D:\Media\Setup\app.msi". The value is always treated
					// as relative. An absolute value such as "C:\x" becomes "D:\Media\C:\x", which
					// exists neither as directory nor file, so the SPF directory is used instead.
					spfDir = spfDir.TrimEnd('\\');
					mediaDir = mediaDir.TrimStart('\\');

					mediaDir = spfDir + @"\" + mediaDir;	// (relative to SPF path directory)
					// An existing directory is used as is and an existing file gives its folder.
					// Anything else is dropped, so the SPF directory is used below.
					if (! System.IO.Directory.Exists(mediaDir))
					{
						if (System.IO.File.Exists(mediaDir))
							mediaDir = System.IO.Path.GetDirectoryName(mediaDir);
						else
							mediaDir = null;
					}
				} /* when the media dir is not available, we may use the SPF dir */
			} /* invalid spf hence cannot determine media dir */

			// Still null when Path is empty, since GetSpfDirectory then returns null as well.
			if (string.IsNullOrEmpty(mediaDir))
				mediaDir = GetSpfDirectory();

			return mediaDir;
		}

		/// <summary>
		/// Returns a readable description of the file with its path.
		/// </summary>
		public override string ToString()
		{
			// The DebuggerDisplay attribute on the class shows this text.
			return string.Format("SPF: {0}", Path);
		}
	}
}
