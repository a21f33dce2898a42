/*
 * Maps installer selection data to the image key strings used for tree nodes: one family returns
 * state icon keys from a feature's installed state and pending action, another returns checkbox
 * keys from its request, lock flag and the command-line ARP mode. Keys are names of NodeIconMode
 * or NodeCheckMode values, in places extended with Radio or Locked suffixes, and Unknown stands
 * for input no branch handles. The Sum methods combine several features shown on one node into a
 * single key.
 */
using System;
using System.Collections.Generic;

using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{

    // get state and selection 
    public class TreeLogic
    {

        /// <summary>
        /// ouput state image key
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string GetStateImageKey(InstallableItem item)
        {
            NodeIconMode mode = NodeIconMode.Unknown;

            if (item != null)
            {
                // The item is cast straight to ProductFeature, so callers must pass a feature; a
                // folder feature shows the folder icon whatever its state.
                if (((ProductFeature)item).IsFolderFeature)
                {
                    mode = NodeIconMode.Folder;
                }
                else
                {
                    // State picks the row and Action the column: for example Absent with AddLocal
                    // shows Install, Local with Reinstall shows Repair, and Advertise with Null
                    // shows Problem; any state or action value not listed leaves Unknown.
                    switch (item.State)
                    {
                        case SelectionState.Absent:
                            switch (item.Action)
                            {
                                case SelectionAction.Null:
                                case SelectionAction.Remove:
                                    mode = NodeIconMode.NotInstalled;
                                    break;
                                case SelectionAction.AddLocal:
                                case SelectionAction.Reinstall:
                                    mode = NodeIconMode.Install;
                                    break;
                            }
                            break;

                        case SelectionState.Advertise:
                            switch (item.Action)
                            {
                                case SelectionAction.Null:
                                    mode = NodeIconMode.Problem;
                                    break;
                                case SelectionAction.AddLocal:
                                case SelectionAction.Reinstall:
                                    mode = NodeIconMode.Upgrade;
                                    break;
                                case SelectionAction.Remove:
                                    mode = NodeIconMode.Uninstall;
                                    break;
                            }
                            break;

                        case SelectionState.Local:
                            switch (item.Action)
                            {
                                case SelectionAction.Null:
                                    mode = NodeIconMode.Installed;
                                    break;
                                case SelectionAction.AddLocal:
                                case SelectionAction.Reinstall:
                                    mode = NodeIconMode.Repair;
                                    break;
                                case SelectionAction.Remove:
                                    mode = NodeIconMode.Uninstall;
                                    break;
                            }
                            break;
                    }
                }
            }

            return mode.ToString();
        }


        /// <summary>
        /// alt method for selection state
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static string GetStateImageKey(SelectionState state)
        {
            // Uses the installed state alone, without a pending action, mapping Advertise to
            // Problem as the item overload does when no action is set.
            NodeIconMode mode = NodeIconMode.Unknown;

            switch (state)
            {
                case SelectionState.Absent:
                    mode = NodeIconMode.NotInstalled;
                    break;
                case SelectionState.Advertise:
                    mode = NodeIconMode.Problem;
                    break;
                case SelectionState.Local:
                    mode = NodeIconMode.Installed;
                    break;
            }
            return mode.ToString();
        }

        /// <summary>
        /// alt method for selection action
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static string GetStateImageKey(SelectionAction action)
        {
            NodeIconMode mode = NodeIconMode.Unknown;

            // Null and any other unlisted action give Unknown; Reinstall maps to Repair here, as
            // it does for a Local item above.
            switch (action)
            {
                case SelectionAction.AddLocal:
                    mode = NodeIconMode.Install;
                    break;
                case SelectionAction.Reinstall:
                    mode = NodeIconMode.Repair;
                    break;
                case SelectionAction.Remove:
                    mode = NodeIconMode.Uninstall;
                    break;
            }
            return mode.ToString();
        }

        

        public static string GetStateImageKey(Siemens.Automation.Setup.Core.InstallState state)
        {
            NodeIconMode mode = NodeIconMode.Unknown;
            // InstalledOlder and InstalledNewer have their own icon keys, while InstalledSame
            // shares Installed with a Local selection state.
            switch (state)
            {
                case Core.InstallState.NotInstalled:
                    mode = NodeIconMode.NotInstalled;
                    break;
                case Core.InstallState.InstalledOlder:
                    mode = NodeIconMode.InstalledOlder;
                    break;
                case Core.InstallState.InstalledSame:
                    mode = NodeIconMode.Installed;
                    break;
                case Core.InstallState.ProblemState:
                    mode = NodeIconMode.Problem;
                    break;
                case Core.InstallState.InstalledNewer:
                    mode = NodeIconMode.InstalledNewer;
                    break;
            }

            return mode.ToString();
        }


        public static string GetStateImageKeySum(List<ProductFeature> oProductFeaturesOfNode)
        {
            // The loop keeps the strongest icon so far in oLastOne, ranked by the numeric order of
            // NodeIconMode; an empty list returns Unknown.
            string rc = NodeIconMode.Unknown.ToString();
            NodeIconMode oLastOne = NodeIconMode.Unknown;
            foreach (ProductFeature oProductFeature in oProductFeaturesOfNode)
            {
                try
                {
                    string sKey = GetStateImageKey(oProductFeature);
                    // The key is parsed back into the enum so it can be compared; a failure here,
                    // or an invalid cast in GetStateImageKey, is logged as an error and that
                    // feature is skipped.
                    NodeIconMode mode = (NodeIconMode)Enum.Parse(typeof(NodeIconMode), sKey, true);

                    //for a relation feature we don't want to show a icon when the action of the relation feature is UNSET or INSTALL
                    if (oProductFeature.IsTbRFeature)
                    {
                        // A relation feature never raises the icon by enum order: it only turns
                        // its own Install or Uninstall into Repair, and only while the result so
                        // far is not Install or Uninstall. For example, Installed followed by a
                        // relation feature showing Install gives Repair.
                        switch (oLastOne)
                        {
                            case NodeIconMode.Install: break;
                            case NodeIconMode.Uninstall: break;
                            default:
                                {
                                    if (mode == NodeIconMode.Uninstall || mode == NodeIconMode.Install)
                                        oLastOne = NodeIconMode.Repair;
                                    break;
                                }
                        }
                    }
                    else if (mode > oLastOne)
                    {
                        oLastOne = mode;
                    }
                }
                catch (Exception e)
                {
                    MessageSender sender = new MessageSender("TreeLogic");

                    sender.SetContext("GetStateImageKeySum()");

                    sender.RaiseLogMessage(LogMessageSeverity.Error, e);
                }
            }

            rc = oLastOne.ToString();

            return rc;
        }



        /// <summary>
        /// output state image key for checkbox
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string GetCheckImageKey(InstallableItem item)
        {
            NodeCheckMode mode = NodeCheckMode.Unknown;

            if (item != null)
            {
                // The request wins over the installed state: AddLocal or Reinstall shows checked
                // and Remove unchecked, and only without one of these does a Local state show
                // checked and Advertise indeterminate; each result has a Locked variant when the
                // item is locked.
                if (item.Request == SelectionAction.AddLocal || item.Request == SelectionAction.Reinstall)
                {
                    mode = item.IsLocked ? NodeCheckMode.CheckedLocked : NodeCheckMode.Checked;
                }
                else if (item.Request == SelectionAction.Remove)
                {
                    mode = item.IsLocked ? NodeCheckMode.UncheckedLocked : NodeCheckMode.Unchecked;
                }
                else if (item.State == SelectionState.Local)
                {
                    mode = item.IsLocked ? NodeCheckMode.CheckedLocked : NodeCheckMode.Checked;
                }
                else if (item.State == SelectionState.Advertise)
                {
                    mode = item.IsLocked ? NodeCheckMode.IndeterminateLocked : NodeCheckMode.Indeterminate;
                }
                else
                {
                    mode = item.IsLocked ? NodeCheckMode.UncheckedLocked : NodeCheckMode.Unchecked;
                }
            }

            return mode.ToString();
        }


        /// <summary>
        /// output state image key for checkbox
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string GetCheckImageKey(ProductFeature item)
        {
            NodeCheckMode mode = NodeCheckMode.Unknown;
            if (item != null)
            {
                // Same order of tests as the InstallableItem overload, but in ARP mode Checked and
                // Unchecked swap places, for example a Remove request shows Checked; Indeterminate
                // is the same in both modes.
                if (!Installer.CommandLine.ARPMode)
                {
                    if (item.Request == SelectionAction.AddLocal || item.Request == SelectionAction.Reinstall)
                    {
                        mode = NodeCheckMode.Checked;
                    }
                    else if (item.Request == SelectionAction.Remove)
                    {
                        mode = NodeCheckMode.Unchecked;
                    }
                    else if (item.State == SelectionState.Local)
                    {
                        mode = NodeCheckMode.Checked;
                    }
                    else if (item.State == SelectionState.Advertise)
                    {
                        mode = NodeCheckMode.Indeterminate;
                    }
                    else
                    {
                        mode = NodeCheckMode.Unchecked;
                    }
                }
                else
                {
                    if (item.Request == SelectionAction.AddLocal || item.Request == SelectionAction.Reinstall)
                    {
                        mode = NodeCheckMode.Unchecked;
                    }
                    else if (item.Request == SelectionAction.Remove)
                    {
                        mode = NodeCheckMode.Checked;
                    }
                    else if (item.State == SelectionState.Local)
                    {
                        mode = NodeCheckMode.Unchecked;
                    }
                    else if (item.State == SelectionState.Advertise)
                    {
                        mode = NodeCheckMode.Indeterminate;
                    }
                    else
                    {
                        mode = NodeCheckMode.Checked;
                    }
                }
            }

            string ret = mode.ToString();

            if (item != null)
            {
                // Features with toggle relations get a radio key: Checked becomes CheckedRadio and
                // Unchecked becomes UncheckedRadio, while Indeterminate contains no match and
                // stays as it is.
                if (item.RelationToggle.Count > 0) ret = ret.Replace("ecked", "eckedRadio");

                // Locked is appended after the radio replacement, giving keys such as
                // UncheckedRadioLocked; a null item returns plain Unknown.
                if (item.IsLocked) ret += "Locked";
            }

            return ret;
        }

        public static string GetCheckImageKeySum(List<ProductFeature> oProductFeaturesOfNode)
        {
            string rc = "";
            bool bToBeInstall = false;
            bool bAllToBeInstalled = true;
            bool bAnyLocked = false;
            bool bAllLocked = true;
            bool isParentNode = false;
            bool isARPModeActuallySet = Installer.CommandLine.ARPMode;
            List<ProductFeature> oFeaturesWithSameIcon = new List<ProductFeature>();
            List<ProductFeature> oRealFeature = new List<ProductFeature>();
            // Folder features contribute only their recursive children and mark the node as a
            // parent node. Other features, except relation features, contribute themselves plus
            // their children, and only they count as real features for the lock check. Relation
            // features are left out entirely.
            foreach (ProductFeature f in oProductFeaturesOfNode)
            {
                if (f.IsFolderFeature)
                {
                    oFeaturesWithSameIcon.AddRange(f.ChildFeaturesRecursive);
                    isParentNode = true;
                }
                else if (!f.IsTbRFeature)
                {
                    oFeaturesWithSameIcon.Add(f);
                    oFeaturesWithSameIcon.AddRange(f.ChildFeaturesRecursive);
                    oRealFeature.Add(f);
                }
            }
            // An empty collected list leaves bToBeInstall false and both all-flags true.
            foreach (ProductFeature f in oFeaturesWithSameIcon)
            {
                if (ActionLogic.IntendsToBeInstalled(f))
                    bToBeInstall = true;
                else
                    bAllToBeInstalled = false;

                if (f.IsLocked)
                    bAnyLocked = true;
                else
                    bAllLocked = false;

            }

            // For a parent node the result is Checked when every collected feature intends to be
            // installed, Indeterminate when only some do, and Unchecked when none do, with Checked
            // and Unchecked swapped in ARP mode. For example, three children of which one intends
            // to install give Indeterminate in either mode.
            if (isParentNode == true)
            {
                if (!isARPModeActuallySet)
                {
                    if (bToBeInstall && bAllToBeInstalled)
                        rc = NodeCheckMode.Checked.ToString();
                    else if (bToBeInstall && bAllToBeInstalled == false)
                        rc = NodeCheckMode.Indeterminate.ToString();
                    else
                        rc = NodeCheckMode.Unchecked.ToString();
                }
                else
                {
                    if (bToBeInstall && bAllToBeInstalled)
                        rc = NodeCheckMode.Unchecked.ToString();
                    else if (bToBeInstall && bAllToBeInstalled == false)
                        rc = NodeCheckMode.Indeterminate.ToString();
                    else
                        rc = NodeCheckMode.Checked.ToString();
                }

                // Locked is added only when every collected feature is locked, which also holds
                // when the collected list is empty, giving for instance UncheckedLocked.
                if (bAllLocked == true)
                {
                    rc += "Locked";
                }
            }
            else
            {
                // Without a folder, one feature intending to install is enough for Checked outside
                // ARP mode, while in ARP mode Checked means none of them intends to; so an empty
                // list gives Unchecked normally and Checked in ARP mode.
                if ((bToBeInstall && !isARPModeActuallySet)||(!bToBeInstall && isARPModeActuallySet))
                    rc = NodeCheckMode.Checked.ToString();
                else
                    rc = NodeCheckMode.Unchecked.ToString();

                // Only the real features are tested for the lock, not their children, and one
                // locked feature is enough to append Locked.
                foreach (ProductFeature f in oRealFeature)
                {
                    if (f.IsLocked)
                    {
                        rc += "Locked";
                        break;
                    }
                }
            }

            return rc;
        }
    }

}
