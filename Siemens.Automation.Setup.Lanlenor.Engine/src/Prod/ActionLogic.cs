/*
 * Decides what happens to installable items by mapping a selection request and an item's current
 * install state to an effective action. It answers four questions: whether an item is meant to end
 * up installed, what a request becomes given the state, what a click toggles the request to, and
 * how children's actions and locks sum up for a parent. Every overload that takes enums or lists
 * holds no state and only maps its inputs to a result.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;


using Siemens.Automation.Setup.Lanlenor.Engine.Properties;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	public class ActionLogic
	{
        public static bool IntendsToBeInstalled(InstallableItem item)
        {
            return (item.IsInUse());
        }

		/// <summary>
		/// True unless the action is Remove; with a Null action, only a Local state counts. For
		/// example, (Null, Local) gives true, (Null, Advertise) gives false, (AddLocal, Absent)
		/// gives true and (Remove, Local) gives false.
		/// </summary>
		public static bool IntendsToBeInstalled(SelectionAction action, SelectionState state)
		{
			return (action != SelectionAction.Remove) &&
				((state == SelectionState.Local) ||
				(action != SelectionAction.Null));
		}

		#region GetAction
		/// <summary>
		/// An AddLocal request on Absent stays AddLocal, on Advertise becomes Reinstall, and on any
		/// other state (such as Local) becomes Null because nothing is left to do. Reinstall on
		/// Absent turns into AddLocal. Remove survives only when something is present. A Null
		/// request, or any request not listed, gives Null.
		/// </summary>
		public static SelectionAction GetAction(SelectionAction request, SelectionState state)
		{
			SelectionAction ret = SelectionAction.Null;

			switch (request)
			{
				case SelectionAction.AddLocal:

					if (state == SelectionState.Absent)
						ret = SelectionAction.AddLocal;
					else if (state == SelectionState.Advertise)
						ret = SelectionAction.Reinstall;
					else
						ret = SelectionAction.Null;

					break;


				case SelectionAction.Reinstall:


					if (state == SelectionState.Absent)
						ret = SelectionAction.AddLocal;

					else
						ret = SelectionAction.Reinstall;

					break;

				case SelectionAction.Remove:

					if (state != SelectionState.Absent)
						ret = SelectionAction.Remove;
					break;
			}

			return ret;
		}


		#endregion

		#region ToggleRequest
        public static SelectionAction ToggleRequest(InstallableItem item)
        {
            return ToggleRequest(item.Request, item.State);
        }


		/// <summary>
		/// Cycles the request on each toggle. Null becomes AddLocal on Absent or Advertise, and
		/// Remove on Local. AddLocal becomes Null on Absent and Remove otherwise. Remove becomes
		/// AddLocal on Absent or Advertise, and Null on Local. For a Local item this runs Null,
		/// then Remove, then Null again. A Reinstall request, or a state not listed, yields Null.
		/// </summary>
		public static SelectionAction ToggleRequest(SelectionAction request, SelectionState state)
		{
			SelectionAction ret = SelectionAction.Null;
			switch (request)
			{
				case SelectionAction.Null:

					switch (state)
					{
						case SelectionState.Absent:
							ret = SelectionAction.AddLocal;
							break;

						case SelectionState.Advertise:
							ret = SelectionAction.AddLocal;
							break;

						case SelectionState.Local:
							ret = SelectionAction.Remove;
							break;
					}

					break;


				case SelectionAction.AddLocal:

					switch (state)
					{
						case SelectionState.Absent:
							ret = SelectionAction.Null;
							break;

						case SelectionState.Advertise:
							ret = SelectionAction.Remove;
							break;

						case SelectionState.Local:
							ret = SelectionAction.Remove;
							break;
					}

					break;


				case SelectionAction.Remove:

					switch (state)
					{
						case SelectionState.Absent:
							ret = SelectionAction.AddLocal;
							break;

						case SelectionState.Advertise:
							ret = SelectionAction.AddLocal;
							break;

						case SelectionState.Local:
							ret = SelectionAction.Null;
							break;
					}

					break;
			}

			return ret; ;
		}
		#endregion

		#region GetSumAction
		public static SelectionAction GetSumRequest(List<SelectionAction> listSelections, List<SelectionState> listStates, Boolean bParentIsFolder) {

			SelectionAction actionRet = SelectionAction.Null;

			bool bContainsInstall = listSelections.Contains(SelectionAction.AddLocal);
			bool bContainsReinstall = listSelections.Contains(SelectionAction.Reinstall);
			bool bContainsRemove = listSelections.Contains(SelectionAction.Remove);
			
			// Reinstall is counted as an install, so a child list of {Reinstall, Remove} sums to
			// AddLocal just like {AddLocal, Remove}.
			if (bContainsReinstall == true)  {
				bContainsInstall = true;
			}

			// None of the flags set gives Null, install only gives AddLocal, remove only gives
			// Remove, and a mix of install and remove resolves to AddLocal.
			if (bParentIsFolder) {

				if ((bContainsInstall == false) && (bContainsRemove == false)) {
					actionRet = SelectionAction.Null;
				}
				else if ((bContainsInstall == true) && (bContainsRemove == false)) {
					actionRet = SelectionAction.AddLocal;
				}
				else if ((bContainsInstall == false) && (bContainsRemove == true)) {
					actionRet = SelectionAction.Remove;
				}
				else {
					actionRet = SelectionAction.AddLocal;
				}

			}
			else { // a subfolder or a feature

				if ((bContainsInstall == false) && (bContainsRemove == false)) {
					actionRet = SelectionAction.Null;
				}
				else if ((bContainsInstall == true) && (bContainsRemove == false)) {
					actionRet = SelectionAction.AddLocal;
				}
				else if ((bContainsInstall == false) && (bContainsRemove == true)) {
					actionRet = SelectionAction.Remove;
				}
				else {
					actionRet = SelectionAction.AddLocal;
				}

			}
		
				
	        return actionRet;
        }


		#endregion GetSumAction

		#region GetSumLock
		/// <summary>
		/// For a folder parent, the sum is locked when every entry is true or the list is empty,
		/// and a single false unlocks it; {true, true} gives true and {true, false} gives false.
		/// For a subfolder or feature parent, every branch yields false.
		/// </summary>
		public static bool GetSumLock(List<bool> listSumLocks, Boolean bParentIsFolder) {

			bool bLockRet = false;

			bool bContainsTrue = listSumLocks.Contains(true);
			bool bContainsFalse = listSumLocks.Contains(false);

			if (bParentIsFolder) {

				if ((bContainsTrue == true) && (bContainsFalse == false)) {
					bLockRet = true;
				}
				else if ((bContainsTrue == false) && (bContainsFalse == false)) {
					bLockRet = true;
				}
				else {
					bLockRet = false;
				}
			}
			else { // a subfolder or a feature

				if (bContainsTrue == true) {
					bLockRet = false;
				}
				else if ((bContainsTrue == false) && (bContainsFalse == false)) {
					bLockRet = false;
				}
				else {
					bLockRet = false;
				}
			}

			return bLockRet;
		}

		#endregion GetSumLock
	}
}
