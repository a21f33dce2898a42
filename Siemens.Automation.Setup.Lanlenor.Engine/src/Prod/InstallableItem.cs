using System; 
using System.Collections.Generic; 
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod {

  #region InstallableItem : IHaveInstallState,INamedElement 
  /// <summary>
  /// Implements a tree item that may aggregate other tree items. 
  /// Every item implements name, action and state properties. 
  /// </summary> 
  /// <seealso cref="ActionLogic"/> 
  public abstract class InstallableItem : MessageSender, IHaveInstallState, IHaveStringRepresentation, INamedElement, ICanChangeInstallState {

    #region protected fields - protected 

    /// <summary>
    /// Both versions stay null until a subclass sets them; GetInstallState treats null as "not
    /// present".
    /// </summary>
    private CVersion m_VersionAvailable;
    private CVersion m_VersionInstalled;
    private SelectionAction m_Request;

    #endregion

    #region IsLocked1 - public
    private Boolean m_IsLocked;
    public Boolean IsLocked1 {
      get { return m_IsLocked; }
      set { m_IsLocked = value; }
    }
    #endregion

    #region IsLocked - public
    /// <summary>
    /// item is locked if it has parts=features all of them are locked so that child feature is no longer installable
    /// </summary>
    public Boolean IsLocked {
      // Own lock is checked first. Otherwise the item counts as locked only when it has parts and
      // no part whose condition is satisfied is unlocked. No parts gives false; parts that all
      // have unsatisfied conditions give true.
      get {
        Boolean isLocked = this.GetIsLockedInternal();
        if (isLocked == false) {
          isLocked = (this.Parts.Count > 0);
          foreach (InstallableItemRelation r in this.Parts) {
            if (r.IsConditionSatisfied) {
              InstallableItem part = r.Item;
              // Recurses through the whole part tree on every read.
              if (part.IsLocked == false) {
                isLocked = false;
                break;
              }
            }
          }
        }
        return isLocked;
      }
    }
    #endregion

    #region LockedBy - public
    private List<InstallableItemLock> m_listLockedByProductFeature = new List<InstallableItemLock>();
    public List<InstallableItemLock> LockedBy {
      get { return m_listLockedByProductFeature; }
      // Copies the given list, so later edits to the caller's list do not reach this item. A null
      // value throws. The getter hands out the live list.
      set { m_listLockedByProductFeature = new List<InstallableItemLock>(value); }
    }

    /// <summary>
    /// Base items never lock themselves; subclasses override this to add their own lock.
    /// </summary>
    protected virtual Boolean GetIsLockedInternal() {
      return false;
    }
    #endregion

    #region ConfirmStateChange - public  
    /// <summary>
    /// confirm a selection state change 
    /// </summary>
    /// <param name="action">the action that shall be confirmed, the related state is automatically derived from the item's state property.</param>
    /// <returns>true, if the selection is allowed, false otherwise.</returns>
    /// <seealso cref="State"/> 
    /// <seealso cref="StateChangeForbiddenReason"/>
    public virtual ReasonDetails ConfirmStateChange(SelectionAction action) {
      // returns ReasonDetails.Allowed, if the statge change action is allowed for the item along with its current state. 
      return new ReasonDetails(StateChangeForbiddenReason.Allowed, this);
    }
    #endregion

    #region IsInUse - public 
    /// <summary>
    /// check, if the item intends to install or already covered by any setup that intends to install. 
    /// </summary>
    public virtual Boolean IsInUse() {
      return ActionLogic.IntendsToBeInstalled(this.Action, this.State);
    }
    #endregion

    #region SetAction - public
    /// <summary>
    /// Set new selection state. 
    /// </summary>
    /// <returns>true if set, false if not set</returns>
    public virtual ReasonDetails SetRequest(SelectionAction request) {
      // set default value
      ReasonDetails reasonDetails = new ReasonDetails(StateChangeForbiddenReason.Allowed, this); 
      // Paired with RestoreContext below, which runs on both the allowed and the forbidden path.
      base.SetContext("SetRequest()"); 
      // Captured before m_Request is overwritten, because Action is derived from Request. These
      // become the "previous" values in the event.
      SelectionAction previousRequest = this.Request;
      SelectionAction previousAction = this.Action;

      // Computed from the new request without storing it, so ConfirmStateChange can judge the
      // result first.
      SelectionAction proposedAction = ActionLogic.GetAction(request, this.State);
      // skip unnecessary property change events 
      if (proposedAction != previousAction || request != previousRequest) {
        // now check, if the action is allowed for the item
        reasonDetails = this.ConfirmStateChange(proposedAction);
        // Any other reason leaves the request untouched and is returned to the caller.
        if (reasonDetails.Reason == StateChangeForbiddenReason.Allowed ) {
          m_Request = request;
          string prefix = Name;
          // Walks up to the top-most container. For B inside A inside R the prefix is "R\B";
          // intermediate levels are left out. An item without a container logs just its own name.
          InstallableItem f = FirstContainer;
          while (f != null && f.FirstContainer != null) {
            f = f.FirstContainer;
          }
          if (f != null) {
            prefix = string.Format(@"{0}\{1}", f.Name, Name);
          }
          // Logged after m_Request is set, so Request and Action show the new values.
          this.RaiseLogMessage(string.Format("{0} -> State:{1}; Request:{2}; Action:{3}", prefix, this.State, this.Request, this.Action));
          this.OnSelectionStateChanged(this, new SelectionStateChangedEventArgs(this.State, previousRequest, previousAction, m_Request, proposedAction));
        }
      }
      this.RestoreContext();
      return reasonDetails;
    }

    /// <summary> 
    /// toggle selection of the setup unit arbitrarily.
    /// </summary> 
    public virtual ReasonDetails ToggleRequest() {
      // Goes through SetRequest, so the toggle is still confirmed and raises the event.
      SelectionAction proposedAction =  ActionLogic.ToggleRequest(this);
      return this.SetRequest(proposedAction);
    }
    #endregion

    #region events - public 

    #region ProductFeatureStateChanged 
    /// <summary>
    /// denote the event 'SelectionStateChanged'
    /// </summary> 
    public event EventHandler<SelectionStateChangedEventArgs> SelectionStateChanged;
    protected virtual void OnSelectionStateChanged(object sender, SelectionStateChangedEventArgs e) {
      // With no subscribers the delegate is null.
      if (null != this.SelectionStateChanged)
        SelectionStateChanged(sender, e);
    }
    #endregion 

    #endregion 

    #region Containers,Parts - public

    private InstallableItemList m_Containers = new InstallableItemList();
    /// <summary> 
    /// List of containing items. 
    /// </summary>
    public InstallableItemList Containers {
      get { return m_Containers; }
    }

    private InstallableItemRelationList m_Parts = new InstallableItemRelationList();
    /// <summary> 
    /// List of child items. 
    /// </summary>
    public InstallableItemRelationList Parts {
      get { return m_Parts; }
    }

    /// <summary> 
    /// First container of the installable item.
    /// </summary>
    public InstallableItem FirstContainer {
      get {
        // Returns the first item in enumeration order, or null when the list is empty.
        foreach (InstallableItem firstContainer in this.Containers) {
          return firstContainer;
        }
        return null;
      }
    }

    public InstallableItem FirstPart {
      get {
        // Ignores the relation condition and returns the first part even when its condition is not
        // satisfied.
        foreach (InstallableItemRelation firstPart in this.Parts) {
          return firstPart.Item;
        }
        return null;
      }
    }

    #endregion

    #region Version - public

    public CVersion VersionAvailable {
      get { return m_VersionAvailable; }
      protected set { m_VersionAvailable = value; }
    }

    public CVersion VersionInstalled {
      get { return m_VersionInstalled; }
      protected set { m_VersionInstalled = value; }
    }
    #endregion 

    #region InstallState - public

    public InstallState InstallState {
      get { return this.GetInstallState(); }
    }

    /// <summary>
    /// Both versions null gives Unknown. Only available gives Absent. Equal gives Installed, a
    /// newer available gives IsUpdatable, and anything else gives IsSupersedable. The base never
    /// yields IsUpgradable.
    /// </summary>
    protected virtual InstallState GetInstallState() {
      InstallState installState = InstallState.Unknown;
      if (this.VersionInstalled == null) {
        if (this.VersionAvailable != null) {
          installState = InstallState.Absent;
        }
      } else if (this.VersionAvailable == this.VersionInstalled) {
        installState = InstallState.Installed;
      } else if (this.VersionAvailable > this.VersionInstalled) {
        installState = InstallState.IsUpdatable;
      } else {
        installState = InstallState.IsSupersedable;
      }
      return installState;
    }

    #endregion

    #region Name - voidic

    public String Name { get { return this.GetName(); } }

    protected abstract String GetName();
    #endregion 

    #region abstract public methods 

    /// <summary> Query install state of item. The state must represent the actual state on disk without pending statges that may exits, 
    /// if a pended uninstallation or upgrade did not yet run. For pending state, the member <c>Request</c> is to be queried as well. 
    /// </summary>
    /// <seealso cref="Request"/>
    public abstract void RefreshInstallState();

    #endregion

    #region protected methods - protected 

    /// <summary>
    /// returns String representation of InstallableItem objects. 
    /// </summary>
    public virtual List<String> GetStringRepresentation() {
      List<String> l = new List<string>();
      l.Add(this.ToString());
      return l; 
    }
    #endregion

    #region SelectionState - voidic
    public virtual String GetSelectionStateString() {
      // The name goes first through index {3}.
      return String.Format("{3};Installed: {0}; Request: {1}; Action: {2};", this.State, this.Request, this.Action, GetName(), this.GetType().Name);
    }
    #endregion 

    #region State - public 

    /// <summary> 
    /// Query actual installation state. 
    /// </summary>
    /// <seealso cref="Request"/> 
    /// <seealso cref="Action"/> 
    public SelectionState State {
      get { 
        SelectionState state = SelectionState.Absent;
        // Recomputed on every read from the virtual GetInstallState. Installed and IsSupersedable
        // map to Local, IsUpdatable and IsUpgradable map to Advertise, and Unknown and Absent stay
        // Absent.
        switch (this.InstallState) {
          case InstallState.Installed:
          case InstallState.IsSupersedable:
            state = SelectionState.Local;
            break;
          case InstallState.IsUpdatable:
          case InstallState.IsUpgradable:
            state = SelectionState.Advertise;
            break;
          default: 
            break; 
        }
        return state; 
      }
    }

    #endregion

    #region Action - voidic 

    /// <summary> 
    /// Query actual action. Need to query <c>Request</c> explicitly.
    /// </summary>
    /// <seealso cref="Request"/> 
    /// <seealso cref="State"/> 
    public SelectionAction Action {
      // Not stored; re-derived from Request and State on every read.
      get { return GetActionInternal(); }
    }

    #endregion

    #region Request - voidic
    
    /// <summary> 
    /// Query requested ingredient. 
    /// </summary>
    /// <seealso cref="Action"/> 
    /// <seealso cref="SetRequest(SelectionAction)"/> 
    public SelectionAction Request {
      get { return GetRequestInternal(); }
    }

    #endregion

    /// <summary>
    /// Provide default implementation on action-state relation in case, the member property <c>Request</c> is called. 
    /// </summary> 
    /// <seealso cref="Request"/> 
    protected virtual SelectionAction GetActionInternal() {
      return ActionLogic.GetAction(this.Request, this.State);
    }

    /// <summary> 
    /// Provide default implementation for <c>Request</c> property query.
    /// </summary>
    /// <seealso cref="Request"/> 
    protected virtual SelectionAction GetRequestInternal() {
      return m_Request;
    }

  }
  #endregion

}
