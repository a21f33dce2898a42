/*
 * Lets an item follow its containers: it counts as in use while any container is in use.
 * RefreshRequest derives its request from the containers' pending actions and its own state, then
 * recurses into those Parts that are themselves following containers, so a call on the top item
 * refreshes the subtree parents first.
 */
using System;

using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	/// <summary>
	/// This is the super class for several probably following items...
	/// </summary>
	public abstract class InstallableItemFollowingContainer : InstallableItem
	{		
		public override bool IsInUse()
		{
			string strReason = null;

			SetContext("IsInUse()");

			foreach (InstallableItem item in Containers)
			{
				if (item.IsInUse())
				{
					strReason = item.ToString();
					break;
				}
			}
			RestoreContext();
			return !string.IsNullOrEmpty(strReason);
		}

		public void RefreshRequest()
		{
			SelectionAction containerState = SelectionAction.Null;
			SelectionAction containerAction = SelectionAction.Null;

			bool containerStateSet = false;


			foreach (InstallableItem item in Containers)
			{
				if (item.Action != SelectionAction.Null)
				{
					if (item.Action == SelectionAction.Reinstall)
					{
						containerAction = item.Request;
					}
					containerStateSet = true;
				}
			}

			// With no container action at all the request becomes Null. Otherwise an in-use item
			// gets Reinstall if advertised, AddLocal if in any other non-local state, or the last
			// reinstalling container's request if local, and an unused item that is not absent
			// gets Remove.
			if (containerStateSet)
			{
				if (IsInUse())
				{
					if (this.State == SelectionState.Local)
					{
						containerState = containerAction;
					}
					else if (this.State == SelectionState.Advertise)
					{
						containerState = SelectionAction.Reinstall;
					}
					else
					{
						containerState = SelectionAction.AddLocal;
					}
				}
				else
				{
					if (this.State == SelectionState.Absent)
					{
					    containerState = SelectionAction.Null;
					}
					else
					{
					    containerState = SelectionAction.Remove;
					}
				}
			}

			SetRequest(containerState);

			if(containerState == SelectionAction.Remove && Request == SelectionAction.Reinstall)
			{
				SetRequest(SelectionAction.Null);
			}

			foreach (InstallableItemRelation relation in this.Parts)
			{
				InstallableItemFollowingContainer child = relation.Item as InstallableItemFollowingContainer;
				if (child != null)
				{
					child.RefreshRequest();
				}
			}
		}
		

	}
}
