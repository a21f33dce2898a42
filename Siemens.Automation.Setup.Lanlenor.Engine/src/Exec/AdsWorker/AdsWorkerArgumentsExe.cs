using System;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;
using System.IO;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
	/// <summary>
	/// Extends the argument definition for executable files (EXE,MSI,CMD,BAT).
	/// </summary>
	public class AdsWorkerArgumentsExe : AdsWorkerArguments
	{

		/// <summary>The full path to the EXE file.</summary>
		private string m_ExePath;
		/// <summary>The arguments for the EXE file.</summary>
		private string m_Arguments;

		/// <summary>The application to wait for.</summary>
		private string m_WaitForApplication;
		/// <summary>The time out in seconds to wait for an application which is set in SetupParameterApplicationTitle.</summary>
		private int m_WaitForApplicationTime = -1;

		/// <summary>True if the application was started silent, false if not.</summary>
		private bool m_Silent;

        /// <summary>The working directory.</summary>
        private string m_WorkDir;

        /// <summary>No wait</summary>
        private bool m_NoWait;

		/// <summary>True if the application was started without talking to LANLENOR,false if not.</summary>
		public bool NoWait
		{
		    get { return m_NoWait; }
		    set { m_NoWait = value; }
		}

		/// <summary>The full path to the EXE file.</summary>
		public string ExePath
		{
			get { return m_ExePath; }
			set { m_ExePath = value; }
		}

		/// <summary>The arguments for the EXE file.</summary>
		public string Arguments
		{
			get { return m_Arguments; }
			set { m_Arguments = value; }
		}

		/// <summary>The application to wait for.</summary>
		public string WaitForApplication
		{
			get { return m_WaitForApplication; }
			set { m_WaitForApplication = value; }
		}

		/// <summary>The time out in seconds to wait for an application which is set in SetupParameterApplicationTitle.</summary>
		public int WaitForApplicationTime
		{
			get { return m_WaitForApplicationTime; }
			set { m_WaitForApplicationTime = value; }
		}

		/// <summary>True if the application should be started silent, false if not.</summary>
		public bool Silent
		{
			get { return m_Silent; }
			set { m_Silent = value; }
		}

		/// <summary>The working directory.</summary>
		public string WorkDir
		{
			get { return m_WorkDir; }
			set { m_WorkDir = value; }
		}

		/// <summary>Create an instance for a setup unit as first level.</summary>
		/// <param name="su">The setup unit.</param>
		/// <param name="action">The action for this setup unit.</param>
		public AdsWorkerArgumentsExe(SetupUnit su, SelectionAction action)
			: base(su, action)
		{
			SetupUnitFromBundle suFromBundle = su as SetupUnitFromBundle;
			SetupUnitFromMsiCache suFromMsiCache = su as SetupUnitFromMsiCache;

			// Only bundle and MSI-cache units are filled in. Any other SetupUnit type keeps the
			// defaults: null path and arguments, and a wait time of -1.
			if (suFromBundle != null)
			{
				SetupUnitInfo info = new SetupUnitInfo(suFromBundle);

				// normal
				m_ExePath = info.SetupFile;
				m_Arguments = info.SetupFileParameters;
				m_Silent = info.SetupSilent;
				m_WaitForApplication = info.WaitForApplicationTitle;
				// This replaces the -1 default with the unit's timeout, narrowed to int.
				m_WaitForApplicationTime = (int) info.SetupTimeout;
			}
			else if (suFromMsiCache != null)
			{
				m_ExePath = "msiexec.exe";
				string strLogPath = Path.GetDirectoryName(LogFile.GetInstance().FullPath);
				// GetDirectoryName drops the trailing separator except on a drive root, and the
				// file name is concatenated directly below. Adding the backslash only when it is
				// missing avoids both a merged name and a doubled separator.
				if (!(strLogPath.EndsWith(@"\")))
				{
					strLogPath = strLogPath + @"\";
				}
				// Uninstalls by product code with no UI (/qn) and appends a verbose log (/L+*v).
				// The log path is quoted because it may contain spaces. For example, a log
				// directory of C:\Logs\ and a short name of Abc give "C:\Logs\Abc_uninstall.log".
				m_Arguments = " /x " + suFromMsiCache.MsiSetup.ProductCode.ToString() + " /qn /L+*v \"" + strLogPath + suFromMsiCache.MsiSetup.RegKeyShortName + "_uninstall.log\" ";
				// Forced to true because /qn already suppresses all msiexec UI.
				m_Silent = true;
			}
		}


		/// <summary>
		/// Create an instance for a start application as first level. The setup unit is the parent of the appl.
		/// A start application can be AnalyzeExe,PreExe or PostExe. With property AdsStartApplication.ExecutionType
		/// you can find out what type of application it is.
		/// The action is the action the LANLENOR has to do with this setup unit during install resp. remove.
		/// </summary>
		/// <param name="appl">The start application.</param>
		/// <param name="action">The action for this setup unit.</param>
		/// <param name="parent">The parent setup unit.</param>
		public AdsWorkerArgumentsExe(StartApplication appl, SelectionAction action, SetupUnit parent)
			: base(appl, action, parent)
		{
			// A null application leaves every field at its default, but the base class still
			// receives the null.
			if (appl != null)
			{
				m_ExePath = appl.Path;
				m_Arguments = appl.Parameter;
				m_Silent = appl.Silent;
				m_NoWait = appl.NoWait;
				m_WorkDir = appl.WorkDir;
			    // Start applications never set WaitForApplication, so only the timeout is carried
			    // over.
			    m_WaitForApplicationTime = appl.Timeout;
			}
		}

		/// <summary>
		/// Create an instance for a setup unit that is not in the model.
		/// The worker can start but not execute. There for SelectionAction has to be Action.Uninstall.
		/// Useful for older LANLENOR versions insert at <see cref="Setup.ExecUtilities"/>. 
		/// </summary>
		/// <param name="name">The name of the setup unit.</param>
		/// <param name="action">The action.</param>
		public AdsWorkerArgumentsExe(string name, SelectionAction action) : base(name, action)
		{}
	}
}
