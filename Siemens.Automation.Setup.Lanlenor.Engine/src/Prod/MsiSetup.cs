/*
 * Models one MSI package that a setup engine handles, built from its Property table and then from
 * the opened database. Initialize must run first: it fills the identity fields, detects x64 and
 * cached packages, and then runs the overridable CustomInitialize. InitializeCurrentStatus then
 * compares this package with the other packages in an MsiEnvironment to choose an InstallState.
 * Property reads are cached through ReadProperty. The product name and the registry clients list
 * come from the MSI properties, with an embedded Properties.ini binary as a fallback source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Tools;

using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	/// <summary>
	/// Describes one MSI package and decides whether it is a fresh install, an update or a
	/// downgrade against what is already installed.
	/// </summary>
	[DebuggerDisplay("{ToString()}")]
	public class MsiSetup : MessageSender, IMsiSetup, INamedElement
	{
		public string AdsShortName { get; protected set; }
		private bool m_Initialized = false;
		private MsiGuid m_ProductCode;
		private MsiGuid m_UpgradeCode;
		private string m_DisplayName;
		private string m_LocalPackage = null;
		private bool m_IsFromMsiCache = false;
		private bool m_Is64Bit = false;
		static private string s_InstallerDir;
		private InstallState m_InstallState = InstallState.Undefined;
		private UnitType m_SetupType = UnitType.Unspecified;
		private CVersion m_Release;
		private CVersion m_InstalledRelease;
		private List<IMsiSetup> m_RelatedProducts;
		private List<MsiPatchInfo> m_Updates;
		private List<string> m_UpdatesInstalled;
		private MsiGuid m_InstalledProductCode;
		private string m_RegKeyShortName;
		private PropertyList m_Properties;
		private IIniFile m_PropertiesIni = null;

		protected List<string> m_lstClients;

		public MsiSetup()
		{
		}

		/// <summary>
		/// Only this constructor fills Properties and the clients list; property-based members such
		/// as RegKeyShortName read from m_Properties.
		/// </summary>
		public MsiSetup(MsiDS propertiesDs)
		{
			m_Properties = new PropertyList();
			m_Properties.ReadTable(propertiesDs.Property);
			m_lstClients = new List<string>();
		}

		/// <summary>
		/// Returns ERROR_SUCCESS only when CustomInitialize succeeds, and only then sets
		/// m_Initialized, which ThrowExceptionIfNotInitialized checks before status evaluation.
		/// </summary>
		public MSIERROR Initialize(Database msiDb, MsiFileInfo fi)
		{
			SetContext("Initialize()");
			MSIERROR retval = MSIERROR.ERROR_INVALID_PARAMETER;
			if (msiDb != null && fi != null)
			{
				m_ProductCode = fi.ProductCode;
				m_UpgradeCode = fi.UpgradeCode;
				m_DisplayName = fi.ProductName;
				m_Release = fi.Version;
				m_LocalPackage = msiDb.FilePath;

				m_RelatedProducts = new List<IMsiSetup>();
				m_Updates = new List<MsiPatchInfo>();
				m_UpdatesInstalled = MsiH.GetInstalledPatches(m_ProductCode.ToString());
				m_SetupType = fi.Type;
				SummaryInformation si = new SummaryInformation(msiDb);
				string template = string.Format("{0}", si.GetProperty((int)PropertyId.PID_TEMPLATE));

				// The summary Template property names the platform; any case-insensitive "x64"
				// inside it, for example "x64;1033", marks the package as 64-bit.
				if (template.IndexOf("x64", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					m_Is64Bit = true;
				}

				// Check if setup package is from Windows Installer Cache - then related product is known to be
				// previously installed
				if (string.IsNullOrEmpty(s_InstallerDir))
				{
                    string systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System); // empty under Mono on Linux: the stand-in's cache
                    // Takes the parent of the System folder, for example C:\Windows\System32 to
                    // C:\Windows, then adds "Installer". If that folder is empty, it falls back to
                    // %windir% and then to CommonApplicationData.
                    s_InstallerDir = Path.Combine(systemDir.Length > 0 ? Path.GetDirectoryName(systemDir) : Environment.GetEnvironmentVariable("windir") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Installer");
				}
				if (m_LocalPackage.StartsWith(s_InstallerDir, StringComparison.OrdinalIgnoreCase))
				{
					m_IsFromMsiCache = true;
				}
			}
			// continue with other stuff:
			retval = CustomInitialize(msiDb, fi);

			// Clients are read after CustomInitialize, because the registry path depends on the
			// SetupType and the properties set during initialization.
			InitializeClientsList();

			if (retval == MSIERROR.ERROR_SUCCESS)
			{
				m_Initialized = true;
			}
			RestoreContext();
			return retval;
		}

		public virtual List<string> PrintOutInfo()
		{
		   List<string> infoStrings = new List<string>();
		   infoStrings.Add(string.Format("Path: {0}", m_LocalPackage));
		   infoStrings.Add(string.Format("IsFromMsiCache: {0}",  m_IsFromMsiCache));
		   infoStrings.Add(string.Format("Is64Bit: {0}",          m_Is64Bit));
		   infoStrings.Add(string.Format("ProductCode: {0}",      m_ProductCode));
		   infoStrings.Add(string.Format("UpgradeCode: {0}",      m_UpgradeCode));
		   infoStrings.Add(string.Format("DisplayName: {0}",      m_DisplayName));
		   infoStrings.Add(string.Format("SetupType: {0}",        m_SetupType));
		   infoStrings.Add(string.Format("InstallState: {0}",     m_InstallState));
		   infoStrings.Add(string.Format("Release: {0}",          m_Release));
		   infoStrings.Add(string.Format("InstalledRelease: {0}", m_InstalledRelease));
		   infoStrings.Add(string.Format("InstalledProductCode: {0}", m_InstalledProductCode));
		   infoStrings.Add(string.Format("RelatedProducts Count: {0}", m_RelatedProducts.Count));
		   return infoStrings;
		}

		// Initializes internal members based on the given MsiEnvironment
		public virtual void InitializeCurrentStatus(MsiEnvironment env)
		{
			ThrowExceptionIfNotInitialized();

			SetContext("InitializeCurrentStatus()");
			List<IMsiSetup> list = env.GetByProductCode(ProductCode);
			foreach(IMsiSetup current in list)
			{
				if (current.IsFromMsiCache)
				{
					m_InstallState = InstallState.Defined;
					m_InstalledRelease = current.Release;
					m_InstalledProductCode = current.ProductCode;
					break;
				}
			}
			list = env.GetByUpgradeCode(UpgradeCode);
			foreach(IMsiSetup related in list)
			{
				if (related == this) // avoid self-test
				{
					continue;
				}
				m_RelatedProducts.Add(related);

				// Only the first cached relative is compared, because m_InstalledRelease is null
				// only until one is found. Example: this is 2.0 and the cached one is 1.5, so the
				// state is Update; if the cached one is 3.0, the state is Error_Downgrade.
				if ((m_InstalledRelease == null) && 
				   (related.IsFromMsiCache))
				{
					m_InstalledRelease = related.Release;
					m_InstalledProductCode = related.ProductCode;
					if (m_Release > m_InstalledRelease)
					{
						m_InstallState = InstallState.Update;
					}
					else if (m_Release < m_InstalledRelease)
					{
						m_InstallState = InstallState.Error_Downgrade;
					}
					else
					{
						m_InstallState = InstallState.Defined;
						RaiseLogMessage(LogMessageSeverity.Error, 
							"MSI product is already installed with the same RELEASE, same UpgradeCode but different ProductCode (CM build error?): " + this.ToString());
					}
				}
			}
			// No cached match was found by either code, so the product counts as not yet
			// installed.
			if (m_InstallState == InstallState.Undefined)
			{
				m_InstallState = InstallState.Install;
			}
			RestoreContext();
		}

		/// <summary>
		/// Uses null as the "not read yet" marker. A missing property is stored as an empty string,
		/// so later calls return it without another lookup.
		/// </summary>
		protected string ReadProperty(ref string propertyVariable, string propertyName)
		{
			if (propertyVariable == null)
			{
				if (this.Properties.Contains(propertyName))
				{
					propertyVariable = this.Properties[propertyName].Value;
				}
				else
				{
					propertyVariable = string.Empty;
				}
			}
			return propertyVariable;
		}

		public IIniFile PropertiesIni
		{
			get
			{
				return m_PropertiesIni;
			}
		}

		public string RegKeyShortName
		{
			get
			{
				return ReadProperty(ref m_RegKeyShortName, GetRegKeyShortNameProperty());
			}
		}

		/// <summary>
		/// Tries INST_LANG first and then INST_DEFAULT_LANG. Example: INST_LANG "7" gives 7. A
		/// missing INST_LANG falls through to the default. A non-numeric value gives 0 and does not
		/// fall through.
		/// </summary>
		public int Inst_Lang
		{
			get
			{
				// Fresh locals are passed to ReadProperty each time, so these values are read
				// again on every get and never cached in a field.
				int LanguageId = 0;
				string inst_lang = null;

				ReadProperty(ref inst_lang, "INST_LANG");
				if (!string.IsNullOrEmpty(inst_lang))
				{
					if (!Int32.TryParse(inst_lang, out LanguageId))
					{
						LanguageId = 0;
					}
					return LanguageId;
				}

				inst_lang = null;
				ReadProperty(ref inst_lang, "INST_DEFAULT_LANG");
				if (!string.IsNullOrEmpty(inst_lang))
				{
					if (!Int32.TryParse(inst_lang, out LanguageId))
					{
						LanguageId = 0;
					}

					return LanguageId;
				}

				return LanguageId;
			}
		}

		/// <summary>
		/// True if either IS_LANGUAGEPACK or LANGUAGEPACK equals "YES", ignoring case; missing
		/// properties read as empty and give false.
		/// </summary>
		public virtual bool IsLanguagePack
		{
			get
			{
				bool isLanguagePack = false;

				string valIsLanguagePack = null;

				ReadProperty(ref valIsLanguagePack, "IS_LANGUAGEPACK");

				if (string.Compare(valIsLanguagePack, "YES", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}

				valIsLanguagePack = null;

				ReadProperty(ref valIsLanguagePack, "LANGUAGEPACK");

				if (string.Compare(valIsLanguagePack, "YES", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}

				return isLanguagePack;
			}
		}

		/// <summary>
		/// Chooses which MSI property holds the short registry name: REG_KEY for shared modules,
		/// RK_AUTSW for standard software, and SHORTNAME otherwise.
		/// </summary>
		private string GetRegKeyShortNameProperty()
		{
			string regKeyShortName = "SHORTNAME";
			switch(SetupType)
			{
				case UnitType.SharedModule:
					regKeyShortName = "REG_KEY";
					break;
				case UnitType.AutStandardSW:
					regKeyShortName = "RK_AUTSW";
					break;
			}
			return regKeyShortName;
		}

		/// <summary>
		/// Returns the full HKLM path of the installed-software key, or null or empty when neither
		/// the RK_InstallSW property nor a type default applies.
		/// </summary>
		public string GetRegKeyInstalledSoftware()
		{
			string regKey = null;

			ReadProperty(ref regKey, "RK_InstallSW");
			if (string.IsNullOrEmpty(regKey))
			{
				switch (SetupType)
				{
					case UnitType.SharedModule:
						regKey = @"SOFTWARE\SIEMENS\Shared Tools\";
						break;
					case UnitType.AutStandardSW:
						regKey = @"SOFTWARE\SIEMENS\AUTSW\";
						break;
					default:
						break;
				}
			}
			
			// Backslashes are trimmed at both ends so the join adds exactly one separator.
			// Example: "\SOFTWARE\X\" becomes the RegistryEx HKLM root name + "\SOFTWARE\X".
			if(!string.IsNullOrEmpty(regKey))
			{
				regKey = regKey.TrimEnd(new char[] { '\\' });
				regKey = regKey.TrimStart(new char[] { '\\' });
				regKey = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HKey_LocalMachine) + "\\" + regKey;
			}
			return regKey;
		}

		// Returns a comma-separated string of clients touched by this setup
		public string GetClientsListString()
		{
			string retValue = string.Empty;

			// The list is rebuilt from the registry on every call, so the result shows the current
			// state of the registry.
			this.InitializeClientsList();

			if (this.m_lstClients != null && this.m_lstClients.Count > 0)
			{
				retValue = string.Join(",", this.m_lstClients.ToArray());
			}
			return retValue;
		}

		// Returns a list of clients touched by this setup
		public List<string> GetClientsList()
		{
			this.InitializeClientsList();
			return this.m_lstClients;
		}

		/// <summary>
		/// Reads the value names under &lt;installed-software
		/// key&gt;\&lt;RegKeyShortName&gt;\Clients. Returns false, leaving an empty list, when the
		/// key path is unknown, the key is missing or registry access throws a SecurityException.
		/// </summary>
		protected virtual bool InitializeClientsList()
		{
			SetContext("InitializeClientsList()");
			bool retVal = false;
			this.m_lstClients = new List<string>();
			string regKey = this.GetRegKeyInstalledSoftware();
			if (!string.IsNullOrEmpty(regKey))
			{
				regKey = regKey + @"\" + this.RegKeyShortName + @"\Clients";

				try
				{
					RaiseLogMessage(LogMessageSeverity.LogSuperVerbose, "Reading clients list from registry: " + regKey);

					// RegistryEx.Is64Mode is shared by all callers; it is switched to 64-bit view
					// only for 64-bit packages and restored below so that other reads keep their
					// mode.
					bool oldMode = RegistryEx.Is64Mode;
					if (this.Is64Bit && !RegistryEx.Is64Mode)
					{
						RegistryEx.Is64Mode = true;
					}


					if (RegistryEx.KeyExists(regKey))
					{
						m_lstClients = RegistryEx.GetValueNames(regKey);
						retVal = true;
					}
					else 
					{
						RaiseLogMessage(LogMessageSeverity.LogSuperVerbose, "Registry key couldn't be initialized. Assuming empty clients list.");
					}

					if (oldMode != RegistryEx.Is64Mode)
					{
						RegistryEx.Is64Mode = oldMode;
					}

				}
				catch (System.Security.SecurityException se)
				{
					RaiseLogMessage(LogMessageSeverity.LogSuperVerbose, "Registry key couldn't be initialized. Security Exception: " + se.ToString());
				}
			}
			RestoreContext();
			return retVal;
		}

		/// <summary>
		/// A product can override this method to do more initialization stuff.
		/// Called by Initialize()
		/// </summary>
		protected virtual MSIERROR CustomInitialize(Database msiDb, MsiFileInfo fi)
		{
			SetContext("CustomInitialize()");

			// Initialize the 'Properties.ini', which we use as the primary source of product infos instead of the regkeys
			if ((SetupType == UnitType.SharedModule) &&
			    (string.IsNullOrEmpty(RegKeyShortName)))
			{
				InitializePropertiesIni(msiDb, fi);
			}
			RestoreContext();
			return MSIERROR.ERROR_SUCCESS;
		}

		/// <summary>
		/// Runs at most once per instance: a loaded m_PropertiesIni returns at once. Extracts the
		/// first matching Binary table stream to a temporary file, parses it as an ini file and
		/// deletes the file.
		/// </summary>
		protected void InitializePropertiesIni(Database msiDb, MsiFileInfo fi)
		{
			if (m_PropertiesIni != null)
			{
				return;
			}
			SetContext("InitializePropertiesIni()");
			string nameBinary = "PropertiesPlus";
			switch (SetupType)
			{
				case UnitType.SharedModule:
				case UnitType.AutStandardSW:
					// The quote and OR are inserted into the WHERE clause below, so the query
					// selects rows named either 'Steuerdatei' or 'Properties.ini'.
					nameBinary = "Steuerdatei' OR `Name`='Properties.ini"; // the name should be 'Steuerdatei', but experience shows that it might be 'Properties.ini'
					break;
			}
			string Query = string.Format("SELECT `Data` FROM `Binary` WHERE `Name`='{0}'", nameBinary);

			using (View msiDbView = msiDb.OpenExecuteView(Query))
			{
				Record MsiDataRecord;
				while (msiDbView.Fetch(out MsiDataRecord))
				{
					string sTempFilePath;

					// Get new temporary file name
					sTempFilePath = Path.GetTempFileName();

					int iTotalSize = 0;
					using (FileStream fs = new FileStream(sTempFilePath, FileMode.Open))
					{
						const int BUFFER_SIZE = 2048;
						byte[] buffer = new byte[BUFFER_SIZE];
						int iCnt;
						// Copies the stream in 2048-byte chunks until a short read. Example: a
						// 5000-byte stream is read as 2048, 2048 and 904. An exact multiple ends
						// with a 0-byte read.
						do
						{
							iCnt = (int)MsiDataRecord.GetStream(1, buffer, BUFFER_SIZE);
							fs.Write(buffer, 0, iCnt);
							iTotalSize += iCnt;
						}
						while (iCnt == BUFFER_SIZE);
					}

					RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Properties.ini written for {0}, Length: {1}", fi.ProductName, iTotalSize));

					IniFile props = new IniFile();
					props.LoadFile(sTempFilePath);
					// Attention. Ini file section names and property names are case in-sensitive!
					m_PropertiesIni = props;

					// The temporary file is deleted after LoadFile, so the parsed data must not
					// depend on the file staying on disk.
					File.Delete(sTempFilePath);

					//close this handle 
					MsiDataRecord.Close();
					MsiDataRecord = null;

					break; //abort loop => query may have resulted from Steuerdatei' OR `Name`='Properties.ini
				}
			}
			RestoreContext();
		}

		protected void ThrowExceptionIfNotInitialized()
		{
			if (!m_Initialized)
			{
				throw new SetupException(string.Format("MsiProduct '{0}' is not yet initialized.", m_ProductCode));
			}
		}

		/// <summary>
		/// The type name goes first, through index 5. Example: "MsiSetup: SharedModule; Name:
		/// '...'; Version: ...".
		/// </summary>
		public override string ToString()
		{
			if (m_Initialized)
			{
				return string.Format("{5}: {0}; Name: '{2}'; Version: {6}; ProductCode: {1}; UpgradeCode: {3}; LocalPackage: '{4}'", 
				                 m_SetupType, m_ProductCode, m_DisplayName, m_UpgradeCode, m_LocalPackage, GetType().Name, this.Release);
			}
			else
			{
				return "NOT INITIALIZED";
			}
		}

		#region IMsiSetup Members

		public MsiGuid InstalledProductCode
		{
			get {  return m_InstalledProductCode;}
		}

		public List<MsiPatchInfo> Updates
		{
			get { return m_Updates; }
		}

		public List<string> UpdatesInstalled
		{
		    get { return m_UpdatesInstalled; }
		}

		public List<IMsiSetup> RelatedProducts
		{
			get { return m_RelatedProducts; }
		}

		public CVersion InstalledRelease
		{
			get { return m_InstalledRelease; }
		}

		public UnitType SetupType
		{
			get { return m_SetupType; }
			protected set { m_SetupType = value; }
		}

		public InstallState InstallState
		{
			get { return m_InstallState; }
		}

		public bool Is64Bit
		{
			get { return m_Is64Bit; }
		}

		public bool IsFromMsiCache
		{
			get { return m_IsFromMsiCache; }
		}

		public CVersion Release
		{
			get { return m_Release; }
		}

		public PropertyList Properties
		{
			get { return m_Properties; }
			protected set { m_Properties = value; }
		}

		public bool Initialized
		{
			get { return m_Initialized; }
		}

		public string LocalPackage
		{
			get { return m_LocalPackage; }
		}

		public string DisplayName
		{
			get { return m_DisplayName; }
		}

		public MsiGuid UpgradeCode
		{
			get { return m_UpgradeCode; }
		}

		public MsiGuid ProductCode
		{
			get { return m_ProductCode; }
		}

		/// <summary>
		/// Tries to determine the name of this product
		/// </summary>
		public string Name
		{
			get
			{
				if (!string.IsNullOrEmpty(this.AdsShortName))
				{
					return this.AdsShortName;
				}
				// Try to determine the name of this product with the following approaches...
				// Approach 1: via REG_KEY or SHORTNAME property
				string name = RegKeyShortName;
				// Fallback 2: via Properties.ini
				if (m_PropertiesIni != null)
				{
					if (this.SetupType == UnitType.Toolbox)
					{
						name = m_PropertiesIni.ReadSectionValue<string>("Product", "ShortName", name);
					}
					else if (this.SetupType == UnitType.SharedModule)
					{
						name = m_PropertiesIni.ReadSectionValue<string>("Product", "Name", name);
					}
				}

				return name;
			}
		}

		#endregion IMsiSetup Members
	}
}
