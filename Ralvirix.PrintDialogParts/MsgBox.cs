/*
 * Shows a WPF MessageBox and, through a CBT hook set on the current thread just before it opens,
 * centers the box over the owner window, or brings it to the foreground when there is no owner.
 * The static Show builds an instance that captures the owner's window handle. The instance Show
 * installs the hook, shows the box and keeps the hook delegate alive until the box returns.
 * HookProc reacts to the first activation, positions the box, passes the event on and removes the
 * hook, so later activations are left untouched. _hHook is shared by Show and HookProc.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
	/// <summary>
	/// 画面中央に表示して欲しいMessageBoxをカスタマイズできるようにするためのクラス。
	/// </summary>
	public class MsgBox
	{
		private Window _owner; //オーナーWindow。指定されないときはnull

		/// <summary>
		/// MessageBox.Showのoverload
		/// 親ウィンドウ付きで、表示オプションを指定する。
		/// </summary>
		/// <param name="owner">表示位置を決めるオーナーウィンドウ。省略された場合はnull（オーナーなし、画面中央に表示)</param>
		/// <param name="messageBoxText">メッセージボックスの中心（テキスト)</param>
		/// <param name="caption"> 標題</param>
		/// <param name="button">MesssageBoxButtonのいずれかのボタン種別の値</param>
		/// <param name="icon">MessageBoxImageのいずれかの値</param>
		/// <returns>メッセージボックスの選択結果（押されたボタン）</returns>
		public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			MsgBox msgbox = new MsgBox(owner);
			return msgbox.Show(messageBoxText, caption, button, icon);
		}

		/// <summary>
		/// Stays IntPtr.Zero when there is no owner, or when the owner has no native window yet.
		/// </summary>
		private IntPtr _handle = IntPtr.Zero; // 自身のウィンドウハンドル
		private IntPtr _hHook = IntPtr.Zero; // フックハンドル

		/// <summary>
		/// 親ウィンドウ付きMsgBoxのコンストラクタ
		/// </summary>
		/// <param name="owner">Message表示位置を決めるオーナーウィンドウ。省略された場合はnull（オーナーなし、画面中央に表示)</param>
		private MsgBox(Window owner)
		{
			_owner = owner;
			if (owner != null) {
				WindowInteropHelper wih = new WindowInteropHelper(_owner);
				_handle = wih.Handle;
			}
		}

		/// <summary>
		/// MessageBox.Showの機能拡張版。指定画面の中心にメッセージの中心を合わせる
		/// </summary>
		/// <param name="messageBoxText">メッセージの表示</param>
		/// <param name="caption">タイトルの表示</param>
		/// <param name="button">MesssageBoxButtonのいずれかのボタン種別の値</param>
		/// <param name="icon">MessageBoxImageのいずれかの値</param>
		/// <returns>ユーザーが押したボタンを返す</returns>
		private MessageBoxResult Show(string messageBoxText,
			string caption,
			MessageBoxButton button,
			MessageBoxImage icon ) {

			// オーナーのhWnd
			IntPtr hOwner = WinAPI.GetWindowLong(_handle, (int)WinAPI.GWL_HWNDPARENT);

			//スレッドID取得
			uint threadId = WinAPI.GetCurrentThreadId();

			// フック開始（フック中にデリゲートが回収されないよう、表示が終わるまで保持する）
			WinAPI.HOOKPROC hookProc = HookProc;
			// Must be set before MessageBox.Show, because that call blocks until the box closes
			// and the box is activated during it.
			_hHook = WinAPI.SetWindowsHookEx(WinAPI.WH_CBT, hookProc, hOwner, threadId);

			// メッセージボックス表示
			MessageBoxResult result;
			if (_owner != null) {
				 result = MessageBox.Show(_owner, messageBoxText, caption, button, icon);
			} else {
				 result = MessageBox.Show(messageBoxText, caption, button, icon);
			}
			// Native code holds only a pointer to hookProc, so the delegate must stay reachable
			// until the box has closed.
			GC.KeepAlive(hookProc);

			return result;
		}


		/// <summary>
		/// フックプロシージャ
		/// </summary>
		private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
		{
			// MessageBox表示前
			if (nCode == WinAPI.HCBT_ACTIVATE) {
				if (_owner != null) {
					// MessageBox表示座標算出
					WinAPI.RECT rcOwner = new WinAPI.RECT(0, 0, 0, 0);     // オーナーのRECT構造体
					WinAPI.RECT rcMessageBox = new WinAPI.RECT(0, 0, 0, 0);// メッセージボックスのRECT構造体

					//ダイアログボックスの中心座標取得
					WinAPI.GetWindowRect(_handle, out rcOwner);
					WinAPI.GetWindowRect(wParam, out rcMessageBox);
					// Example: owner Left 100 and width 800, box width 300, gives x = 100 + 400 -
					// 150 = 350.
					int x = rcOwner.Left + ((rcOwner.Right - rcOwner.Left) / 2) - ((rcMessageBox.Right - rcMessageBox.Left) / 2);
					int y = rcOwner.Top + ((rcOwner.Bottom - rcOwner.Top) / 2) - ((rcMessageBox.Bottom - rcMessageBox.Top) / 2);

					//表示位置設定
					WinAPI.SetWindowPos(wParam, 0, x, y, 0, 0, WinAPI.SWP_NOSIZE | WinAPI.SWP_NOZORDER | WinAPI.SWP_NOACTIVATE);
				} else {
					// MessageBox表示をアクティブ化
					WinAPI.SetForegroundWindowEx(wParam);
				}

				// フック先に移動して制御を戻す
				IntPtr result = WinAPI.CallNextHookEx(_hHook, nCode, wParam, lParam);

				//フック終了
				WinAPI.UnhookWindowsHookEx(_hHook);
				// Cleared after unhooking so the field no longer holds a released hook handle.
				_hHook = IntPtr.Zero;

				return result;
			}

			// Any other CBT code is passed on unchanged while the hook is still installed.
			return WinAPI.CallNextHookEx(_hHook, nCode, wParam, lParam);
		}
	}
}
