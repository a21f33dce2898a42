// Stand-in for Siemens.Automation.Setup.Core.LogMessageSeverity of the maker's library (not served anywhere).
// Written from the engine's callers: every name they use, grouped in four levels; aliases share a value.
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Severity of a log message. Lower values are more important; a log level of n writes messages up to n.
    /// </summary>
    public enum LogMessageSeverity
    {
        // level 0: always written
        Error = 0, ERROR = 0, LogError = 0, FatalError = 0, Fatal = 0, Critical = 0,
        Header = 0, Footer = 0, Entry = 0, Exit = 0, Startup = 0, Complete = 0, Blank = 0, Off = 0,
        _Summary = 0, Stamp = 0, Report = 0, Important = 0, Information_HighPriority = 0, Attention = 0,
        Start = 0, End = 0, END = 0, Body = 0, Success = 0, RawInfo = 0,
        // level 1
        Warning = 1, Warn = 1, Notice = 1, Notification = 1,
        // level 2
        Information = 2, Info = 2, INFORM = 2, Action = 2, ActionEnd = 2, StartProcessing = 2, EndProcessing = 2,
        Information_OptionalInformation = 2,
        // level 3
        Verbose = 3, VERBOSE = 3, Fine = 3, Trace = 3, DIAGNOSTIC = 3,
        // level 4
        Debug = 4, DebugInfo = 4, DebugBegin = 4, DebugEnd = 4, DebugRegistry = 4, Internal = 4,
        VeryVerbose = 4, LogSuperVerbose = 4
    }
}
