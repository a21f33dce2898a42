using System;
using System.Linq;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using PropertyList = Siemens.Automation.Setup.Lanlenor.Engine.Prop.PropertyList;
using Property = Siemens.Automation.Setup.Lanlenor.Engine.Prop.Property;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
	/// <summary>Contains the parameter list of the execution from a setup unit.</summary>
	public class AdsWorkerArguments
	{
		/// <summary>The Action  of a setup unit. (Install,Reinstall,Remove,...)</summary>
		private SelectionAction m_Action;
		/// <summary>The Name of a setup unit.</summary>
		private string m_Name;
		/// <summary>The setup unit.</summary>
		private SetupUnit m_SetupUnit;
		/// <summary>The parent setup unit of the setup unit.</summary>
		private SetupUnit m_SetupUnitParent;
		/// <summary>The startapplication inside this setup unit.</summary>
		private StartApplication m_StartAppl;
		/// <summary>The property resolver.</summary>
		private PropertyList m_PropertyResolver;

		/// <summary>
		/// Propertyresolver
		/// </summary>
		public PropertyList PropertyResolver
		{
			get { return m_PropertyResolver; }
			set { m_PropertyResolver = value; }
		}


		/// <summary>
		/// Start application.
		/// </summary>
		public StartApplication StartAppl
		{
			get { return m_StartAppl; }
		}

		/// <summary>The setup unit name.</summary>
		public string Name
		{
			get { return m_Name; }
		}

		/// <summary>The setup unit.</summary>
		public SetupUnit SetupUnit
		{
			get { return m_SetupUnit; }
		}

		/// <summary>The parent unit.</summary>
		public SetupUnit SetupUnitParent
		{
			get { return m_SetupUnitParent; }
		}

		/// <summary>The setup unit Action.</summary>
		public SelectionAction Action
		{
			get { return m_Action; }
		}

		/// <summary>Create an instance for a setup unit as first level.</summary>
		/// <param name="su">The setup unit.</param>
		/// <param name="action">The action for this setup unit.</param>
		public AdsWorkerArguments(SetupUnit su, SelectionAction action)
		{
			// SetupUnit is kept as given; Name is copied from it only when su is non-null, so a
			// null unit leaves both Name and SetupUnit null.
			m_Action = action;
			m_SetupUnit = su;
			if (su != null)
			{
				m_Name = su.Name;
			}
		}


		///<summary>Create a first level instance for a Start application.</summary>
		/// <param name="appl">The Start application.</param>
		/// <param name="action">The action.</param>
		/// <param name="parent">The parent unit.</param>
		public AdsWorkerArguments(StartApplication appl, SelectionAction action, SetupUnit parent)
		{
			// This overload never sets SetupUnit, so it stays null; Name is the application's
			// KeyPath rather than a setup unit name.
			m_Action = action;
			m_StartAppl = appl;
			if (appl != null)
			{
				m_Name = appl.KeyPath;
			}
			if (parent != null)
			{
				m_SetupUnitParent = parent;
			}
		}

		/// <summary>
		/// Create a first level instance for a setup unit that is not in the model.
		/// Is not for executing.
		/// </summary>
		/// <param name="name">The name of the setup unit.</param>
		/// <param name="action">The action.</param>
		public AdsWorkerArguments(string name, SelectionAction action)
		{
			// Only Action and Name are set; SetupUnit, SetupUnitParent and StartAppl stay null.
			m_Action = action;
			m_Name = name;
		}
	}
}
