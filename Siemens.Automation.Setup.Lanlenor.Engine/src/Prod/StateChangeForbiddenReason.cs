namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	/// <summary>
	/// Represents the reason, why something isn't allowed in installer's engine. 
	/// Example: Conditions, Dependencies, Behavior of Items, or something different
	/// </summary>
	public class StateChangeForbiddenReason : Reason
	{

		#region Constructor
		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="value">Integer value which will be associated with this reason</param>
		/// <param name="friendlyName">Readable name of this reason</param>
		protected StateChangeForbiddenReason(int value, string friendlyName) : base(value, friendlyName) { }
		#endregion Constructor

		#region Implementation of Reason

		///<summary> The State change is allowed </summary>
		public static readonly StateChangeForbiddenReason Allowed = new StateChangeForbiddenReason(100, "Allowed (is not forbidden)");

		///<summary> The State change is not allowed because the Component is not uninstallable </summary>
		public static readonly StateChangeForbiddenReason NotUninstallable = new StateChangeForbiddenReason(101, "Item is not uninstallable in general");
	
		///<summary> The State change is not allowed because of condition evaluation </summary>
		public static readonly StateChangeForbiddenReason Condition = new StateChangeForbiddenReason(102, "An condition is the reason of forbidding");

		///<summary> The State change is not allowed because of dependecies</summary>
		public static readonly StateChangeForbiddenReason Dependency = new StateChangeForbiddenReason(103, "An dependency is the reason of forbidding");

		///<summary> The State change is not allowed because information about its execution is missing</summary>
		public static readonly StateChangeForbiddenReason DontKnowHow = new StateChangeForbiddenReason(104, "Missing information about state's change execution");

		///<summary> The State change is not allowed because resources for it are missing</summary>
		public static readonly StateChangeForbiddenReason DontHaveMedia = new StateChangeForbiddenReason(105, "Missing resources for state's change");

		///<summary> The State change is not allowed because a bigger version of the item is already present</summary>
		public static readonly StateChangeForbiddenReason BiggerVersionPresent = new StateChangeForbiddenReason(106, "An bigger version of the item is already present");

		///<summary> The State change is not allowed because a bigger edition of the item is already present</summary>
		public static readonly StateChangeForbiddenReason BiggerEditionPresent = new StateChangeForbiddenReason(107, "An bigger edition of the item is already present");

		///<summary> The State change is not allowed because the state is not changeable because of changable state of parts</summary>
		public static readonly StateChangeForbiddenReason BecauseOfPartsBehavior = new StateChangeForbiddenReason(108, "State of item is not changeable because of changeable state of the parts of it");

		///<summary> The State change is not allowed because the item is in use by other items </summary>
		public static readonly StateChangeForbiddenReason IsInUse = new StateChangeForbiddenReason(109, "Item is not removable because some other items still referencing this item");

		///<summary> The State change is not allowed because the item is already requested for another action in the same dependency call </summary>
		public static readonly StateChangeForbiddenReason InfiniteLoop = new StateChangeForbiddenReason(110, "This item is already requested for another action in the same dependency call");

		///<summary> The State change is not allowed because the state change is requested already </summary>
		public static readonly StateChangeForbiddenReason AlreadyRequested = new StateChangeForbiddenReason(111, "This action is already requested");

		///<summary> The State change is not allowed because of condition evaluation </summary>
		public static readonly StateChangeForbiddenReason StateCondition = new StateChangeForbiddenReason(112, "An condition is the reason of forbidding. Condition contains evalutation of the InstallableItem state");

		#endregion Implementation of Reason

	}

}
