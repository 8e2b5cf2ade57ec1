/*
 * Shows an enlarged preview of the parent PreviewDialog's page in a separate window, mirroring the
 * parent's page navigation and sizing a preview rectangle in one of three modes. Fit-to-window
 * lets layout stretch the rectangle, fit-to-width computes a scale from the grid's width, and step
 * zoom walks the fixed _zoomRate table; _zoomIndex is -1 in both fit modes and a table index
 * otherwise. The two _isFit flags shadow the fit toggle buttons so their checked and unchecked
 * handlers can tell a change made here from a click. Width and height are read from a per-user
 * config file when the window initializes and written back while it closes. The constructor's
 * parent must be a PreviewDialog, since every page query casts it to one.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Configuration;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Diagnostics;

using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// 拡大プレビュー画面
    /// </summary>
    public partial class ZoomWindow : Window
    {
        /// <summary>
        /// Serves as the highest valid index into _zoomRate (200%) rather than its length: zooming
        /// in disables the button when _zoomIndex reaches it, and the fit-mode zoom-out search
        /// starts there.
        /// </summary>
        private readonly static int ZOOM_RATE_COUNT = 6;
        private string _helpFilePath = null;
        /// <summary>
        /// Ascending scale factors from 10% to 200%, indexes 0 to 6, multiplied by the page size
        /// from GetPageWidth and GetPageHeight; index 4 on a page 1000 wide gives a rectangle 1250
        /// wide.
        /// </summary>
        private double[] _zoomRate = { 10.0 / 100.0, 25.0 / 100.0, 50.0 / 100.0, 100.0 / 100.0, 125.0 / 100.0, 150.0 / 100.0, 200.0 / 100.0 };
        /// <summary>
        /// -1 marks a fit mode whose size isn't from the table; the zoom buttons then search the
        /// table for the nearest step instead of moving one step.
        /// </summary>
        private int _zoomIndex = -1;
        /// <summary>
        /// Cast to PreviewDialog wherever page state, navigation or the document page view is
        /// needed.
        /// </summary>
        private Window _parentWindow;
        private Visual _previewVisual = null;
        public Visual PreviewVisual
        {
            get { return _previewVisual; }
            set { _previewVisual = value; }
        }

        /// <summary>
        /// Write-only; UpdatePageControl overwrites the label with the parent's text on init and
        /// after each page change.
        /// </summary>
        public string CurrentPage
        {
            set { _textCurrentPage.Text = value; }
        }

        /// <summary>
        /// Each flag is changed before code touches the matching toggle, so the toggle's handlers
        /// can tell a requested change from a click.
        /// </summary>
        private bool _isFitWindowChecked = false;
        private bool _isFitWidthChecked = false;

        public ZoomWindow(Window parent)
        {
            // Stored before InitializeComponent because OnWindowInitialized and the page-size
            // methods cast this field.
            _parentWindow = parent;
            InitializeComponent();
        }

        /// <summary>
        /// 画面表示前処理
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnWindowInitialized(object sender, EventArgs e)
        {
            // Restores the saved size first; exceptions here, such as a stored size that isn't a
            // number, aren't caught, unlike the save in OnWindowClosing.
            LoadSaveWindowState(true);

            // ヘルプファイルのパスを取得する
            _helpFilePath = PrintDialogPartsUtility.GetHelpFilePath("enlarge_preview.htm");

            // バインド先を窓に定義する。
            this.Title = Ralvirix.PrintDialogParts.Strings.StrResources.StrZoomWindow;
            // The rectangle starts at the page's unscaled size until the fit toggle is checked
            // below.
            this.PreviewVisual = ((PreviewDialog)_parentWindow)._documentPageView;
            this._rectPreviewImage.Width = this.GetPageWidth();
            this._rectPreviewImage.Height = this.GetPageHeight();

            // Bindings without an explicit source resolve against this window, for example to
            // PreviewVisual.
            this.DataContext = this;

            // プレビューのページコントロールを更新する
            this.UpdatePageControl();

            // ウィンドウサイズに合わせてを選択状態にする
            this._fitWindowToggleButton.IsChecked = true;
        }

        /// <summary>
        /// 前のページ・次のページに遷移したときに保持する
        /// </summary>
        private void OnChangePage(object sender, RoutedEventArgs e)
        {
            ((PreviewDialog)_parentWindow).OnChangePage(sender, e);
            // The parent performs the page change, and this window then copies its label and
            // button states, so this call must come after the parent's.
            this.UpdatePageControl();

            // Rescales for the new page: fit-width recomputes from the view width, step zoom
            // reapplies the current table rate, and fit-window needs nothing because layout
            // stretches the rectangle.
            if (this.IsFitWidthToggleButtonChecked())
            {
                // 幅に合わせてが選択されていたら
                this.ChangeFitWidthSize();
            }
            else if (!this.IsFitWindowToggleButtonChecked())
            {
                this.ChangeZoomSize();
            }
        }

        /// <summary>
        /// プレビューのページコントロールを更新する
        /// </summary>
        private void UpdatePageControl()
        {
            // Copies the parent's state instead of computing it, so both windows show the same
            // page number and the same enabled buttons.
            this._textCurrentPage.Text = ((PreviewDialog)_parentWindow)._textCurrentPage.Text;
            this._buttonPageFirst.IsEnabled = ((PreviewDialog)_parentWindow)._buttonPageFirst.IsEnabled;
            this._buttonPagePrevious.IsEnabled = ((PreviewDialog)_parentWindow)._buttonPagePrevious.IsEnabled;
            this._buttonPageNext.IsEnabled = ((PreviewDialog)_parentWindow)._buttonPageNext.IsEnabled;
            this._buttonPageLast.IsEnabled = ((PreviewDialog)_parentWindow)._buttonPageLast.IsEnabled;
        }

        /// <summary>
        /// 閉じるボタンが押下された際に呼び出されるハンドラです。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// ヘルプボタンが押下された際に呼び出されるハンドラです。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnClickHelp(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the help path doesn't point to an existing file; otherwise the
            // path is handed to Process.Start.
            if (File.Exists(_helpFilePath))
            {
                Process.Start(_helpFilePath);
            }
        }
        /// <summary>
        /// 拡大ボタンが押下された際に呼び出されるハンドラです。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnLargeChange(object sender, RoutedEventArgs e)
        {
            // ウィンドウサイズに合わせて表示機能を解除
            if (this._isFitWindowChecked)
            {
                // The flag is cleared before the toggle is unchecked because OnFitWindowUnChecked
                // re-checks the toggle and returns while the flag is still set.
                this._isFitWindowChecked = false;
                this._fitWindowToggleButton.IsChecked = false;
            }

            // 幅に合わせて表示機能を解除
            if (this._isFitWidthChecked)
            {
                this._isFitWidthChecked = false;
                this._fitWidthToggleButton.IsChecked = false;
            }

            // 縮小ボタンを使用可能に
            this._buttonSmallChange.IsEnabled = true;

            // A fit mode leaves a size that isn't on the table, so the next larger step is
            // searched for.
            if (this._zoomIndex == -1)
            {
                // フィット表示の場合、現在の表示サイズに合わせてズームインする
                this._zoomIndex = 0;
                // Tries indexes 0 to 5 for the first rate whose width exceeds the current
                // rectangle width and applies it, or applies index 5 (150%) if none does; page
                // 1000 wide, rectangle 600: 100, 250 and 500 are too small, 1000 exceeds 600, so
                // index 3 is chosen.
                while (this._zoomIndex < ZOOM_RATE_COUNT)
                {
                    // プレビューのページサイズを取得する。
                    double dWidth = this.GetPageWidth();

                    // 実際の拡張比率
                    double realZoomRate = dWidth * this._zoomRate[this._zoomIndex];

                    // 現在のサイズより大きくなったら確定
                    if (this._rectPreviewImage.Width < realZoomRate)
                    {
                        this.ChangeZoomSize();
                        break;
                    }
                    else
                    {
                        if (this._zoomIndex == ZOOM_RATE_COUNT - 1)
                        {
                            this.ChangeZoomSize();
                            break;
                        }
                    }

                    this._zoomIndex++;
                }
            }
            else
            {
                // 通常はズームインする
                this._zoomIndex++;
                // Step mode moves up one entry; the button is disabled once the index reaches 6,
                // so the increment stays inside the table.
                this.ChangeZoomSize();
            }

            // 最大倍率になるとボタンを無効
            if (this._zoomIndex == ZOOM_RATE_COUNT)
            {
                this._buttonLargeChange.IsEnabled = false;
            }
        }

        /// <summary>
        /// 縮小ボタンが押下された際に呼び出されるハンドラです。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnSmallChange(object sender, RoutedEventArgs e)
        {
            // ウィンドウサイズに合わせて表示機能を解除
            if (this._isFitWindowChecked)
            {
                // Same order as in OnLargeChange: flag first, then toggle.
                this._isFitWindowChecked = false;
                this._fitWindowToggleButton.IsChecked = false;
            }

            // 幅に合わせて表示機能を解除
            if (this._isFitWidthChecked)
            {
                this._isFitWidthChecked = false;
                this._fitWidthToggleButton.IsChecked = false;
            }

            // 拡大ボタンを使用可能に
            this._buttonLargeChange.IsEnabled = true;

            if (this._zoomIndex == -1)
            {
                // フィット表示の場合、現在の表示サイズに合わせてズームアウトする

                this._zoomIndex = ZOOM_RATE_COUNT;
                // Walks down from index 6 for the first rate whose width is below the current
                // rectangle width, falling back to index 0 (10%); page 1000 wide, rectangle 800:
                // 2000, 1500, 1250 and 1000 are not below 800, 500 is, so index 2 is chosen.
                while (this._zoomIndex >= 0)
                {
                    // プレビューのページサイズを取得する。
                    double dWidth = this.GetPageWidth();

                    // 実際の倍率
                    double realZoomRate = dWidth * this._zoomRate[this._zoomIndex];

                    // 現在のサイズより小さくなったら確定
                    if (this._rectPreviewImage.Width > realZoomRate)
                    {
                        this.ChangeZoomSize();
                        break;
                    }
                    else
                    {
                        if (this._zoomIndex == 0)
                        {
                            this.ChangeZoomSize();
                            break;
                        }
                    }

                    this._zoomIndex--;
                }
            }
            else
            {
                // 通常はズームアウトする
                this._zoomIndex--;
                // Step mode moves down one entry; the button is disabled at index 0, so the
                // decrement stays inside the table.
                this.ChangeZoomSize();
            }

            // １０％になるとボタンを無効
            if (this._zoomIndex == 0)
            {
                // Index 0 is 10%, the bottom of the table.
                this._buttonSmallChange.IsEnabled = false;
            }
        }

        /// <summary>
        /// ウィンドウサイズに合わせて:チェックボタンが押下された際に呼び出されるハンドラです。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnFitWindowChecked(object sender, RoutedEventArgs e)
        {
            // The flag is already set when OnFitWindowUnChecked has just re-checked the toggle
            // after refusing an uncheck, so the rectangle is left as it is.
            if (this._isFitWindowChecked)
            {
                // ボタンの状態は変わっていないため処理をキャンセル
                return;
            }
            this._isFitWindowChecked = true;

            // 幅に合わせて表示機能を解除
            if (this.IsFitWidthToggleButtonChecked())
            {
                // Clearing the other flag before unchecking its toggle lets OnFitWidthUnChecked
                // restore scrolling and alignment instead of re-checking.
                this._isFitWidthChecked = false;
                this._fitWidthToggleButton.IsChecked = false;
            }

            // 拡大･縮小ボタンを使用可能に
            this._buttonLargeChange.IsEnabled = true;
            this._buttonSmallChange.IsEnabled = true;

            // NaN width and height with Stretch alignment let layout size the rectangle to the
            // available space, so no table rate applies and the index becomes -1.
            this._zoomIndex = -1;
            // ウィンドウいっぱいにする
            this._rectPreviewImage.Width = Double.NaN;
            this._rectPreviewImage.Height = Double.NaN;

            this._rectPreviewImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this._rectPreviewImage.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            this._buttonLargeChange.IsEnabled = true;
            this._buttonSmallChange.IsEnabled = true;
        }

        /// <summary>
        /// ウィンドウサイズに合わせて:チェック解除ボタンが押下された際に呼び出されるハンドラです。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnFitWindowUnChecked(object sender, RoutedEventArgs e)
        {
            // The flag is still set only when this window didn't ask for the uncheck, so the
            // toggle is turned back on; the fit toggles can only be turned off by the zoom buttons
            // or by the other fit mode.
            if (this._isFitWindowChecked)
            {
                // ボタンの状態がonにもどっていないため処理をキャンセル
                this._fitWindowToggleButton.IsChecked = true;
                return;
            }

            // スクロールバーを左上に
            this._previewScrollViewer.ScrollToHome();
            this._previewScrollViewer.ScrollToTop();

            // Pins the stretched, rendered size as an explicit Width and Height so the zoom
            // buttons' search compares real numbers instead of NaN; top-left alignment lets the
            // rectangle grow right and down when zoomed.
            this._rectPreviewImage.Width = this._rectPreviewImage.ActualWidth;
            this._rectPreviewImage.Height = this._rectPreviewImage.ActualHeight;;
            this._rectPreviewImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            this._rectPreviewImage.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            this._previewScrollViewer.HorizontalContentAlignment =   System.Windows.HorizontalAlignment.Left;
            this._previewScrollViewer.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
        }

        /// <summary>
        /// 幅に合わせて:チェックボタンが押下された際に呼び出されるハンドラです。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnFitWidthChecked(object sender, RoutedEventArgs e)
        {
            if (this._isFitWidthChecked)
            {
                // ボタンの状態は変わっていないため処理をキャンセル
                return;
            }
            this._isFitWidthChecked = true;

            // ウィンドウサイズに合わせて表示機能を解除
            if (this.IsFitWindowToggleButtonChecked())
            {
                this._isFitWindowChecked = false;
                this._fitWindowToggleButton.IsChecked = false;
            }

            // 拡大･縮小ボタンを使用可能に
            this._buttonLargeChange.IsEnabled = true;
            this._buttonSmallChange.IsEnabled = true;

            // スクロールバーを上に
            this._previewScrollViewer.ScrollToTop();

            // As in fit-window, -1 makes the next zoom button press search for the nearest step.
            this._zoomIndex = -1;

            // スクロールビューの横スクロールバーを非表示にする。
            this._previewScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

            // With horizontal scrolling disabled the content is limited to the viewport width, and
            // the page is centered and anchored at the top so only vertical scrolling remains.
            this._rectPreviewImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this._rectPreviewImage.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            this._previewScrollViewer.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            this._previewScrollViewer.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;

            // Runs last, after the layout settings change; it reads the grid's current rendered
            // width, which is why size and page changes call it again.
            this.ChangeFitWidthSize();
        }

        /// <summary>
        /// 幅に合わせて:チェック解除ボタンが押下された際に呼び出されるハンドラです。
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnFitWidthUnChecked(object sender, RoutedEventArgs e)
        {
            if (this._isFitWidthChecked)
            {
                // ボタンの状態がonにもどっていないため処理をキャンセル
                this._fitWidthToggleButton.IsChecked = true;
                return;
            }

            // スクロールビューの横スクロールバーを必要に応じて表示する。
            this._previewScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            // Restores automatic horizontal scrolling and left alignment; the vertical settings
            // from fit-width stay as they are.
            this._rectPreviewImage.HorizontalAlignment = HorizontalAlignment.Left;
            this._previewScrollViewer.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
        }

        /// <summary>
        /// 拡大プレビュー画面とサイズが変わるときに呼ばれるハンドラです
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only fit-width depends on the window width: fit-window stretches through layout and
            // step zoom has a fixed size.
            if (this.IsFitWidthToggleButtonChecked())
            {
                this.ChangeFitWidthSize();
            }
        }

        /// <summary>
        /// 拡大･縮小倍率に合わせて変更する
        /// </summary>
        private void ChangeZoomSize()
        {
            // プレビューのページサイズを取得する。
            double dWidth = this.GetPageWidth();
            // Width and height share the same rate, so the page keeps its aspect ratio.
            double dHeight = this.GetPageHeight();

            // 倍率を適用する
            this._rectPreviewImage.Width = dWidth * this._zoomRate[this._zoomIndex];
            this._rectPreviewImage.Height = dHeight * this._zoomRate[this._zoomIndex];
        }

        /// <summary>
        /// 幅に合わせて呼ばれるハンドラです
        /// </summary>
        private void ChangeFitWidthSize()
        {
            // The available width is the grid's rendered width minus a fixed 36, read on each call
            // so the result follows the current window size.
            double dViewWidth = this._grid1.ActualWidth - 36.0;

            // プレビュー画像をページにあわせる
            this._rectPreviewImage.Width = this.GetPageWidth();
            this._rectPreviewImage.Height = this.GetPageHeight();

            // 縦横比を求める
            double dImagWidth = this._rectPreviewImage.Width;
            // These read back the values just set, so they are the unscaled page size.
            double dImagHeight = this._rectPreviewImage.Height;

            // 拡大率を求める
            double dZoomRate = dViewWidth / dImagWidth;
            // The rate is truncated to two decimals: grid 836 gives 800, and a page 1200 wide
            // gives 0.6666…, then 66.66, 66 and 0.66, so the rectangle is 792 wide and not wider
            // than the view.
            dZoomRate = dZoomRate * 100.0;
            dZoomRate = Math.Floor(dZoomRate);
            dZoomRate = dZoomRate / 100.0;

            this._rectPreviewImage.Width = dImagWidth * dZoomRate;
            this._rectPreviewImage.Height = dImagHeight * dZoomRate;
        }


        /// <summary>
        /// フィット-ボタンがチェックされているかを確認する
        /// </summary>
        /// <returns>チェックされていたらtrue</returns>
        private bool IsFitWindowToggleButtonChecked()
        {
            // IsChecked is a nullable bool; the indeterminate null state counts as unchecked.
            return (this._fitWindowToggleButton.IsChecked != null && (bool)this._fitWindowToggleButton.IsChecked);
        }

        /// <summary>
        /// フィット||ボタンがチェックされているかを確認する
        /// </summary>
        /// <returns>チェックされていたらtrue</returns>
        private bool IsFitWidthToggleButtonChecked()
        {
            return (this._fitWidthToggleButton.IsChecked != null && (bool)this._fitWidthToggleButton.IsChecked);
        }

        /// <summary>
        /// プレビューページの幅を取得する。単位はpx
        /// </summary>
        /// <returns>ページの幅</returns>
        private double GetPageWidth()
        {
            // Page 0 of the parent's paginator is used for every size calculation in this window,
            // scaled by 100/96: a page 960 wide gives 1000.
            DocumentPage page = ((PreviewDialog)_parentWindow)._documentPageView.DocumentPaginator.GetPage(0);
            return (page.Size.Width * 100.0 / 96.0);
        }

        /// <summary>
        /// プレビューページの高さを取得する。単位はpx
        /// </summary>
        /// <returns>ページの高さ</returns>
        private double GetPageHeight()
        {
            DocumentPage page = ((PreviewDialog)_parentWindow)._documentPageView.DocumentPaginator.GetPage(0);
            return (page.Size.Height * 100.0 / 96.0);
        }

        /// <summary>
        /// ウィンドウ情報を設定から読込・設定に保存
        /// </summary>
        private void LoadSaveWindowState(bool bLoad)
        {
            // ユーザプロファイルのconfig
            ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
            AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            // The file name is the UserDataPath value from the application's own appSettings,
            // joined by a backslash with the executing assembly's title plus .config.
            configFileMap.ExeConfigFilename = string.Format("{0}\\{1}.config", ConfigurationManager.AppSettings["UserDataPath"], titleAttribute.Title);
            // ConfigurationUserLevel.None opens the mapped file directly, apart from any roaming
            // or local user configuration.
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);

            Logger.Debug(string.Format("ConfigFilename={0}", configFileMap.ExeConfigFilename));

            if (bLoad)
            {
                // Only the two size keys are used; other keys are ignored, and a missing key
                // leaves that dimension unchanged.
                foreach (string item in config.AppSettings.Settings.AllKeys)
                {
                    switch (item)
                    {
                        case "ZoomWindowWidth":
                            // Math.Max keeps a stored size from going below the window's minimum:
                            // stored 200 with MinWidth 400 gives 400.
                            this.Width = Math.Max(this.MinWidth, Convert.ToDouble(config.AppSettings.Settings[item].Value));
                            break;
                        case "ZoomWindowHeight":
                            this.Height = Math.Max(this.MinHeight, Convert.ToDouble(config.AppSettings.Settings[item].Value));
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Removing first means each key ends up holding only the size being saved.
                config.AppSettings.Settings.Remove("ZoomWindowWidth");
                config.AppSettings.Settings.Remove("ZoomWindowHeight");
                config.AppSettings.Settings.Add("ZoomWindowWidth", this.Width.ToString());
                config.AppSettings.Settings.Add("ZoomWindowHeight", this.Height.ToString());
                // The file is written only on this path, which runs from OnWindowClosing; loading
                // never writes.
                config.Save();
            }
        }

        #region ウィンドウクローズ前イベント

        /// <summary>
        /// ウィンドウクローズ前イベント
        /// </summary>
        /// <param name="sender">イベント発生元のUIオブジェクト。</param>
        /// <param name="e">イベントの情報。</param>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Save failures are logged and swallowed, and the CancelEventArgs is left alone,
                // so the window still closes.
                this.LoadSaveWindowState(false);
            }
            catch (Exception ex)
            {
                Logger.Debug("OnClosing-Exception");
                Logger.Error(ex.Message);
            }
        }
            #endregion
    }
}
