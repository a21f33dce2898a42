using System;
using System.Runtime.InteropServices;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    };

    internal enum RevocationCheckFlags
    {
        None = 0x00000000,
        WholeChain = 0x00000001
    };

    internal enum UIContext
    {
        Execute,
        Install
    };

    /// <summary>
    /// Sequential layout with Pack 4 keeps the low and high 32-bit halves in the order native
    /// FILETIME uses.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct _FILETIME
    {
        public UInt32 dwLowDateTime;
        public UInt32 dwHighDateTime;
    }

    internal enum StateAction
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    };

    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no member.
    /// </summary>
    internal enum UiChoice
    {
        All = 1,
        NoUI, // Do not display UI.
        NoBad, // Do not display UI if signature is bad.
        NoGood // Do not display UI if signature is good.
    };

    /// <summary>
    /// Also starts at 1, so 0 is not a valid choice.
    /// </summary>
    internal enum UnionChoice
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    };
}
