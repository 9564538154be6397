/*
 * Declares a log-update callback taking one description string, marshalled as a COM BSTR.
 */
using System.Runtime.InteropServices;

#pragma warning disable CS1591

namespace EurombusOPCManagerLib
{
    #pragma warning disable S1133
    public delegate void _IEurombusOPCEvents_EurombusOPCOnLogUpdateEventHandler([MarshalAs(UnmanagedType.BStr)] string Description);
    #pragma warning restore S1133
}

#pragma warning restore CS1591
