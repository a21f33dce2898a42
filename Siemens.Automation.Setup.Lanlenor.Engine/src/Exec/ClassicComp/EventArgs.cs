/*
 * Declares two event-handler delegates in the usual sender-plus-arguments form, one for messages
 * and one for processing-state changes.
 */
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    #region MessageHandler

    public delegate void MessageHandler(object sender, MessageEventArgs e);

    #endregion

    #region ProcessingStateChangedHandler

    public delegate void ProcessingStateChangedHandler(object sender, ProcessingStateChangedEventArgs e);
    #endregion

}
