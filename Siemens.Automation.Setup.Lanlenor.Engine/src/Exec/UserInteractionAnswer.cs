namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
    /// <summary>
    /// User can select on of the four values as answer for situations
    /// where an error occurs and the user must decide what continue to do.
    /// </summary>
    public enum UserInteractionAnswer
    {
        /// <summary>
        /// Cancel the whole setup session
        /// </summary>
        Cancel = 0,
        /// <summary>
        /// Skip the current step and continue
        /// </summary>
        Skip = 1,
        /// <summary>
        /// Retry to execute the current step
        /// </summary>
        Retry = 2,
        /// <summary>
        /// Pause any further execution and insert a new checkpoint record
        /// </summary>
        Pause = 3
    }
}
