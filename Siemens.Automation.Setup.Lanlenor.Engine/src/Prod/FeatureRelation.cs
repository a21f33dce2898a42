/*
 * Declares the kinds of relation between features and the interface of items whose selection can
 * change. Callers read the current State, the pending Request, the Action and the lock. They
 * submit a change by setting, toggling or confirming a request, and each of these three returns
 * ReasonDetails.
 */
using System;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    #region enums

    /// <summary>
    /// Kinds of relations between features.
    /// </summary>
    public enum FeatureRelationType
    {
        Requires   = 0,
        Toggles    = 1,
        Forbids    = 2,
        Sync       = 3,
        LPRequires = 4
    }
    #endregion

    #region interfaces

    /// <summary>
    /// An item whose install state can be changed.
    /// </summary>
    public interface ICanChangeInstallState
    {
        SelectionState State { get; }

        SelectionAction Request { get; }

        bool IsLocked { get; }

        SelectionAction Action { get; }

        ReasonDetails SetRequest(SelectionAction request);

        ReasonDetails ToggleRequest();

        ReasonDetails ConfirmStateChange(SelectionAction action);

        event EventHandler<SelectionStateChangedEventArgs> SelectionStateChanged;
    }
    #endregion
}
