/*
 * Adds two attached properties for WPF TextBox controls. IsNumeric filters key presses down to
 * digits and a set of editing keys, and IsFocusSelect selects all text whenever the box gets
 * focus. Each property's change callback subscribes or unsubscribes a static handler on that
 * TextBox, so a behavior is active only while its property is true. On any element that isn't a
 * TextBox the value is stored but does nothing, because every callback and handler returns early
 * when the sender isn't a TextBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// テキストボックスの振る舞いを拡張するAPIを提供します。
    /// </summary>
    public class TextBoxBehaviors
    {
        #region IsNumeric添付プロパティ

        /// <summary>
        /// 数値のみを受け入れるかどうかを示す添付プロパティを表します。
        /// </summary>
        public static readonly DependencyProperty IsNumericProperty =
            DependencyProperty.RegisterAttached("IsNumeric", typeof(bool), typeof(TextBoxBehaviors), new UIPropertyMetadata(false, IsNumericChanged));

        /// <summary>
        /// 数値のみを受け入れるかどうかを示す添付プロパティ値を取得します。
        /// </summary>
        /// <param name="obj">添付プロパティに対する依存関係プロパティ。</param>
        /// <returns>数値のみを受け入れる場合はtrue。それ以外はfalse。</returns>
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetIsNumeric(DependencyObject obj)
        {
            // The cast relies on the registered bool type, and the metadata default of false means
            // an element that never set the property reads false.
            return (bool)obj.GetValue(IsNumericProperty);
        }

        /// <summary>
        /// 数値のみを受け入れるかどうかを示す添付プロパティ値を設定します。
        /// </summary>
        /// <param name="obj">添付プロパティに対する依存関係プロパティ。</param>
        /// <param name="value">数値のみを受け入れる場合はtrue。それ以外はfalse。</param>
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static void SetIsNumeric(DependencyObject obj, bool value)
        {
            // The value goes through the dependency property system, so IsNumericChanged runs only
            // when the stored value actually changes.
            obj.SetValue(IsNumericProperty, value);
        }

        /// <summary>
        /// 数値のみ受付属性値が変更された際に呼び出されるハンドラの定義に表します。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private static void IsNumericChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Non-TextBox targets get no behavior; the property value stays stored but unused.
            TextBox textBox = sender as TextBox;
            if (null == textBox) { return; }

            // イベントの重複発火を防ぐためいったんハンドラをはずす
            textBox.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);

            bool newValue = (bool)e.NewValue;
            if (newValue)
            {
                textBox.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
            }
        }

        /// <summary>
        /// キーイベントにより数値入力以外をハンドルして受け付けないようにする。
        /// </summary>
        /// <param name="sender">イベント発火元。</param>
        /// <param name="e">キーイベント情報。</param>
        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels before the TextBox processes the key, so marking the event
            // handled here keeps the key from reaching the text.
            TextBox textBox = sender as TextBox;
            if (null == textBox) { return; }

            // 数字キー(D0～D9)かどうか
            bool isDigit = System.Windows.Input.Key.D0 <= e.Key && e.Key <= System.Windows.Input.Key.D9;

            // テンキーかどうか
            bool isNumPad = System.Windows.Input.Key.NumPad0 <= e.Key && e.Key <= System.Windows.Input.Key.NumPad9;

            // 受け付ける操作キー(テキストボックスの修正・移動キーやファンクションキーなど)かどうか
            bool isWorkKey = e.Key == System.Windows.Input.Key.Delete
                || e.Key == System.Windows.Input.Key.Back
                || e.Key == System.Windows.Input.Key.Tab
                || e.Key == System.Windows.Input.Key.Return
                || (System.Windows.Input.Key.F1 <= e.Key && e.Key <= System.Windows.Input.Key.F24)
                || e.Key == System.Windows.Input.Key.System
                || e.Key == System.Windows.Input.Key.Up
                || e.Key == System.Windows.Input.Key.Down
                || e.Key == System.Windows.Input.Key.Right
                || e.Key == System.Windows.Input.Key.Left;

            // 数字キーはSHIFTが押されていてはいけない
            if (isDigit && Keyboard.Modifiers != ModifierKeys.Shift
                // テンキー or 操作キーであればOK
                || isNumPad || isWorkKey)
            {
                // Accepted: D0–D9 unless the modifier state is exactly Shift (&& binds tighter
                // than ||, so the Shift test applies only to the digit row), any NumPad0–NumPad9,
                // and the listed editing, arrow, function and Key.System (Alt combination) keys;
                // Shift+D5 is rejected, while Ctrl+D5 passes because Modifiers is Control, not
                // Shift.
                e.Handled = false;
            }
            else
            {
                // Every other key is swallowed, including Home, End, Space, minus and the decimal
                // point key.
                e.Handled = true;
            }
        }
        #endregion

        #region IsFocusSelect添付プロパティ

        /// <summary>
        /// フォーカスを受け取ったとき文字列を全選択するかどうかを示す添付プロパティを表します。
        /// </summary>
        public static readonly DependencyProperty IsFocusSelectProperty =
            DependencyProperty.RegisterAttached("IsFocusSelect", typeof(bool), typeof(TextBoxBehaviors), new UIPropertyMetadata(false, IsFocusSelectChanged));

        /// <summary>
        /// フォーカスを受け取ったとき文字列を全選択するかどうかを示す添付プロパティの値を取得います。
        /// </summary>
        /// <param name="obj">添付プロパティに対する依存関係プロパティ。</param>
        /// <returns>文字列を全選択する場合はtrue。それ以外はfalse。</returns>
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetIsFocusSelect(DependencyObject obj)
        {
            // Reads false for elements that never set the property, from the registered default.
            return (bool)obj.GetValue(IsFocusSelectProperty);
        }

        /// <summary>
        /// フォーカスを受け取ったとき文字列を全選択するかどうかを示す添付プロパティ値を設定します。
        /// </summary>
        /// <param name="obj">添付プロパティに対する依存関係プロパティ。</param>
        /// <param name="value">文字列を全選択する場合はtrue。それ以外はfalse。</param>
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static void SetIsFocusSelect(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusSelectProperty, value);
        }

        /// <summary>
        /// フォーカスを受け取ったとき文字列を全選択するかどうかを示す添付プロパティが変更された際に呼び出されるハンドラの定義に表します。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private static void IsFocusSelectChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (null == textBox) { return; }

            // Unlike IsNumericChanged, the old value decides whether to unsubscribe; the callback
            // fires only on real changes, so a true-to-false change removes the subscription the
            // earlier false-to-true change added.
            bool newValue = (bool)e.NewValue;
            bool oldValue = (bool)e.OldValue;
            if (oldValue)
            {
                textBox.GotFocus -= new RoutedEventHandler(textBox_GotFocus);
            }
            if (newValue)
            {
                textBox.GotFocus += new RoutedEventHandler(textBox_GotFocus);
            }
        }

        /// <summary>
        /// フォーカスを受け取った際に、文字列を全選択する。
        /// </summary>
        /// <param name="sender">イベント発火元。</param>
        /// <param name="e">イベント情報。</param>
        private static void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (null == textBox) { return; }

            // Selects the whole text on each GotFocus, so tabbing into the box lets the next input
            // replace its content.
            textBox.SelectAll();
        }
        #endregion
    }
}
