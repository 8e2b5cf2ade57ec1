/*
 * Declares the Win32 structures and the kernel32 and advapi32 entry points that the mailslot
 * reader and writer call through P/Invoke. Handles come back as SafeFileHandle, so callers test
 * IsInvalid and IsClosed instead of comparing raw values.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Ralvirix.ClientPortal.DrvInputParts
{
    internal static class NativeMethods
    {
        /// <summary>
        /// The caller must set nLength to the marshaled size of this struct before passing it, as
        /// MailslotRead does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SECURITY_ATTRIBUTES
        {
            public UInt32 nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }
 
        /// <summary>
        /// The sequential layout mirrors the absolute-format Win32 security descriptor, which
        /// InitializeSecurityDescriptor fills in place through the ref parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SECURITY_DESCRIPTOR
        {
            public byte revision;
            public byte size;
            public short control;
            public IntPtr owner;
            public IntPtr group;
            public IntPtr sacl;
            public IntPtr dacl;
        }

        [DllImport("kernel32.dll",
                   EntryPoint = "GetLastError", CharSet = CharSet.Auto)]
        internal static extern Int32 GetLastError();

        /// <summary>
        /// Returns an invalid handle on failure; an lReadTimeout of -1 makes reads wait without
        /// limit.
        /// </summary>
        [DllImport("kernel32.dll",
                   EntryPoint = "CreateMailslot", CharSet = CharSet.Auto)]
        internal static extern SafeFileHandle CreateMailslot(
            string lpName,
            UInt32 nMaxMessageSize,
            int lReadTimeout,
            ref NativeMethods.SECURITY_ATTRIBUTES lpSecurityAttributes);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        internal static extern bool CloseHandle(SafeFileHandle hHandle);

        /// <summary>
        /// The max-size and read-timeout outputs are pointers, so callers can pass IntPtr.Zero to
        /// skip them; the next size and the message count are written back through the ref
        /// parameters.
        /// </summary>
        [DllImport("kernel32.dll",
            EntryPoint = "GetMailslotInfo")]
        internal static extern bool GetMailslotInfo(
            SafeFileHandle hMailslot,
            IntPtr lpMaxMessageSize,
            ref UInt32 lpNextSize,
            ref UInt32 lpMessageCount,
            IntPtr lpReadTimeout);

        /// <summary>
        /// SetLastError asks the marshaller to store the Win32 error code so it can be read with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern SafeFileHandle CreateFile(
            string lpFileName,
            UInt32 dwDesiredAccess,
            UInt32 dwShareMode,
            IntPtr lpSecurityAttributes,
            UInt32 dwCreationDisposition,
            UInt32 dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll",
                   EntryPoint = "WriteFile", CharSet = CharSet.Auto)]
        internal static extern bool WriteFile(
            SafeFileHandle hFile,
            string lpBuffer,
            UInt32 nNumberOfBytesToWrite,
            ref UInt32 lpNumberOfBytesWritten,
            ref UInt32 lpOverlapped);

        /// <summary>
        /// Prepares a descriptor with no owner, group or lists; SetSecurityDescriptorDacl then sets
        /// its DACL fields.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool InitializeSecurityDescriptor(
            ref SECURITY_DESCRIPTOR pSecurityDescriptor,
            UInt32 dwRevision);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool SetSecurityDescriptorDacl(
            ref SECURITY_DESCRIPTOR pSecurityDescriptor,
            bool bDaclPresent,
            IntPtr pDacl,
            bool bDaclDefaulted);
    }
}
