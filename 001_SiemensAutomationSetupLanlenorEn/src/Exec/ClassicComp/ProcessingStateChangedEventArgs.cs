namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    public class ProcessingStateChangedEventArgs : System.EventArgs
    {
    }
}
