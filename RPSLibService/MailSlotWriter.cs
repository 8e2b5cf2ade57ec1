/*
 * Opens the sending end of an existing mailslot and writes strings to it as UTF-16 bytes. Create
 * opens \\.\mailslot\<name> with CreateFile, write access and OPEN_EXISTING, so it fails unless a
 * reader has already created the slot. Write wraps the handle in a FileStream on first use and
 * flushes after each string; Close releases the handle. _usemailslot gates Write, which returns
 * false instead of throwing on each failure path.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32.SafeHandles;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.RPSLibService
{
    class MailSlotWriter
    {
        public const Int16 INVALID_HANDLE_VALUE = -1;
        public const UInt32 FILE_ATTRIBUTE_NORMAL = 0x80;//ファイルに他の属性がない属性

        public const UInt32 GENERIC_READ = 0x80000000;//ファイルへの読み取りアクセスを可能にします。デバイスで、このアクセスを要求できます
        public const UInt32 GENERIC_WRITE = 0x40000000;//ファイルへの書き込みアクセスを可能にします。デバイスで、このアクセスを要求できます。

        public const UInt32 FILE_SHARE_READ = 0x00000001; //別のハンドルが削除または書き込みのアクセスで同じファイルを開いても、ファイルを開いて読み込みます
        public const UInt32 FILE_SHARE_WRITE = 0x00000002; //別のハンドルが削除または読み取りアクセスで同じファイルを開いても、ファイルを開いて書きます。

        public const UInt32 CREATE_NEW = 1;//関数は、新しいファイルを作成します。ファイルが既に指定された名前で存在する場合、 ERROR_FILE_EXISTSで失敗します。
        public const UInt32 CREATE_ALWAYS = 2;//関数は、新しいファイルを作成するか、存在する場合は既存のファイルを上書きします。
        public const UInt32 OPEN_EXISTING = 3;//ファイルまたはデバイスが存在する必要があります。デバイスが存在しないか、またはファイルが存在しない場合、機能が失敗します。
                            
        private SafeFileHandle _handleMailslot;   //CreateFile用ファイルハンドル
        private bool _usemailslot;    //送信ポート有無
        private FileStream _mailslotStream;   //書き込み用ストリーム

        [DllImport("KERNEL32.DLL", EntryPoint = "CreateFile", SetLastError = true)]
        static extern SafeFileHandle CreateFile(
                String lpFileName,
                UInt32 dwDesiredAccess,
                UInt32 dwShareMode,
                IntPtr lpSecurityAttributes,
                UInt32 dwCreationDisposition,
                UInt32 dwFlagsAndAttributes,
                IntPtr hTemplateFile);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetLastError")]
        static extern uint GetLastError();

        [DllImport("KERNEL32.DLL", EntryPoint = "CloseHandle")]
        static extern bool CloseHandle(
                SafeFileHandle hHandle);

        [DllImport("KERNEL32.DLL", EntryPoint = "WriteFile", CharSet = CharSet.Auto)]
        static extern bool WriteFile(
                SafeFileHandle hFile,
                String lpBuffer,
                UInt32 nNumberOfBytesToWrite,
                ref UInt32 lpNumberOfBytesWritten,
                ref UInt32 lpOverlapped);

        //http://msdn.microsoft.com/ja-jp/library/cc761126.aspx
        public MailSlotWriter()
        {
            _usemailslot = false;//試験開始ではfalse
        }

        public bool Create(String mailslotname)
        {
            String path = "\\\\.\\mailslot\\" + mailslotname;

            // Both share flags are passed so other handles may open the same slot alongside this
            // one.
            _handleMailslot =
                CreateFile(path,
                MailSlotWriter.GENERIC_WRITE,//書き込みアクセスを可能にします。
                MailSlotWriter.FILE_SHARE_READ | MailSlotWriter.FILE_SHARE_WRITE,//別ハンドルに読み書き許可
                IntPtr.Zero, //継承不許可
                MailSlotWriter.OPEN_EXISTING, //作成属性
                MailSlotWriter.FILE_ATTRIBUTE_NORMAL,//属性なし
                IntPtr.Zero);//UNUSED

            if (_handleMailslot.IsInvalid)
            {
                Logger.ErrorLogger(String.Format("Error CreateFile([{0}]). _handleMailslot.IsInvalid.",
                    path));

                return false;
            }

            // Clearing the stream makes the next Write build a FileStream over this new handle
            // instead of reusing one bound to an earlier handle.
            _mailslotStream = null;
            _usemailslot = true;
            return true;
        }

        public void Close()
        {
            // These checks let Close run after a failed Create or a previous Close; an invalid or
            // already closed handle is left alone.
            if (_handleMailslot != null &&
                !_handleMailslot.IsInvalid &&
                !_handleMailslot.IsClosed)
            {
                _handleMailslot.Close();
                _handleMailslot = null;
            }
            _usemailslot = false;
        }


        public bool Write(String writedata)
        {
            // Before a successful Create, or after Close, Write returns false without logging,
            // unlike the handle checks below.
            if(!_usemailslot)
            {
                return false;
            }

            if(_handleMailslot.IsInvalid)
            {
                Logger.ErrorLogger("_handleMailslot.IsInvalid.");
                return false;
            }

            if(_handleMailslot.IsClosed)
            {
                Logger.ErrorLogger("_handleMailslot.IsClosed.");
                return false;
            }

            try
            {
                if (_mailslotStream == null)
                {
                    // The stream is created once and kept, so later writes reuse it.
                    _mailslotStream = new FileStream(_handleMailslot, FileAccess.ReadWrite);
                }
                {
                    // Each string is sent as UTF-16LE with no terminator, matching
                    // MailSlotReader's Encoding.Unicode decoding; "abc" becomes 6 bytes.
                    byte[] bWritedata = Encoding.Unicode.GetBytes(writedata);
                    _mailslotStream.Write(bWritedata, 0, bWritedata.Length);
                    // Flush pushes the bytes to the handle at once, so the reader sees them
                    // without waiting for FileStream's buffer to fill.
                    _mailslotStream.Flush();
                }

                return true;
            }
            catch(Exception ex)
            {
                Logger.ErrorLogger(ex.ToString());
                return false;
            }
        }
    }
}
