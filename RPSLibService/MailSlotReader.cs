/*
 * Owns the receiving end of a Windows mailslot. Create builds the \\.\mailslot\ name, creates the
 * slot with a null-DACL security descriptor and wraps the handle in a read-only FileStream. Read
 * polls GetMailslotInfo and returns at most one pending message, decoded as UTF-16; Close releases
 * the stream. _usemailslot links the calls: until Create succeeds, Read logs and returns an empty
 * string, which is also its result when no message is waiting.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using Microsoft.Win32.SafeHandles;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.RPSLibService
{
    class MailSlotReader
    {
        /// <summary>
        /// Both constants are 0xFFFFFFFF. Only MAILSLOT_NO_MESSAGE is used, compared with the
        /// next-message size that GetMailslotInfo reports.
        /// </summary>
        public const UInt32 MAILSLOT_WAIT_FOREVER = 0xFFFFFFFF;
        public const UInt32 MAILSLOT_NO_MESSAGE = 0xFFFFFFFF;

        /// <summary>
        /// Sequential layout makes the marshaller pass the fields in Win32 order; nLength must hold
        /// the struct's own size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public Int32 nLength;
            public IntPtr lpSecurityDescriptor;
            public Int32 bInheritHandle;
        }
        /// <summary>
        /// Filled in place by InitializeSecurityDescriptor and SetSecurityDescriptorDacl before it
        /// is pinned.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_DESCRIPTOR
        {
            public Byte revision;
            public Byte size;
            public Int16 control;
            public IntPtr owner;
            public IntPtr group;
            public IntPtr sacl;
            public IntPtr dacl;
        }

        private SafeFileHandle _handleMailslot;   //CreateMailslotReceiver用ファイルハンドル
        private FileStream _fs;       //UNICODEデータ読み込み用FileStream
        private bool _usemailslot;    //受付ポート有無

        [DllImport("KERNEL32.DLL", EntryPoint = "CreateMailslot", CharSet = CharSet.Auto)]
        static extern SafeFileHandle CreateMailslot(
            string lpName,
            UInt32 nMaxMessageSize,
            UInt32 lReadTimeout,
            ref SECURITY_ATTRIBUTES lpSecurityAttributes);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetMailslotInfo")]
        static extern bool GetMailslotInfo(
            SafeFileHandle hMailslot,
            ref UInt32 lpMaxMessageSize,
            ref UInt32 lpNextSize,
            ref UInt32 lpMessageCount,
            ref UInt32 lpReadTimeout);

        [DllImport("ADVAPI32.DLL", EntryPoint = "InitializeSecurityDescriptor", SetLastError = true)]
        static extern bool InitializeSecurityDescriptor(
            ref SECURITY_DESCRIPTOR pSecurityDescriptor,
            UInt32 dwRevision);

        [DllImport("ADVAPI32.DLL", EntryPoint = "SetSecurityDescriptorDacl", SetLastError = true)]
        static extern bool SetSecurityDescriptorDacl(
            ref SECURITY_DESCRIPTOR pSecurityDescriptor,
            int bDaclPresent,
            IntPtr pDacl,
            int bDaclDefaulted);

        //http://msdn.microsoft.com/ja-jp/library/aa365137(v=VS.85).aspx
        public MailSlotReader()
        {
            _usemailslot = false;//試験開始ではfalse
        }

        public bool Create(String mailslotname)
        {
            String path = "\\\\.\\mailslot\\" + mailslotname;

            SECURITY_DESCRIPTOR sd = new SECURITY_DESCRIPTOR();
            // Revision 1 is the security descriptor revision these APIs take.
            InitializeSecurityDescriptor(ref sd, 1);
            // A DACL marked present with a null pointer is a null DACL, which puts no access
            // restrictions on the slot. Writers running under other accounts can therefore open
            // it.
            SetSecurityDescriptorDacl(ref sd, 1, IntPtr.Zero, 0);//ACEを全て削除

            // SECURITY_DESCRIPTOR構造体のメモリを固定する
            GCHandle pinnedObject =
                GCHandle.Alloc(sd, GCHandleType.Pinned);

            // SECURITY_ATTRIBUTES 構造体のインスタンスを生成
            SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
            // Marshal.SizeOf gives the unmanaged size of the struct, which is what CreateMailslot
            // checks in nLength.
            sa.nLength = Marshal.SizeOf(sa);
            // GCHandle.Alloc boxes sd, so the pinned object is a copy taken after both security
            // calls. Pinning keeps its address fixed while CreateMailslot reads it.
            sa.lpSecurityDescriptor = pinnedObject.AddrOfPinnedObject();
            sa.bInheritHandle = 0;

            // A maximum message size of 0 allows messages of any size. The 20000 ms read timeout
            // means a blocking read on the stream waits up to 20 seconds.
            _handleMailslot = CreateMailslot(
             path,
             0,                     // no maximum message size
             20000,// 受付時間
             ref sa);//システムプロセスの権限を付与する    

            // A failed CreateMailslot returns INVALID_HANDLE_VALUE, which SafeFileHandle reports
            // as IsInvalid. _usemailslot stays false, so Read keeps refusing.
            if (_handleMailslot.IsInvalid)
            {
                Logger.ErrorLogger(String.Format("Error CreateMailslot([{0}]). _handleMailslot.IsInvalid."
                    , path));
                return false;
            }

            _fs = new FileStream(_handleMailslot, FileAccess.Read);//読み込みのみ

            if (_fs == null)
            {
                Logger.ErrorLogger(String.Format("Error FileStream([{0}]). _fs is null."
                ,path));
                return false;
            }

            _usemailslot = true;

            Logger.DebugLogger(String.Format("Success receiver port create. Port [{0}].",
              mailslotname));
            return true;
        }

        public void Close()
        {
            if (_fs != null)
            {
                // Closing the FileStream also disposes the SafeFileHandle it wraps, so the handle
                // field only needs to be cleared.
                _fs.Close();
                _fs = null;
                _handleMailslot = null;
            }
            _usemailslot = false;
        }


        //受信ポート読み込み
        public String Read()
        {
            if (!_usemailslot)
            {
                Logger.ErrorLogger("Not set portname.");
                return string.Empty;
            }

            // messageCount starts at 0, so the read branch is skipped if GetMailslotInfo leaves it
            // untouched.
            UInt32 maxMessageSize = 1;
            UInt32 nextSize = 0;
            UInt32 messageCount = 0;
            UInt32 readTimeout = 0;
            GetMailslotInfo(_handleMailslot, ref maxMessageSize, ref nextSize, ref messageCount,ref readTimeout);

            // nextSize is 0xFFFFFFFF when nothing is queued. For example, one queued 26-byte
            // message (13 UTF-16 characters) gives messageCount 1, nextSize 26 and a 26-byte
            // buffer.
            if (messageCount > 0 &&
                nextSize != MAILSLOT_NO_MESSAGE)
            {
                Logger.DebugLogger(String.Format("Data find. messageCount = {0:D}. nextSize = {1:D}",
                    messageCount, nextSize));

                int len;
                byte[] rbuf = new byte[nextSize];

                // A read on a mailslot returns one whole message, so a buffer of nextSize bytes
                // takes exactly the next message and later ones wait for later calls.
                len = _fs.Read(rbuf, 0, rbuf.Length);
                return (Encoding.Unicode.GetString(rbuf, 0, len));
            }

            return string.Empty;
        }
    }
}
