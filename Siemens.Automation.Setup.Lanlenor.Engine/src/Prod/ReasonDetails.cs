/*
 * Pairs a Reason with the object it concerns, plus a list of detail strings and a list of nested
 * ReasonDetails that callers fill through the returned lists.
 */
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	public class ReasonDetails
	{
		#region Own Attributes
		Reason m_Reason;
		List<string> m_Details = new List<string>();
		List<ReasonDetails> m_RelevantReasons = new List<ReasonDetails>();
		object m_Subject;
		#endregion

		#region Properties
		public object Subject
		{
			get
			{
				return m_Subject;
			}
		}

		public List<ReasonDetails> RelevantReasons
		{
			get
			{
				return m_RelevantReasons;
			}
		}

		public List<string> Details
		{
			get
			{
				return m_Details;
			}
		}

		public Reason Reason
		{
			get
			{
				return m_Reason;
			}
			set
			{
				m_Reason = value;
			}
		}
		#endregion

		/// <summary>
		/// Details and RelevantReasons start empty; only Reason can change after construction.
		/// </summary>
		public ReasonDetails(Reason reason, object subject)
		{
			m_Reason = reason;
			m_Subject = subject;
		}
	}
}
