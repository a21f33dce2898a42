namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    /// <summary>
    /// action to do when LANLENOR_AddOn has a invalid signature
    /// </summary>
    public enum InvalidAddOnFormSignature
    {
        /// <summary>
        /// Members have no explicit values, so Warning is 0 and is the default of this enum.
        /// </summary>
        Warning,
        Error,
        NoAction
    }
}
