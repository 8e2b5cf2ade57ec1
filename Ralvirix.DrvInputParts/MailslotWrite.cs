/*
 * Client side of a Windows mailslot: Create opens an existing slot by name for writing, and Write
 * sends a string to it as UTF-16 bytes. Create must succeed before Write; if it failed or Close
 * has run, Write returns false without writing.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.DrvInputParts
{
    class MailslotWrite : IDisposable
    {
        /// <summary>
        /// Win32 access, sharing and creation values passed to CreateFile in Create.
        /// </summary>
        public const Int16 INVALID_HANDLE_VALUE = -1;
        public const UInt32 FILE_ATTRIBUTE_NORMAL = 0x00000080;
        public const UInt32 GENERIC_READ = 0x80000000;
        public const UInt32 GENERIC_WRITE = 0x40000000;
        public const UInt32 FILE_SHARE_READ = 0x00000001;
        public const UInt32 FILE_SHARE_WRITE = 0x00000002;
        public const UInt32 CREATE_NEW = 1;
        public const UInt32 CREATE_ALWAYS = 2;
        public const UInt32 OPEN_EXISTING = 3;

        private SafeFileHandle _handleMailslot = null;
        private bool _usemailslot;

        public bool Create(string mailslotname)
        {
            string strMSPath = @"\\.\mailslot\" + mailslotname;

            // OPEN_EXISTING makes this fail unless a reader has already created the mailslot under
            // the same name.
            _handleMailslot = NativeMethods.CreateFile(strMSPath, GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
            if (_handleMailslot.IsInvalid)
            {
                int dwErr = NativeMethods.GetLastError();
                Logger.Error(string.Format("CreateFile failed. ({0})", dwErr));
                return (false);
            }

            _usemailslot = true;
            return (true);
        }

        public void Close()
        {
            if (_handleMailslot != null && !_handleMailslot.IsClosed)
            {
                NativeMethods.CloseHandle(_handleMailslot);
            }

            _usemailslot = false;
        }

        /// <summary>
        /// Returns true once the bytes are written. It returns false when Create did not succeed,
        /// when the handle is invalid or closed, or when writing throws; the last three cases log
        /// the reason. A message of "ab" is sent as 4 bytes.
        /// </summary>
        public bool Write(string writedata)
        {
            if (!_usemailslot)
            {
                return (false);
            }

            if (_handleMailslot.IsInvalid)
            {
                Logger.ErrorLogger("_handleMailslot.IsInvalid.");
                return (false);
            }

            if (_handleMailslot.IsClosed)
            {
                Logger.ErrorLogger("_handleMailslot.IsClosed.");
                return (false);
            }

            try{
                // Wraps the opened handle in a stream for this single write.
                using (FileStream _fs = new FileStream(_handleMailslot, FileAccess.ReadWrite))
                {
                    byte[] bufc = Encoding.Unicode.GetBytes(writedata);
                    _fs.Write(bufc, 0, bufc.Length);
                }
                return (true);

            }catch (Exception ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return (false);
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            this.Close();
        }
        #endregion
    }
}
