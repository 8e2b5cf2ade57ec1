/*
 * Declares Win32 functions, constants and structures for P/Invoke, plus two helpers built on them.
 * GetNowPosition turns the cursor's screen position into client coordinates of the window that
 * hosts a WPF visual. SetForegroundWindowEx briefly joins this thread's input state to that of the
 * foreground window's thread around a SetForegroundWindow call. The hook, window-long and
 * window-position declarations are not used by these two helpers.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    internal static class WinAPI
    {
        /// <summary>
        /// Both are nIndex values for GetWindowLong, selecting the instance handle and the owner
        /// window handle.
        /// </summary>
        public const int GWL_HINSTANCE = (-6);      //モジュールインスタンスハンドル
        public const int GWL_HWNDPARENT = (-8);     //owner window handle

        /// <summary>
        /// WH_CBT is an idHook value for SetWindowsHookEx and HCBT_ACTIVATE an nCode a CBT hook
        /// procedure receives; both equal 5 but belong to different parameters.
        /// </summary>
        public const int WH_CBT = 5;             //CBT用
        public const int HCBT_ACTIVATE = 5;      //ウィドウがアクティブになる直前

        //SetWindowPosのuFlags（SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE）
        public const int SWP_NOSIZE = 0x0001;
        /// <summary>
        /// These are ORed into SetWindowPos uFlags; with all three only the position changes,
        /// leaving size, Z order and activation as they are.
        /// </summary>
        public const int SWP_NOZORDER = 0x0004;
        public const int SWP_NOACTIVATE = 0x0010;

        //ウィンドウ情報の取得
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        //スレッドIDの取得
        [DllImport("kernel32.dll")]
        public static extern /* DWORD */ uint GetCurrentThreadId();

        //フック機能を開始
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HOOKPROC lpfn, IntPtr hInstance, /* DWORD */ uint threadId);

        //フック機能を終了
        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hHook);

        //フック機能を次に渡す
        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam);

        // ウィンドウの表示位置・サイズ・Z オーダーを設定
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, /* DWORD */ uint uFlags);

        //ウィンドウ矩形位置を取得
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        //ウィンドウを作成したスレッドの識別子取得
        [DllImport("user32.dll")]
        public static extern /* DWORD */ uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        //フォアグランドウィンドウのハンドル取得
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        //スレッドの入力処理機構を接続または切り離す
        [DllImport("user32.dll")]
        public static extern IntPtr AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        //指定したウィンドウへフォーカスをあわせる。
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        //カーソルの位置を取得
        [DllImport("user32.dll")]
        public static extern void GetCursorPos(out POINT pt);

        //スクリーン→クライアント座標に変換
        [DllImport("user32.dll")]
        public static extern int ScreenToClient(IntPtr hwnd, ref POINT pt);

        //---------------------------------------
        //構造体
        //---------------------------------------
        // 詳細は MSDN->Platform SDK ライブラリを参考
        public delegate IntPtr HOOKPROC(int nCode, IntPtr wParam, IntPtr lParam);

        // 構造体
        public struct POINT
        {
            /// <summary>
            /// Declaration order matches the Win32 POINT layout, which a C# struct keeps by default
            /// through sequential layout.
            /// </summary>
            public int X;
            public int Y;
        }

        public struct RECT
        {
            /// <summary>
            /// Right and Bottom are edge coordinates, not sizes: width is Right - Left, so Left 100
            /// and Right 400 give 300.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        /// <summary>
        /// 現在のマウスの位置（ローカル座標）
        /// </summary>
        /// <param name="v">座標の基準となるビジュアル</param>
        /// <returns>クライアント座標でのマウスの位置</returns>
        public static Point GetNowPosition(Visual v)
        {
            // GetCursorPos fills pt in screen coordinates, and ScreenToClient rewrites it in place
            // relative to the client area of v's hosting window, so the result is not relative to
            // v itself.
            POINT pt;
            //マウスの位置を取得
            GetCursorPos(out pt);

            // The HwndSource supplies the Win32 handle ScreenToClient needs, so v must be shown in
            // a window when this is called.
            HwndSource source = PresentationSource.FromVisual(v) as HwndSource;
            IntPtr hWnd = source.Handle;
            //スクリーン座標をクライアント座標に変更する
            ScreenToClient(hWnd, ref pt);
            return new Point(pt.X, pt.Y);
        }

        /// <summary>
        /// 指定ウィンドウをフォアグランドに持ってくる
        /// </summary>
        /// <param name="hWnd">対象ウィンドウのハンドル</param>
        public static void SetForegroundWindowEx(IntPtr hWnd)
        {

            // The returned value is the id of the thread that owns the current foreground window;
            // IntPtr.Zero skips the process id output.
            uint ownProcessID = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            // Windows limits which thread may change the foreground window; attaching this
            // thread's input to the foreground owner's thread is a common way to meet those
            // limits, and the attachment is undone right after the call.
            AttachThreadInput(GetCurrentThreadId(), ownProcessID, true);
            SetForegroundWindow(hWnd);
            AttachThreadInput(GetCurrentThreadId(), ownProcessID, false);
        }
    }
}
