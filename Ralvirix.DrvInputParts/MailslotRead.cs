/*
 * Creates a named mailslot that only SYSTEM, service logons and the current user may access, then
 * reads UTF-16 text messages from it. Create turns an SDDL string into a binary DACL, pins the
 * DACL bytes and the security descriptor so native code can use their addresses, and opens the
 * slot. Read wraps the slot handle in a FileStream on its first call. Close releases the pins, the
 * stream and the handle and switches reads off, and Dispose calls Close. Read returns an empty
 * string until Create has succeeded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.DrvInputParts
{
    class MailslotRead : IDisposable
    {
        public const Int32 MAILSLOT_WAIT_FOREVER = -1;
        /// <summary>
        /// This is UInt32.MaxValue. GetMailslotInfo reports this size when no message is waiting.
        /// </summary>
        public const UInt32 MAILSLOT_NO_MESSAGE = 4294967295;
        private static UInt32 SECURITY_DESCRIPTOR_REVISION = 1;
        /// <summary>
        /// Read uses a buffer of this size when the size of the next message is not known.
        /// </summary>
        private static readonly int BUFFER_LENGTH = 4096;
        // SYSTEM, services (RPSLibService forwards the driver's events) and this user
        private static readonly string DACL_SDDL_FORMAT = "D:(A;;GA;;;SY)(A;;GA;;;SU)(A;;GA;;;{0})";

        private SafeFileHandle _handleMailslot = null;
        private FileStream _fs = null;

        private bool _usemailslot;

        private GCHandle _sdHandle;
        private GCHandle _daclHandle;
        private NativeMethods.SECURITY_ATTRIBUTES _sa;

        public bool Create(string mailslotname)
        {
            string strMSPath = @"\\.\mailslot\" + mailslotname;

            NativeMethods.SECURITY_DESCRIPTOR sd = new NativeMethods.SECURITY_DESCRIPTOR();
            NativeMethods.InitializeSecurityDescriptor(ref sd, MailslotRead.SECURITY_DESCRIPTOR_REVISION);

            // {0} is replaced with the current user's SID string. Only the DACL of the parsed
            // descriptor is kept.
            RawAcl dacl = new RawSecurityDescriptor(string.Format(DACL_SDDL_FORMAT, WindowsIdentity.GetCurrent().User.Value)).DiscretionaryAcl;
            byte[] daclBytes = new byte[dacl.BinaryLength];
            dacl.GetBinaryForm(daclBytes, 0);
            // The array is pinned so the GC cannot move it while the descriptor holds its address.
            // Close frees the pin.
            _daclHandle = GCHandle.Alloc(daclBytes, GCHandleType.Pinned);
            NativeMethods.SetSecurityDescriptorDacl(ref sd, true, _daclHandle.AddrOfPinnedObject(), false);

            // Alloc boxes a copy of sd, so the pointer passed below refers to that pinned copy,
            // not to the local variable.
            _sdHandle = GCHandle.Alloc(sd, GCHandleType.Pinned);

            _sa = new NativeMethods.SECURITY_ATTRIBUTES();
            _sa.nLength = (UInt32)Marshal.SizeOf(_sa);
            _sa.lpSecurityDescriptor = _sdHandle.AddrOfPinnedObject();
            _sa.bInheritHandle = false;

            // Messages are limited to 4096 bytes. With MAILSLOT_WAIT_FOREVER, a read blocks until
            // a message arrives.
            _handleMailslot = NativeMethods.CreateMailslot(strMSPath, 4096, MAILSLOT_WAIT_FOREVER, ref _sa);
            if (_handleMailslot.IsInvalid)
            {
                int dwErr = NativeMethods.GetLastError();
                Logger.Error(string.Format("CreateMailslot failed({0})", dwErr));
                // Close frees the pins made above, so a failed Create does not leave them
                // allocated.
                Close();
                return (false);
            }

            _usemailslot = true;
            return (true);
        }

        public void Close()
        {
            if (_sdHandle.IsAllocated)
            {
                _sdHandle.Free();
            }

            if (_daclHandle.IsAllocated)
            {
                _daclHandle.Free();
            }

            if (_fs != null)
            {
                _fs.Close();
                _fs = null;
            }

            if (_handleMailslot != null && !_handleMailslot.IsClosed)
            {
                NativeMethods.CloseHandle(_handleMailslot);
            }

            _usemailslot = false;
        }

        public string Read()
        {
            string strReceivedData = string.Empty;

            if (!_usemailslot)
            {
                return (strReceivedData);
            }

            if (_fs == null)
            {
                Logger.Debug("Mailslot standby for first message...");
                // The stream is created on the first Read, not in Create.
                _fs = new FileStream(_handleMailslot, FileAccess.Read);
                if (_fs == null)
                {
                    Logger.Error("Create FileStream failed.");
                    return (strReceivedData);
                }
            }

            try
            {
                UInt32 cbMessage = 0;
                UInt32 cMessage = 0;
                // cbMessage receives the size in bytes of the next message, and cMessage receives
                // the number of messages waiting.
                NativeMethods.GetMailslotInfo(_handleMailslot, IntPtr.Zero, ref cbMessage, ref cMessage, IntPtr.Zero);

                // When a message is waiting, the buffer matches its size exactly; for example, a
                // 10-character message gives 20 bytes. Otherwise the read blocks and takes up to
                // BUFFER_LENGTH bytes.
                if ((cMessage > 0) && (cbMessage != MAILSLOT_NO_MESSAGE))
                {
                    // Read Mailslot
                    byte[] bufc = new byte[(int)cbMessage];
                    int count = this._fs.Read(bufc, 0, bufc.Length);
                    // Encoding.Unicode is UTF-16 little-endian, two bytes per character.
                    strReceivedData = Encoding.Unicode.GetString(bufc, 0, count);
                }
                else
                {
                    // Read Mailslot
                    byte[] bufc = new byte[MailslotRead.BUFFER_LENGTH]; // Receive buffer
                    int count = this._fs.Read(bufc, 0, bufc.Length);
                    strReceivedData = Encoding.Unicode.GetString(bufc, 0, count);
                }
            }
            catch (Exception ex)
            {
                // Any exception during the query or the read makes Read return an empty string.
                Logger.Error(string.Format("GetMailslotInfo failed. ({0}) \n {1} ", ex.Message,ex.StackTrace));
                return (strReceivedData);
            }

            return (strReceivedData);
        }

        #region IDisposable Members
        public void Dispose()
        {
            this.Close();
        }
        #endregion
    }
}
