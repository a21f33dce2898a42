namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    /// <summary>
    /// Change of the processing state of the classic component management (the event data of ProcessingStateChangedHandler).
    /// </summary>
    public class ProcessingStateChangedEventArgs : System.EventArgs
    {
    }
}
