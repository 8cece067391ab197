/*
 * Finds a file's MIME type from its content alone by reading up to its first 256 bytes and passing
 * them to the Windows urlmon FindMimeFromData call, with no URL or proposed type. A nonzero result
 * or any exception gives "unknown/unknown".
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Calranex.Utility
{
    public static class FileMimeType
    {
        [DllImport(@"urlmon.dll", CharSet = CharSet.Auto)]
        private static extern uint FindMimeFromData(
                                                    uint pBC,
                                                    [MarshalAs(UnmanagedType.LPStr)] String pwzUrl,
                                                    [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 3)] byte[] pBuffer,
                                                    uint cbSize,
                                                    [MarshalAs(UnmanagedType.LPStr)] String pwzMimeProposed,
                                                    uint dwMimeFlags,
                                                    out IntPtr ppwzMimeOut,
                                                    uint dwReserverd
                                                    );

        public static string GetMimeFromFile(string filename)
        {
            // This check sits outside the try block, so a missing file throws
            // FileNotFoundException instead of returning the fallback type.
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(filename + " not found");
            }
            byte[] buffer = new byte[256];
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                if (fs.Length >= 256)
                {
                    fs.Read(buffer, 0, 256);
                }else
                {
                    // The buffer shrinks to the file length so the size passed to the native call
                    // matches the bytes read, e.g. a 100-byte file yields a 100-byte buffer.
                    Array.Resize(ref buffer, (int)fs.Length);
                    fs.Read(buffer, 0, (int)fs.Length);
                }
            }
            try
            {
                IntPtr mimeTypePtr;
                // The call returns an HRESULT, where zero means success and any other value is
                // treated as failure.
                if (FindMimeFromData(0, null, buffer, (uint)buffer.Length, null, 0, out mimeTypePtr, 0) != 0)
                {
                    return "unknown/unknown";
                }
                // The string is copied into managed memory before the COM-allocated pointer is
                // freed, so the result stays valid afterwards.
                string ret = Marshal.PtrToStringUni(mimeTypePtr);
                Marshal.FreeCoTaskMem(mimeTypePtr);
                return ret;
            }
            catch
            {
                return "unknown/unknown"; //set to this when id fails
            }
        }
    }
}
