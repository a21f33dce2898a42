// Stand-in for Siemens.Automation.Setup.Core.LogMessageSeverity of the maker's library (not served anywhere).
// Written from the engine's callers: every name they use, grouped in four levels; aliases share a value.
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Severity of a log message. Lower values are more important; a log level of n writes messages up to n.
    /// </summary>
    public enum LogMessageSeverity
    {
        // level 0: always written; errors are 0, the other always-written messages -1 so that the LogFile can count errors
        Error = 0, ERROR = 0, LogError = 0, FatalError = 0, Fatal = 0, Critical = 0,
        Header = -1, Footer = -1, Entry = -1, Exit = -1, Startup = -1, Complete = -1, Blank = -1, Off = -1,
        _Summary = -1, Stamp = -1, Report = -1, Important = -1, Information_HighPriority = -1, Attention = -1,
        Start = -1, End = -1, END = -1, Body = -1, Success = -1, RawInfo = -1, Report2 = -1, Report3 = -1,
        // level 1
        Warning = 1, Warn = 1, Notice = 1, Notification = 1,
        // level 2
        Information = 2, Info = 2, INFORM = 2, Action = 2, ActionEnd = 2, StartProcessing = 2, EndProcessing = 2,
        Information_OptionalInformation = 2,
        // level 3
        Verbose = 3, VERBOSE = 3, Fine = 3, Trace = 3, DIAGNOSTIC = 3, Verbose2 = 3,
        // level 4
        Debug = 4, DebugInfo = 4, DebugBegin = 4, DebugEnd = 4, DebugRegistry = 4, Internal = 4,
        VeryVerbose = 4, LogSuperVerbose = 4
    }
}
