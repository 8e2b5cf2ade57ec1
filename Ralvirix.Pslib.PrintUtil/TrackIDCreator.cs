/*
 * Gets a track ID string from a native library and logs the result. The native call returns a
 * pointer to a record holding a status code and an ANSI string. The record is read into a managed
 * struct, the string is kept only when the status is zero, and then the native record is handed
 * back to the library for release. On a nonzero status the result is null.
 */
using System;
using System.Runtime.InteropServices;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.PrintUtil
{
    internal static class TrackIDNativeMethods
    {
        internal static uint NO_ERROR = 0;

        /// <summary>
        /// Sequential layout holding a 32-bit status followed by a pointer to an ANSI string; it
        /// must match the record that GetTrackID returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,CharSet = CharSet.Ansi)]
        public struct  RESULT_STRING 
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint ret;
            [MarshalAs(UnmanagedType.LPStr)]
            public string data;
        }

        [DllImport("Native.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr GetTrackID();

        [DllImport("Native.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern void ReleaseHandle(IntPtr pHandle);
    }
    
    /// <summary>
    /// Track ID creator
    /// </summary>
    public static class TrackIDCreator
    {
        /// <summary>
        /// create track id
        /// </summary>
        /// <returns>track id value</returns>
        public static string CreateTrackID()
        {
            string trackID = null;
            
            // The returned pointer belongs to the native library until ReleaseHandle is called on
            // it.
            IntPtr ptr = TrackIDNativeMethods.GetTrackID();

            GCHandle hGch = GCHandle.Alloc(ptr, GCHandleType.Pinned);
            TrackIDNativeMethods.RESULT_STRING result
                   = (TrackIDNativeMethods.RESULT_STRING)Marshal.PtrToStructure(ptr,
                                   typeof(TrackIDNativeMethods.RESULT_STRING));

            // Only status 0 yields a track ID; any other code is logged and null is returned.
            if (result.ret == TrackIDNativeMethods.NO_ERROR)
            {
                trackID = result.data;
                Logger.Info(string.Format("TrackID is [{0}]", trackID));
            }
            else
            {
                Logger.Error(string.Format("GetTrackID failed code[{0}]", result.ret));
            }

            hGch.Free();

            // Called after the string has been read into result, so the record is no longer
            // needed.
            TrackIDNativeMethods.ReleaseHandle(ptr);

            return trackID;
        }
    }
}
