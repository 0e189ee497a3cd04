/*
 * Two unsigned fields in sequential layout, matching the Win32 LASTINPUTINFO record for interop.
 */
using System.Runtime.InteropServices;

namespace EasyInvoice
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }
}
