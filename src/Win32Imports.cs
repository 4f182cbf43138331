using System;
using System.Runtime.InteropServices;

// access to the necessary low-level routines for extracting file version information 
public class Win32Imports
{
    /// <summary>
    /// Fills infoBuffer with the version block; size should come from GetFileVersionInfoSize.
    /// </summary>
    [
        DllImport("version.dll", EntryPoint = "GetFileVersionInfo")
    ]
    public static extern bool GetFileVersionInfo(
        String sFileName,            
        int handle,    
        int size,      
        byte[] infoBuffer);

    /// <summary>
    /// Returns zero when the file has no version resource.
    /// </summary>
    [
        DllImport("version.dll", EntryPoint = "GetFileVersionInfoSize")
    ]
    public static extern int GetFileVersionInfoSize(
        String sFileName,            
        out int handle);

    /// <summary>
    /// String overload, for string-valued sub-blocks. The value lies inside pBlock, so it is
    /// copied out through the pointer overload while the block is pinned, and nothing frees it.
    /// </summary>
    public static bool VerQueryValue(
        byte[] pBlock,
        string pSubBlock,
        out string pValue,
        out uint len)
    {
        GCHandle pin = GCHandle.Alloc(pBlock, GCHandleType.Pinned);
        try
        {
            IntPtr p;
            bool found = VerQueryValue(pBlock, pSubBlock, out p, out len);
            pValue = found ? Marshal.PtrToStringAnsi(p) : null;
            return found;
        }
        finally
        {
            pin.Free();
        }
    }

    /// <summary>
    /// Pointer overload, for binary sub-blocks such as the root or translation table.
    /// </summary>
    [
        DllImport("version.dll", EntryPoint = "VerQueryValue")
    ]
    public static extern bool VerQueryValue(
        [MarshalAs(UnmanagedType.LPArray)]
        byte[] pBlock,
        string pSubBlock,
        out IntPtr pValue,
        out uint len);
}
