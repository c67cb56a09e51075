/*
 * Managed layout of the Win32 NETRESOURCE structure, kept sequential for marshalling; with no
 * CharSet given, the strings marshal as ANSI.
 */
using System.Runtime.InteropServices;

namespace GARLALIX
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NETRESOURCE
    {
        public uint dwScope;
        public uint dwType;
        public uint dwDisplayType;
        public uint dwUsage;
        public string lpLocalName;
        public string lpRemoteName;
        public string lpComment;
        public string lpProvider;
    }
}
