/*
 * Provides a WPF window for deleting and reordering the pages of document 0 of a RollUpDocument,
 * with the outcome reported through IsResult. Initialize has to run after construction and before
 * the window is shown, because it stores _rollUpDocument, wires the rendering, list-size and
 * page-box handlers, loads saved window settings and fills _listView with one PageItem per page.
 * Thumbnail geometry is computed lazily: UpdateThumbnailList queues AddThumbnail on the dispatcher
 * only for rows near the visible area, and it is re-run after rendering, width changes, large
 * scrolls, deletions and drops. Selection changes drive the preview pane, the navigation buttons
 * and the delete-button state. Deleting sets a page's NewIndex to -1 at once, a drop reorders by
 * inserting copies and removing the originals, and OK writes each item's list position into
 * NewIndex. Window size, list width and preview visibility are saved to a config file whenever the
 * window closes.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Configuration;
using System.Reflection;
using Ralvirix.Pslib.Data.RollUpDocument;
using Ralvirix.Pslib.Util;
using Ralvirix.PrintDialogParts.Strings;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// PageEdit.xaml の相互作用ロジック
    /// </summary>
    public partial class PageEditWindow : Window, IDisposable
    {
        #region 定数
        /// <summary>処理結果 キャンセル</summary>
        public const int PAGEEDIT_CANCEL = 0;
        /// <summary>処理結果 OK</summary>
        public const int PAGEEDIT_OK = 1;
        /// <summary>処理結果 メモリ例外発生</summary>
        public const int PAGEEDIT_MEMORYEXCEPTION = 2;
        /// <summary>処理結果 その他例外発生</summary>
        public const int PAGEEDIT_EXCEPTION = 3;

        /// <summary>
        /// プレビューエリア横幅最小値
        /// </summary>
        const double GRID_PREVIEW_MINSIZE = 350.0;

        /// <summary>
        /// サムネイルキャンバスサイズ
        /// </summary>
        const double CANVAS_SIZE = 145.0;

        /// <summary>
        /// サムネイルマーク用矩形サイズ
        /// </summary>
        const double SELECT_SIZE = 6.0;

        /// <summary>
        /// ドラッグバー横サイズ
        /// </summary>
        const double DRAG_BAR_WIDTH = 3.0;

        /// <summary>
        /// ページイメージ縮小率
        /// </summary>
        const double IMAGE_SCALING = 0.9586206896551724;
		#endregion

		#region field
        /// <summary>
        /// Set in Initialize; OnClickHelp opens it only if the file exists, so a missing help file
        /// makes Help do nothing.
        /// </summary>
        string _helpFilePath; // ヘルプファイルパス
        /// <summary>
        /// Cursor captured in Initialize just before it switches to the wait cursor; AddThumbnail,
        /// UpdateThumbnailList and Dispose restore it in their finally or cleanup steps.
        /// </summary>
        Cursor _preCursor; // ポインタ保管用変数
        /// <summary>
        /// Slot 0 holds the disabled icon and slot 1 the enabled one, matching the IsImage values;
        /// the file name order in Initialize must keep to this.
        /// </summary>
        readonly BitmapImage[] _deletePageImage = new BitmapImage[2]; // ページ削除ボタンアイコン用イメージ
        readonly object _lockThread = new object(); // サムネイルスレッド同期オブジェクト
        /// <summary>
        /// Scroll offsets and viewport sizes recorded at the end of each UpdateThumbnailList;
        /// OnScrollChanged compares new values against them to decide whether another update is
        /// worth doing.
        /// </summary>
        readonly ScrollViewerInfo _previousInfo = new ScrollViewerInfo(); // スクロールビュワーの情報
        /// <summary>
        /// Lock object held for the whole body of UpdateThumbnailList.
        /// </summary>
        readonly object _lockUpdateThumbnail = new object();
        /// <summary>
        /// Window-relative pointer position (GetPosition(null)) at mouse down;
        /// OnPageListViewPreviewMouseMove measures the drag distance from it.
        /// </summary>
        Point _startPosition; // ドラッグ開始時のマウスポインタの座標
        /// <summary>
        /// Snapshot of the selected items taken on a mouse press over an already selected item; a
        /// non-empty list is what lets a mouse move start the drag, and the list itself is the drag
        /// data.
        /// </summary>
        List<PageItem> _dragItems; // ドラッグ時のアイテムリスト
        /// <summary>
        /// Makes Dispose run its body once; later calls return at once.
        /// </summary>
        bool _disposed;

        /// <summary>
        /// 現在選択しているアイテムのインデックス
        /// </summary>
        int _currentIndex;

        /// <summary>
        /// ページ削除中を表すフラグ
        /// </summary>
        bool _deletingFlag;

        /// <summary>
        /// プレビューエリアが表示されているか
        /// </summary>
        bool _isPreviewHide;

        /// <summary>
        /// 縮小前のページサムネイルエリア（＋上下ボタン）の横幅
        /// </summary>
        double _gridPageListWidthBack;

        /// <summary>
        /// 縮小前のボーダーエリアの横幅
        /// </summary>
        double _gridBorderWidthBack;

        /// <summary>
        /// ページアイテムのスクロールビュア
        /// </summary>
        ScrollViewer _pageItemScrollViewer;
		#endregion

		#region 呼び出し元からのメッセージ応答用プロパティ
        /// <summary>
        /// 処理結果（０：キャンセル、１：OK）
        /// </summary>
        public int IsResult { get; internal set; }
	    #endregion

		#region クラス変数
		/// <summary>
		/// ページ削除の変更前/変更後イメージ
		/// </summary>
		volatile RollUpDocument _rollUpDocument;

        /// <summary>
        /// List position of the item whose drop marker is lit during a drag, or -1 when none is
        /// lit; both QueryContinueDrag and Drop clear that marker before doing anything else.
        /// </summary>
        int previousDragItemIndex = -1;

        /// <summary>
        /// 上下ボタンの移動方向
        /// </summary>
        private enum ePage
        {
            /// <summary>
            /// Values are compared with the navigation button's Tag in OnChangePage: First and Last
            /// are jump targets, while -1 and 1 are added to the selected index as offsets, so a
            /// Tag of 0 means "first page", not "stay".
            /// </summary>
            First = 0,
            Previous = -1,
            Next = 1,
            Last = 2,
        }

        /// <summary>
        /// Icon of the delete-page button (index into _deletePageImage)
        /// </summary>
        private enum IsImage
        {
            /// <summary>
            /// Used as the index into _deletePageImage by SetDeletePageImage.
            /// </summary>
            Disable = 0,
            Enable = 1,
        }
		#endregion
		
		#region イベントハンドラ
        /// <summary>
        /// Static routed commands owned by PageEditWindow; the handlers named after them
        /// (OnListViewDeleteKey, OnHelpF1Key, OnCurrentPageEnterKey) forward to the button
        /// handlers.
        /// </summary>
        public static readonly ICommand CommandListViewDeleteKey = new RoutedCommand("CommandListViewDeleteKey", typeof(PageEditWindow));
        public static readonly ICommand CommandHelpF1Key = new RoutedCommand("CommandHelpF1Key", typeof(PageEditWindow));
        public static readonly ICommand CommandCurrentPageEnterKey = new RoutedCommand("CommandCurrentPageEnterKey", typeof(PageEditWindow));
        /// <summary>
        /// Same signature as AddThumbnail so it can be queued with Dispatcher.BeginInvoke, the
        /// index and document being passed as the invoke arguments.
        /// </summary>
        private delegate void AddThumbnailDelegate(int listViewIndex, RollUpDocument rollUpDocument);
        #endregion

        #region Publicメソッド
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PageEditWindow()
        {
            // Must come first, since the named controls used everywhere else are created by it.
            InitializeComponent();

            // Defaults to cancel, so closing by any route other than OK leaves the result as
            // cancel and OnClosing resets the page indices.
            IsResult = PAGEEDIT_CANCEL;
            // プレビュー画面へのBindingの初期化
            this.DataContext = new PreviewItem();
        }
        #endregion

        #region Publicメソッド
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="rollUpDocument">印刷データ</param>
        public void Initialize(RollUpDocument rollUpDocument)
        {
            // Must be called before the window is shown: the handlers wired here and the document
            // stored here are needed by nearly every other method.
            Logger.Debug("Initialize()-IN");
            // Resolved once here so OnClickHelp only has to check that the file exists.
            _helpFilePath = PrintDialogPartsUtility.GetHelpFilePath("edit_page.htm");

            // リソースのパスを取得する
            var assembly = Assembly.GetExecutingAssembly();
            // The assembly title names the component in the pack URI, so the icons load from this
            // assembly's Resources folder whatever the host application is.
            var attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
            String resourcePath = String.Format("pack://application:,,,/{0};component/Resources", attribute.Title);
            
            // イメージを格納
            String[] deletePageImageFile = new String[] { "DeleteP_d.png", "DeleteP_n.png" };
            // Loads both delete-button icons in the order the IsImage values expect.
            for (int i = 0; i < deletePageImageFile.Length; i++)
            {
                _deletePageImage[i] = new BitmapImage(new Uri(String.Format("{0}/{1}", resourcePath, deletePageImageFile[i]), UriKind.Absolute));
                // Freezing makes each bitmap immutable, so the same instance can be handed to the
                // button's Image on every enable or disable without being copied.
                if (_deletePageImage[i].CanFreeze)
                    _deletePageImage[i].Freeze();
            }
            
            // Wired here, not in the constructor, so these handlers cannot fire before
            // _rollUpDocument has been set below.
            this.ContentRendered += this.OnContentRendered;
            _listView.SizeChanged += this.OnListView_SizeChanged;
            _textBoxCurrentPage.TextChanged += this.OnCurrentPageTextChanged;
            _textBoxCurrentPage.LostFocus += new RoutedEventHandler(this.OnCurrentPageLostFocus);

            this.Title = StrResources.StrPageEdit;
            this._rollUpDocument = rollUpDocument;
            // The same call is made on Cancel and on a cancelled close, so each session reads and
            // leaves NewIndex values from the same reset state.
            _rollUpDocument.ResetNewPageIndex(0);

            // ポインタ保管
            this._preCursor = this.Cursor;
            // Wait cursor while the list is filled; the thumbnail code restores _preCursor
            // afterwards.
            this.Cursor = Cursors.Wait;
            // Loads the saved width, height, list width and preview-hidden flag; it may call
            // OnPreviewHide, which needs the grid controls that InitializeComponent created.
            this.LoadSaveWindowState(true);

            // Only document 0 is edited; every RollUpDocument call in this window passes 0 as the
            // document argument.
            int sheets = rollUpDocument.GetPageCount(0);
            
            // Each PageItem keeps j as Index (its position when loaded, later used to find the
            // entry to mark deleted), the document's NewIndex as CurrentIndex (used to fetch size
            // and brush), and a 1-based PageNo label that is renumbered after deletions. Sizes
            // stay 0 until AddThumbnail fills them in.
            for (int j = 0; j < sheets; j++)
            {
                RollUpFixedPageItem rollUpFixedPage = rollUpDocument.GetRollUpFixedPageItem(0, j);
                int OriginalIndex = rollUpFixedPage.OriginalIndex;
                int NewIndex = rollUpFixedPage.NewIndex;

                _listView.Items.Add(
                    new PageItem()
                    {
                        Index = j,
                        BorderBackground = Brushes.White,
                        RectangleWidth = 0,
                        RectangleHeight = 0,
                        RectangleLeft = 0,
                        RectangleTop = 0,
                        RectangleFill = Brushes.White,
                        ImageWidth = 0,
                        ImageHeight = 0,
                        ImageLeft = 0,
                        ImageTop = 0,
                        PageNo = (j + 1).ToString(),
                        OriginalIndex = OriginalIndex,
                        CurrentIndex = NewIndex,
                        DropBorderLeftFill = System.Windows.Media.Brushes.Gray,
                        DropBorderRightFill = System.Windows.Media.Brushes.Gray,
                        DropBorderLeftOpacity = 0,
                        DropBorderRightOpacity = 0,
                    });
            }

            // Selects the first page so the preview and page box start on page 1.
            _listView.SelectedIndex = 0;

            // No thumbnail exists yet, so UpdatePreview takes the brush and size straight from the
            // document for this first page.
            this.UpdatePageButtonPreview();

            _textTotalPage.Text = String.Format("{0}", _listView.Items.Count);

            Logger.Debug("Initialize()-OUT");
        }

        // サムネイルを作成する
        private void AddThumbnail(int listViewIndex, RollUpDocument rollUpDocument)
        {
            // Runs later on the dispatcher, queued by UpdateThumbnailList; by then Dispose may
            // have emptied the list, so an empty list is left alone.
            if(_listView.Items.Count == 0)
            {
                Logger.Debug("_listView.Items.Count == 0");
                return;
            }
            this.Cursor = Cursors.Wait;

            try
            {
                // The document page is chosen by the item's CurrentIndex, not its list position,
                // so a reordered item still gets its own page's size and brush.
                PageItem pageItem = _listView.Items[listViewIndex] as PageItem;
                int pageItemIndex = pageItem.CurrentIndex;
                // 当該インデックスのページサイズ取得
                Size? pageSize = rollUpDocument.GetSize(0, pageItemIndex);

                // 当該インデックスのページサイズが取得できなければ、処理終了
                if (!pageSize.HasValue)
                {
                    // Returns without setting PageCreated, so the next UpdateThumbnailList queues
                    // this item again.
                    Logger.Error("Cannot get page size.");
                    return;
                }

                double pageWidth = pageSize.Value.Width;
                double pageHeight = pageSize.Value.Height;

                // 当該インデックスのページブラシ取得
                Brush pageBrush = rollUpDocument.GetBrush(0, pageItemIndex);
                // A null brush is handled the same way: logged, the item left uncreated and
                // retried on the next update.
                if (pageBrush == null)
                {
                    Logger.Error("Cannot get page brush.");
                    return;
                }

                // Cached on the item so UpdatePreview can use them without asking the document
                // again.
                pageItem.PageWidth = pageWidth; // プレビュー画面用情報
                pageItem.PageHeight = pageHeight; // プレビュー画面用情報
                pageItem.PageBrush = pageBrush; // プレビュー画面用情報

                // The rect values size the outer selection rectangle, the image values the page
                // picture inside it; both are scaled by IMAGE_SCALING, with the longer page side
                // mapped to the canvas.
                double rectWidth;
                double rectHeight;
                double imageWidth;
                double imageHeight;

                // ページの大きい辺を表示エリアいっぱいに表示し、
                // 小さい辺は比率を維持して表示する
                if (pageWidth > pageHeight)
                {
                    // Landscape example, page 800 x 600: rectWidth 139, rectHeight
                    // 145/800*600*IMAGE_SCALING ≈ 104.25, imageWidth ≈ 133.25, imageHeight
                    // 139/800*600*IMAGE_SCALING ≈ 99.94.
                    rectWidth = (CANVAS_SIZE - SELECT_SIZE); // 145 - 6 = 139
                    rectHeight = (CANVAS_SIZE / pageWidth * pageHeight * IMAGE_SCALING);
                    imageWidth = ((CANVAS_SIZE - SELECT_SIZE) * IMAGE_SCALING); // (145 - 6) * 縮小率 ≒ 133.25
                    imageHeight =  ((CANVAS_SIZE - SELECT_SIZE) / pageWidth * pageHeight * IMAGE_SCALING);
                }
                else
                {
                    // Portrait pages and square pages (width equal to height) take this branch,
                    // which mirrors the landscape one with height as the long side.
                    rectWidth = CANVAS_SIZE / pageHeight * pageWidth * IMAGE_SCALING;
                    rectHeight = (CANVAS_SIZE - SELECT_SIZE); // 145 - 6 = 139
                    imageWidth = (CANVAS_SIZE - SELECT_SIZE) / pageHeight * pageWidth * IMAGE_SCALING;
                    imageHeight = ((CANVAS_SIZE - SELECT_SIZE) * IMAGE_SCALING); // (145 - 6) * 縮小率 ≒ 133.25
                }

                pageItem.RectangleWidth = rectWidth;
                pageItem.RectangleHeight = rectHeight;
                // Centres the box in the 145-wide canvas and shifts it left by the drag-bar width:
                // rectWidth 139 gives (145-139)/2-3 = 0, and imageWidth ≈ 133.25 gives about 2.88.
                pageItem.RectangleLeft = (CANVAS_SIZE - rectWidth) / 2 - DRAG_BAR_WIDTH;
                pageItem.RectangleTop = (CANVAS_SIZE - rectHeight) / 2;
                pageItem.ImageWidth = imageWidth;
                pageItem.ImageHeight = imageHeight;
                pageItem.ImageLeft = (CANVAS_SIZE - imageWidth) / 2 - DRAG_BAR_WIDTH;
                pageItem.ImageTop = (CANVAS_SIZE - (imageHeight)) / 2;
                // Marks the item done so later UpdateThumbnailList passes do not queue it again.
                pageItem.PageCreated = true;
            }
            catch (OutOfMemoryException ex)
            {
                Logger.Debug("AddThumbnail-OutOfMemoryException");
                Logger.Error(ex.Message);
                // Forces a collection after running out of memory and records
                // PAGEEDIT_MEMORYEXCEPTION in IsResult for the caller to read.
                GC.Collect();
                IsResult = PAGEEDIT_MEMORYEXCEPTION;
            }
            catch (Exception ex)
            {
                // Other failures are only logged; PageCreated stays false, so the item is retried
                // on the next update.
                Logger.Debug("AddThumbnail-Exception");
                Logger.Error(ex.Message);
            }
            finally
            {
                // Restores the cursor saved in Initialize whether or not sizing succeeded.
                this.Cursor = _preCursor;
            }
        }

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Guard flag set before any cleanup, so a second call does nothing even if the
                // first one threw.
                if (_disposed) return;
                _disposed = true;

                Logger.Debug("Dispose()-IN");
                // ポインタを元に戻す
                if (_preCursor != null)
                    this.Cursor = _preCursor;
                
                // Set so that OnSelectionPage, if raised while the items are cleared, skips its
                // work.
                _deletingFlag = true;
                // ListViewをクリア
                _listView.Items.Clear();
            }
            catch (Exception ex)
            {
                Logger.Debug("Dispose-Exception");
                Logger.Error(ex.Message);
            }
            finally
            {
                // Collection and exit log run even when clearing threw.
                GC.Collect();
                Logger.Debug("Dispose()-OUT");
            }
        }
        #endregion

        #region Privateメソッド
        /// <summary>
        /// ウィンドウアイコンを消す
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // ウィンドウのアイコンを非表示にする
            IconHelper.RemoveIcon(this);
        }

        #region イベントハンドラ（ウィンドウ）
        /// <summary>
        /// Loadedイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only logs; the real start-up work is split between Initialize and OnContentRendered.
            Logger.Debug("OnLoaded()");
        }

        /// <summary>
        /// ContentRenderedイベント（ListViewの描画）ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnContentRendered(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("OnContentRendered()-IN");
                // The ScrollViewer lives inside the ListView's template, so it can be found only
                // once content has rendered, which is why this lookup is here and not in
                // Initialize.
                _pageItemScrollViewer = PageEditWindow.GetScrollViewer(_listView) as ScrollViewer;
                // From now on, scrolling can trigger thumbnail updates.
                _pageItemScrollViewer.ScrollChanged += this.OnScrollChanged;

                // Delete is disabled while thumbnails are queued; because UpdateThumbnailList only
                // queues work, EnableDeletePage runs as soon as queuing ends and restores the
                // state from the selection.
                DisableDeletePage();
                UpdateThumbnailList();
                EnableDeletePage();

                Logger.Debug("OnContentRendered()-OUT");
            }
            catch (Exception)
            {
                // Failures are swallowed and logged only as the exit marker, leaving the window
                // open.
                Logger.Debug("OnContentRendered()-OUT");
            }
        }
        #endregion

        #region ListView関連
        /// <summary>
        /// プレビュー部分用の縦横サイズと向きを設定する
        /// </summary>
        private void UpdatePreview()
        {
            double pageWidth = 0;
            double pageHeight = 0;
            // Preview follows the selected item; with several items selected, SelectedItem is the
            // first one.
            PageItem pageItem = _listView.SelectedItem as PageItem;
            // プレビュー画面用のブラシを取得
            Brush brush = pageItem.PageBrush;
            // A null brush means AddThumbnail has not run for this item yet, so size and brush are
            // fetched from the document directly and are not cached on the item.
            if (brush == null) // サムネイルを画面描画していない場合
            {
                int index = pageItem.CurrentIndex;
                brush = _rollUpDocument.GetBrush(0, index);
                // Takes the nullable size's Value directly, unlike AddThumbnail, which checks
                // HasValue first.
                Size pageSize = _rollUpDocument.GetSize(0, index).Value;

                pageWidth = pageSize.Width;
                pageHeight = pageSize.Height;
            }
            // サムネイルを画面描画している場合
            else
            {
                pageWidth = pageItem.PageWidth;
                pageHeight = pageItem.PageHeight;
            }

            (this.DataContext as PreviewItem).PreviewBrush = brush;
            (this.DataContext as PreviewItem).PreviewWidth = pageWidth;
            (this.DataContext as PreviewItem).PreviewHeight = pageHeight;
        }

        /// <summary>
        /// ListViewのサイズを変更した時に、表示位置を現在の選択アイテムにする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width changes matter, since the number of columns, and so which items are
            // visible, depends on width; the scroll happens first so the update reads offsets that
            // include the selected item.
            if (e.WidthChanged)
            {
                _listView.ScrollIntoView(_listView.SelectedItem);
                DisableDeletePage();
                UpdateThumbnailList();
                EnableDeletePage();
            }
        }

        /// <summary>
        /// サムネイル一覧をスクロールした時に、サムネイルが表示されていないページを再描画する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Refreshes only when an offset or viewport size has moved by at least one canvas size
            // (145) either way since the last update: scrolling from 0 to 100 does nothing, to 150
            // triggers. CalcViewableCount's extra rows cover the smaller moves.
            if (   (e.VerticalOffset - _previousInfo.VerticalOffset) >= CANVAS_SIZE
                || (e.ViewportHeight - _previousInfo.ViewportHeight) >= CANVAS_SIZE
                || (e.HorizontalOffset - _previousInfo.HorizontalOffset) >= CANVAS_SIZE
                || (e.ViewportWidth - _previousInfo.ViewportWidth) >= CANVAS_SIZE
                || (_previousInfo.VerticalOffset - e.VerticalOffset) >= CANVAS_SIZE
                || (_previousInfo.ViewportHeight - e.ViewportHeight) >= CANVAS_SIZE
                || (_previousInfo.HorizontalOffset - e.HorizontalOffset) >= CANVAS_SIZE
                || (_previousInfo.ViewportWidth - e.ViewportWidth) >= CANVAS_SIZE)
            {
                DisableDeletePage();
                UpdateThumbnailList();
                EnableDeletePage();
            }
        }

        /// <summary>
        /// サムネイル一覧を更新する
        /// </summary>
        private void UpdateThumbnailList()
        {
            // The lock covers the whole update, including the cursor swap and the _previousInfo
            // record.
            lock (_lockUpdateThumbnail)
            {
                this.Cursor = Cursors.Wait;
                try
                {
                    // Before OnContentRendered has found the scroll viewer there is nothing to
                    // measure; the finally block still restores the cursor.
                    if (_pageItemScrollViewer == null)
                        return;
                    ViewableInfo viewInfo = this.CalcViewableCount(_pageItemScrollViewer);

                    // サムネイル描画が実施されていないかつ、表示中の画像を対象にする
                    for (int i = viewInfo.StartIndex; i < viewInfo.StartIndex + viewInfo.Count; i++)
                    {
                        // The range from CalcViewableCount can run past the last item on the final
                        // rows.
                        if (_listView.Items.Count <= i) // 存在しないページは描画しない
                            break;

                        var pageItem = _listView.Items[i] as PageItem;

                        // Items already sized are skipped, so repeated updates queue only missing
                        // thumbnails.
                        if (!pageItem.PageCreated)
                        {
                            var asyncFunc = new AddThumbnailDelegate(AddThumbnail);
                            // Queued with BeginInvoke so this method returns at once and each
                            // thumbnail is sized in a later dispatcher pass; the index, not the
                            // item, is passed.
                            this.Dispatcher.BeginInvoke(asyncFunc, i, _rollUpDocument);
                        }
                    }

                    // Records the state OnScrollChanged compares against, so further small scrolls
                    // are ignored.
                    _previousInfo.VerticalOffset = _pageItemScrollViewer.VerticalOffset;
                    _previousInfo.HorizontalOffset = _pageItemScrollViewer.HorizontalOffset;
                    _previousInfo.ViewportHeight = _pageItemScrollViewer.ViewportHeight;
                    _previousInfo.ViewportWidth = _pageItemScrollViewer.ViewportWidth;
                }
                catch (Exception ex)
                {
                    // Logged with the stack trace and swallowed; the cursor is still restored
                    // below.
                    Logger.Error(String.Format("{0}\n{1}",ex.Message, ex.StackTrace));
                }
                finally
                {
                    // Returns the cursor to the one saved in Initialize.
                    this.Cursor = _preCursor;
                }
            }
        }

        /// <summary>
        /// サムネイル一覧で表示しているアイテム数を計算する
        /// </summary>
        /// <param name="scrollViewer">対象はスクロールビュアーを指定する</param>
        /// <returns></returns>
        private ViewableInfo CalcViewableCount(ScrollViewer scrollViewer)
        {
            // Each row is taken as 184 high and each column as 160 wide.
            const double VIEW_HEIGHT = 100 + 56 + 12 + 16; // サムネイル画像＋ページ番号の高さ＋上下マージンを足す
            const double VIEW_WIDTH = 140 + 12 + 8; // サムネイル画像の横幅＋左右マージンを足す
            var info = new ViewableInfo();

            // 表示列数
            int col = (int)(scrollViewer.ViewportWidth / VIEW_WIDTH);
            // A viewport narrower than one column still counts one column, so the item count is
            // never zero.
            if (col == 0) col = 1; // 1列にも満たずアイテムが非表示になることを避ける
            var row = ((int)(scrollViewer.ViewportHeight / VIEW_HEIGHT)) + 4; // 上下に描画されていないと2つ加算される+余裕を見て描画するため2つ加算
            info.Count = row * col;
            int columnCount = col;

            // 表示開始アイテムインデックス
            var rowOffset = (int)Math.Floor(scrollViewer.VerticalOffset / VIEW_HEIGHT);
            // Start is whole scrolled rows times columns, so it always falls on the first item of
            // a row.
            info.StartIndex = rowOffset * columnCount;

            return info;
        }

        /// <summary>
        /// 親のビジュアル（列挙の最初は指定したコントロールの子）から
        /// スクロールビュアーを探す
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // スクロールビュアーが見つかったら戻り値とする
            if (o is ScrollViewer)
                return o;

            // 子孫の数を数える
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                // 子孫ビジュアルを取得
                var child = VisualTreeHelper.GetChild(o, i);

                // 再帰的に呼び出す
                var result = GetScrollViewer(child);

                // 見つかったら戻り値とする
                if (result != null) 
                    return result;
            }

            // スクロールビュアーが見つからなかったらNULLを返す
            return null;
        }
        #endregion

        #region Window状態のセーブ、ロード
        /// <param name="bLoad">true:Loadする,false:Saveする</param>
        private void LoadSaveWindowState(bool bLoad)
        {
            // The map points ConfigurationManager at a per-user file instead of the executable's
            // own config file.
            ExeConfigurationFileMap exeFileMap = new ExeConfigurationFileMap();

            var assembly = Assembly.GetExecutingAssembly();
            var attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;

            // The path is the UserDataPath app setting, a backslash, the assembly title and
            // ".config".
            exeFileMap.ExeConfigFilename = string.Format("{0}\\{1}.config", ConfigurationManager.AppSettings["UserDataPath"], attribute.Title);
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(exeFileMap, ConfigurationUserLevel.None);
            Logger.Debug(String.Format("ConfigFilename={0}", exeFileMap.ExeConfigFilename));

            // fileDW is reused for both width and height; fileDPLW holds the list width to apply.
            double fileDW;
            double fileDPLW;

            if (bLoad)
            {
                // The current column width is the default if no PageListWidth key is stored.
                GridLength len = _gridPageList.Width;
                fileDPLW = len.Value;

                // Default when no PreviewHide key is stored: preview shown.
                string fileResHD = "false";

                foreach (string key in config.AppSettings.Settings.AllKeys)
                {
                    switch (key)
                    {
                        case "PageEditWidth":
                            fileDW = Convert.ToDouble(config.AppSettings.Settings[key].Value);
                            // Stored sizes below the window's minimum are raised to it.
                            this.Width = fileDW > this.MinWidth ? fileDW : this.MinWidth;
                            break;
                        case "PageEditHeight":
                            fileDW = Convert.ToDouble(config.AppSettings.Settings[key].Value);
                            this.Height = fileDW > this.MinHeight ? fileDW : this.MinHeight;
                            break;
                        case "PageListWidth":
                            fileDPLW = Convert.ToDouble(config.AppSettings.Settings[key].Value);
                            break;
                        case "PreviewHide":
                            fileResHD = config.AppSettings.Settings[key].Value;
                            break;
                    }
                }

                // The list column may take at most the width left after the border column and the
                // 350 minimum for the preview: width 1000 with border 5 gives MaxWidth 645, so a
                // stored 700 becomes 645.
                _gridPageList.MaxWidth = this.Width - _gridBorder.Width.Value - PageEditWindow.GRID_PREVIEW_MINSIZE;
                _gridPageList.Width = fileDPLW > _gridPageList.MaxWidth ? new GridLength(_gridPageList.MaxWidth) : new GridLength(fileDPLW);

                // Saving writes IsChecked.ToString(), which is "True", so the comparison ignores
                // case.
                if (String.Compare(fileResHD, "true", true) == 0)
                {
                    // The checkbox is set and OnPreviewHide is called directly; OnPreviewHide's
                    // own guard makes a second call from the checkbox do nothing.
                    _previewHide.IsChecked = true;
                    OnPreviewHide(null, null);
                }
            }
            else
            {
                // Remove then Add replaces any old values; Add on an existing key would not
                // overwrite it.
                config.AppSettings.Settings.Remove("PageEditWidth");
                config.AppSettings.Settings.Remove("PageEditHeight");
                config.AppSettings.Settings.Remove("PreviewHide");
                config.AppSettings.Settings.Remove("PageListWidth");

                config.AppSettings.Settings.Add("PageEditWidth", this.Width.ToString());
                config.AppSettings.Settings.Add("PageEditHeight", this.Height.ToString());
                config.AppSettings.Settings.Add("PreviewHide", _previewHide.IsChecked.ToString());

                // While the preview is hidden the list column has a star width, so the pixel width
                // stored before hiding is saved instead.
                double value = _previewHide.IsChecked == false ? _gridPageList.Width.Value : _gridPageListWidthBack;
                config.AppSettings.Settings.Add("PageListWidth", value.ToString());

                // Writes the mapped file on every close, cancelled or not.
                config.Save();
            }
        }
        #endregion

        /// <summary>
        /// ウィンドウサイズに合わせてサムネイルエリアの横幅を調整する
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Base first so the normal size handling runs before the columns are adjusted.
            base.OnRenderSizeChanged(sizeInfo);

            if (sizeInfo.WidthChanged)
            {
                // Only with the preview shown; while hidden the list column is star-sized with an
                // infinite MaxWidth and needs no clamping.
                if (_previewShow.IsChecked == true)
                {
                    _gridPageList.MaxWidth = sizeInfo.NewSize.Width - _gridBorder.Width.Value - PageEditWindow.GRID_PREVIEW_MINSIZE;
                    // The list shrinks only if its actual width now exceeds the new maximum;
                    // otherwise the current width is kept.
                    _gridPageList.Width = _gridPageList.ActualWidth > _gridPageList.MaxWidth ? new GridLength(_gridPageList.MaxWidth) : _gridPageList.Width;
                }
            }
        }

        /// <summary>
        /// 前・次ページボタンと、プレビューエリアを更新する
        /// </summary>
        private void UpdatePageButtonPreview()
        {
            Logger.Debug("UpdatePageButtonPreview()-IN");
            
            // Records the selection that OnDeletePage and OnSelectionPage fall back on.
            _currentIndex = _listView.SelectedIndex;

            // Scrolls only with a single selection; with several items selected the view stays
            // where it is.
            if (_listView.SelectedItems.Count == 1)
            {
                _listView.ScrollIntoView(_listView.SelectedItem);
            }

            // While the preview is hidden these buttons stay disabled as OnPreviewHide left them.
            if (!_isPreviewHide)
            {
                // With 5 items and index 0 selected, First and Previous are disabled while Next
                // and Last are enabled; at index 4 it is the reverse.
                _buttonPageFirst.IsEnabled = _buttonPagePrevious.IsEnabled = (_listView.SelectedIndex > 0);
                _buttonPageNext.IsEnabled = _buttonPageLast.IsEnabled = (_listView.SelectedIndex < _listView.Items.Count - 1);
            }

            PageItem pageItem = _listView.SelectedItem as PageItem;

            UpdatePreview();
            // Setting Text raises OnCurrentPageTextChanged, which keeps it numeric.
            _textBoxCurrentPage.Text = pageItem.PageNo;

            Logger.Debug("UpdatePageButtonPreview()-OUT");
        }

        /// <summary>
        /// プレビュー表示ボタンをONにしたらプレビューエリアを表示する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewShow(object sender, RoutedEventArgs e)
        {
            // The guard makes the call harmless when the preview is already visible.
            if (_isPreviewHide)
            {
                _isPreviewHide = false;

                _gridBorder.Width = new GridLength(_gridBorderWidthBack);
                _gridPageList.MaxWidth = this.Width - _gridBorder.Width.Value - PageEditWindow.GRID_PREVIEW_MINSIZE;
                // Restores the list width saved on hide, clamped to what now fits beside the 350
                // preview minimum.
                _gridPageList.Width = _gridPageListWidthBack > _gridPageList.MaxWidth ? new GridLength(_gridPageList.MaxWidth) : new GridLength(_gridPageListWidthBack);
                // Star width lets the preview take all remaining space.
                _gridPreview.Width = new GridLength(1, GridUnitType.Star);
                _gridSplitterPageList.IsEnabled = _textBoxCurrentPage.IsEnabled = true;

                // Re-enables the navigation buttons from the selection, as OnPreviewHide disabled
                // them.
                UpdatePageButtonPreview();
            }
        }

        /// <summary>
        /// Collapses the preview and border columns and lets the page list fill the window;
        /// LoadSaveWindowState also calls this directly.
        /// </summary>
        private void OnPreviewHide(object sender, RoutedEventArgs e)
        {
            // The guard makes repeated calls (checkbox event plus a direct call) do nothing after
            // the first.
            if (!_isPreviewHide)
            {
                _isPreviewHide = true;

                // Stored before switching to star so OnPreviewShow and the save step can restore
                // the pixel width.
                _gridPageListWidthBack = _gridPageList.Width.Value;
                // Removes the MaxWidth cap so the star column can fill the window.
                _gridPageList.MaxWidth = Double.PositiveInfinity;
                _gridPageList.Width = new GridLength(1, GridUnitType.Star);

                _gridBorderWidthBack = _gridBorder.Width.Value;
                _gridBorder.Width = new GridLength(0);

                _gridPreview.Width = new GridLength(0);

                // Navigation and the page box are disabled because the preview they drive is gone.
                _gridSplitterPageList.IsEnabled = _textBoxCurrentPage.IsEnabled = _buttonPageFirst.IsEnabled = _buttonPagePrevious.IsEnabled = _buttonPageNext.IsEnabled = _buttonPageLast.IsEnabled = false;
            }
        }

        /// <summary>
        /// ページ削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeletePage(object sender, RoutedEventArgs e)
        {
            // 全部のページが選択されているなら処理終了
            if (_listView.SelectedItems.Count == _listView.Items.Count)
            {
                // At least one page must remain, so deleting every page is refused.
                return;
            }

            // Counts deleted items whose Index is below _currentIndex, so the selection can be
            // moved back by the same amount: with current 3, deleting items 0 and 1 leaves current
            // 1.
            int delPageLengthBeforeCurPage = 0; // 現在のページより左で削除したページ数
            // Set so that OnSelectionPage ignores the selection changes raised by each Remove
            // below.
            _deletingFlag = true;

            // まとめ印刷の新インデックスを-1に設定して削除
            while (_listView.SelectedItems.Count > 0)
            {
                // Always takes the first selected item; removing it shrinks SelectedItems, which
                // ends the loop.
                PageItem pageItem = _listView.SelectedItems[0] as PageItem;

                if (pageItem.Index < _currentIndex)
                    delPageLengthBeforeCurPage++;

                // Releases the cached preview brush of the page being removed.
                pageItem.PageBrush = null; // 右の方のプレビュー画像のメモリを開放する
                _listView.Items.Remove(_listView.SelectedItems[0]);

                // Marks the page as deleted in the document immediately; the entry is found by
                // Index, the item's load position.
                _rollUpDocument.GetRollUpFixedPageItem(0, pageItem.Index).NewIndex = -1;
            }

            // Cleared before setting SelectedIndex so the selection change below runs
            // OnSelectionPage normally.
            _deletingFlag = false;
            _currentIndex = _currentIndex - delPageLengthBeforeCurPage;
            // Clamped to the last item: deleting the last page while it is current selects the new
            // last page.
            _listView.SelectedIndex = _currentIndex < _listView.Items.Count ? _currentIndex : _listView.Items.Count - 1;

            // Renumbers labels 1..n in list order, so the labels show positions, not original page
            // numbers.
            for (int i = 0; i < _listView.Items.Count; i++)
            {
                PageItem pageItem = _listView.Items[i] as PageItem;
                pageItem.PageNo = (i + 1).ToString();
            }

            _textTotalPage.Text = String.Format("{0}", _listView.Items.Count);

            this.UpdatePageButtonPreview();
            // Any items newly brought into view by the removal get their thumbnails queued.
            UpdateThumbnailList();
        }
        #endregion

        #region キーストローク
        /// <summary>
        /// Delete-key command handler; takes the same path as the delete button.
        /// </summary>
        private void OnListViewDeleteKey(object source, ExecutedRoutedEventArgs e)
        {
            OnDeletePage(null, null);
        }
        #endregion

        /// <summary>
        /// 前へ／次へボタンイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChangePage(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds an ePage value; Convert.ToInt32 accepts both a string and a
            // numeric Tag.
            int offset = Convert.ToInt32((sender as Button).Tag);

            switch (offset)
            {
                case (int)ePage.First:
                    _listView.SelectedIndex = 0;
                    break;
                case (int)ePage.Last:
                    _listView.SelectedIndex = _listView.Items.Count - 1;
                    break;
                default:
                    // Previous and Next add their offset: Previous at index 0 gives -1, clamped to
                    // 0, and Next on the last item is clamped to Count - 1.
                    int indexOffset = _listView.SelectedIndex + offset;

                    indexOffset = (indexOffset > 0) ? indexOffset : 0;
                    indexOffset = (indexOffset < _listView.Items.Count) ? indexOffset : _listView.Items.Count - 1;

                    _listView.SelectedIndex = indexOffset;
                    break;
            }

            // Refreshes buttons, preview and page box for the new selection.
            this.UpdatePageButtonPreview();
        }

        #region 現在のページ番号テキスト変更イベントハンドラ
        /// <summary>
        /// 現在のページ番号テキストを数値に整える
        /// 空なら1、数値でなければ選択中ページの番号に戻す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCurrentPageTextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box becomes "1"; this assignment raises the handler again, which then
            // parses "1".
            if (String.IsNullOrEmpty(_textBoxCurrentPage.Text))
            {
                _textBoxCurrentPage.Text = "1";
                return;
            }

            int pageNo;
            PageItem pageItem = _listView.SelectedItem as PageItem;
            // Numbers are rewritten in canonical form ("007" becomes "7"); anything unparsable
            // reverts to the selected page's label. Range is not checked here, so "0" or "-3" stay
            // until focus leaves.
            bool bIsTryParseResult = Int32.TryParse(_textBoxCurrentPage.Text, out pageNo);
            _textBoxCurrentPage.Text = bIsTryParseResult ? String.Format("{0}",pageNo) : pageItem.PageNo;
        }

        /// <summary>
        /// 数字で文字が変更されて、Enterが押された
        /// </summary>
        private void OnCurrentPageLostFocus(object sender, RoutedEventArgs e)
        {
            // Relies on OnCurrentPageTextChanged having kept the box numeric.
            int pageNo = Convert.ToInt32(_textBoxCurrentPage.Text);
            // Clamps into 1..Count: 0 becomes 1, and 99 with 20 pages becomes 20.
            pageNo = pageNo < 1 ? 1 : (pageNo > _listView.Items.Count ? _listView.Items.Count : pageNo);
            _textBoxCurrentPage.Text = String.Format("{0}", pageNo);
            // The new selection raises OnSelectionPage, which updates the preview and buttons.
            _listView.SelectedIndex = pageNo - 1;
        }

        /// <summary>
        /// Enter-key command handler; applies the typed page number the same way as losing focus.
        /// </summary>
        private void OnCurrentPageEnterKey(object source, ExecutedRoutedEventArgs e)
        {
            this.OnCurrentPageLostFocus(null, null);
        }
        #endregion

        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            // Nothing is written to the document unless the user confirms.
            MessageBoxResult result = MsgBox.Show(this, StrResources.StrMessage_04, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // i captures the count once; each item's list position j is written into the
                // NewIndex of the entry found by its CurrentIndex. Items listed with CurrentIndex
                // 2 then 0 give entry 2 NewIndex 0 and entry 0 NewIndex 1; deleted pages keep -1.
                for (int i = _listView.Items.Count, j = 0; j < i; j++)
                {
                    PageItem pageItem = _listView.Items[j] as PageItem;
                    int index = pageItem.CurrentIndex;
                    RollUpFixedPageItem rollUpFixedPageItem = _rollUpDocument.GetRollUpFixedPageItem(0, index);
                    rollUpFixedPageItem.NewIndex = j;
                }
                // Set before Close so OnClosing sees OK and does not reset the indices.
                IsResult = PAGEEDIT_OK;
                this.Close();
            }
        }

        /// <summary>
        /// Cancel resets the document's indices, including the -1 marks made by deletions.
        /// </summary>
        private void OnClickCancel(object sender, RoutedEventArgs e)
        {
            _rollUpDocument.ResetNewPageIndex(0);
            IsResult = PAGEEDIT_CANCEL;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                Logger.Debug("OnClosing-Start");
                // Base first so any Closing handlers can set Cancel before it is checked below.
                base.OnClosing(e);
                // Window settings are saved even when the close is cancelled.
                this.LoadSaveWindowState(false);
                // Resets only when the window really closes without OK, which covers the title-bar
                // close button.
                if (!e.Cancel && IsResult == PAGEEDIT_CANCEL)
                    _rollUpDocument.ResetNewPageIndex(0);
            }
            catch (Exception ex)
            {
                Logger.Debug("OnClosing-Exception");
                Logger.Error(ex.Message);
            }
            finally
            {
                Logger.Debug("OnClosing-End");
            }
        }

        /// <summary>
        /// Help button handler; does nothing when the help file is missing.
        /// </summary>
        private void OnClickHelp(object sender, RoutedEventArgs e)
        {
            // ヘルプファイルを開く
            if (File.Exists(_helpFilePath))
            {
                Process.Start(_helpFilePath);
            }
        }

        /// <summary>
        /// F1 command handler; same as the Help button.
        /// </summary>
        private void OnHelpF1Key(object source, ExecutedRoutedEventArgs e)
        {
            OnClickHelp(null, null);
        }

        #region ListViewコントロール関連
        /// <summary>
        /// ページ選択アイテム変更ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectionPage(object sender, SelectionChangedEventArgs e)
        {
            // Keeps button state, highlight colours and preview in step with the selection.
            Logger.Debug("△△△OnSelectionPage△△△");
            ListView pageListView = sender as ListView;
            Logger.Debug("□□□ " + pageListView.SelectedItems.Count + " □□□");

            // Skipped while pages are being deleted or the list is cleared by Dispose, since those
            // changes are handled afterwards.
            if (!_deletingFlag)
            {
                // Delete stays disabled while every item is selected, so the last pages cannot all
                // be removed.
                _menuItemDeletePage.IsEnabled = _buttonDeletePage.IsEnabled = (_listView.SelectedItems.Count != _listView.Items.Count);
                SetDeletePageImage(_buttonDeletePage.IsEnabled);

                // Newly selected items take _scrollViewer's background for their border and
                // rectangle; deselected ones go back to white.
                foreach (PageItem pageItem in e.AddedItems)
                {
                    pageItem.BorderBackground = pageItem.RectangleFill = _scrollViewer.Background;
                }

                foreach (PageItem pageItem in e.RemovedItems)
                {
                    pageItem.BorderBackground = pageItem.RectangleFill = Brushes.White;
                }

                // The primary selected item also gets a green rectangle, marking the page shown in
                // the preview.
                if (_listView.SelectedIndex != -1) // クリック選択
                {
                    PageItem curPageItem = _listView.SelectedItem as PageItem;
                    curPageItem.RectangleFill = Brushes.Green;
                }
                else // コード選択（ページ削除）
                {
                    // With no selection left, the last recorded index is selected again; this
                    // raises the handler once more, with a selection.
                    _listView.SelectedIndex = _currentIndex;
                }

                this.UpdatePageButtonPreview();
            }
            Logger.Debug("OnSelectionPage()-OUT");
        }

        /// <summary>
        /// ページ削除ボタンを有効にする
        /// </summary>
        private void EnableDeletePage()
        {
            // Same rule as OnSelectionPage: enabled unless every item is selected.
            _menuItemDeletePage.IsEnabled = _buttonDeletePage.IsEnabled = (_listView.SelectedItems.Count != _listView.Items.Count);
            SetDeletePageImage(_buttonDeletePage.IsEnabled);
        }

        /// <summary>
        /// ページ削除ボタンを無効にする
        /// </summary>
        private void DisableDeletePage()
        {
            // Used around thumbnail updates; EnableDeletePage recomputes the real state
            // afterwards.
            _buttonDeletePage.IsEnabled = _menuItemDeletePage.IsEnabled = false;
            SetDeletePageImage(_buttonDeletePage.IsEnabled);
        }

        /// <summary>
        /// ページ削除ボタンアイコンを変える
        /// </summary>
        /// <param name="isEnabled"></param>
        private void SetDeletePageImage(bool isEnabled)
        {
            // Only applies if the button's content is a StackPanel; every Image inside it is
            // swapped between the two frozen icons.
            StackPanel sp = _buttonDeletePage.Content as StackPanel;
            if (sp != null)
            {
                foreach (var element in sp.Children)
                {
                    Image image = element as Image;
                    if (image != null)
                    {
                        image.Source = isEnabled ? _deletePageImage[(int)IsImage.Enable] : _deletePageImage[(int)IsImage.Disable];
                    }
                }
            }
        }

        /// <summary>
        /// マウスの左ボタンを下げたタイミングで、選択されたアイテムがマウスの下にあるならドラッグアイテムとして記憶する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageListViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ドラッグアイテムの確認
            // 一度クリックして2回目以降にドラッグすることで、アイテムがドラッグされる
            if (_dragItems == null)
            {
                // The list is created once and reused; it is cleared on every press so a stale
                // drag set never carries over.
                _dragItems = new List<PageItem>();
            }
            else if (_dragItems.Count > 0)
            {
                _dragItems.Clear();
            }

            // Nothing to hit-test before OnContentRendered has found the scroll viewer.
            if (_pageItemScrollViewer == null)
            {
                return;
            }

            Point position = e.GetPosition(_pageItemScrollViewer);
            // X beyond the viewport width is over the vertical scrollbar, so no drag starts there.
            if (position.X >= _pageItemScrollViewer.ViewportWidth) // スクロールバー上なら処理しない
            {
                return;
            }
            ListView lv = sender as ListView;

            // With every item selected, no drag is prepared.
            if (lv.SelectedItems.Count == lv.Items.Count)
            {
                return;
            }

            // Only the item index is used here; the left/right half and IsMouseOn are ignored.
            MouseOnItemInfo info = GetMouseOnPageItemIndex(position);
            int index = info.Index;

            if (index == -1)
            {
                return;
            }

            // A drag starts only from an item that is already selected; a press on an unselected
            // item just selects it.
            PageItem pageItem = lv.Items[index] as PageItem;
            //Selectedにあるか確認
            if (!lv.SelectedItems.Contains(pageItem)) // ドラッグ対象にヒットしないなら
            {
                return;
            }

            // Selectedにある（ドラッグしようとしている場合）
            // リストビューで選択中のアイテムをコピー
            foreach (PageItem item in lv.SelectedItems)
            {
                // Copied into a separate list so later selection changes do not alter what is
                // being dragged.
                _dragItems.Add(item);
            }

            // ドラッグ開始座標を記憶
            _startPosition = e.GetPosition(null);
        }

        /// <summary>
        /// マウスの移動（ドラッグ開始を求める）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageListViewPreviewMouseMove(object sender, MouseEventArgs e)
        {

            // Only a left-button move with a prepared drag set can start a drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // マウスボタンが左の場合、ドラッグ対象が選択されているか
                if (_dragItems != null && _dragItems.Count > 0)
                {
                    // ドラッグ対象が選択された状態からマウスが移動された

                    Point currentPosition = e.GetPosition(null);
                    // A drag starts once the pointer moves beyond the system drag threshold on
                    // either axis, so small jitters during a click do not start one.
                    Vector dragOffset = _startPosition - currentPosition;

                    // ドラッグ開始の閾値を超過しているか
                    if (Math.Abs(dragOffset.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(dragOffset.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        Logger.Debug("ドラッグ開始");
                        ListView lv = sender as ListView;
                        // Drops are accepted only while this drag is running; AllowDrop goes back
                        // to false when DoDragDrop returns.
                        lv.AllowDrop = true;

                        // ドラッグを開始する
                        Logger.Debug("ドラッグアイテム数: " + _dragItems.Count);
                        // DoDragDrop blocks until the drop completes or is cancelled; the list of
                        // items is the data that OnPageListViewDrop reads back by type.
                        DragDrop.DoDragDrop(lv, _dragItems, DragDropEffects.Move);
                        lv.AllowDrop = false;
                    }
                }
            }
        }

        /// <summary>
        /// ドラッグ中マウスポインタの座標で移動の方向を判定する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageListViewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Called repeatedly during the drag; each call clears the old marker and lights one
            // for the current pointer position.
            try
            {
                if (previousDragItemIndex != -1)
                {
                    PageItem pageItem = _listView.Items[previousDragItemIndex] as PageItem;
                    pageItem.DropBorderLeftOpacity = 0;
                    pageItem.DropBorderRightOpacity = 0;

                    previousDragItemIndex = -1;
                }

                // Pointer position relative to _listView, obtained through WinAPI.GetNowPosition.
                Point mousePoint = WinAPI.GetNowPosition(_listView);
                MouseOnItemInfo info = GetMouseOnPageItemIndex(mousePoint);
                int index = info.Index;

                // No item under the pointer leaves no marker lit.
                if (index == -1)
                    return;

                // The last item has no following item, so its own left or right border marks the
                // drop point.
                if (index == _listView.Items.Count - 1) // 最後のアイテムがある座標ならば
                {
                    if (info.Position == MouseOnPosition.Left)
                    {
                        PageItem pageItem = _listView.Items[index] as PageItem;
                        pageItem.DropBorderLeftOpacity = 1;
                    }
                    else
                    {
                        PageItem pageItem = _listView.Items[index] as PageItem;
                        pageItem.DropBorderRightOpacity = 1;
                    }
                    previousDragItemIndex = index;
                }
                else
                {
                    // Elsewhere one marker stands for each gap: hovering the right half of item 3
                    // lights the left border of item 4.
                    if (info.Position == MouseOnPosition.Right)
                    {
                        index = index + 1; // 右側の場合は次のアイテムの左背景色を変える
                    }

                    PageItem pageItem = _listView.Items[index] as PageItem;
                    pageItem.DropBorderLeftOpacity = 1;
                    previousDragItemIndex = index;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the drag carries on.
                Logger.Debug(ex.Message);
            }
        }

        /// <summary>
        /// アイテムをドロップしたときの動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPageListViewDrop(object sender, DragEventArgs e)
        {
            ListView pageListView = sender as ListView;
            // Reads back the item list passed to DoDragDrop by this window.
            var dropItems = (List<PageItem>)e.Data.GetData(typeof(List<PageItem>));

            // Turns off the marker left by the last QueryContinueDrag.
            if (previousDragItemIndex != -1)
            {
                PageItem pageItem = pageListView.Items[previousDragItemIndex] as PageItem;
                pageItem.DropBorderLeftOpacity = 0;
                pageItem.DropBorderRightOpacity = 0;

                previousDragItemIndex = -1;
            }

            if (dropItems == null || dropItems.Count == 0)
            {
                return;
            }

            Point mousePoint = e.GetPosition(_pageItemScrollViewer);
            MouseOnItemInfo info = GetMouseOnPageItemIndex(mousePoint);
            int index = info.Index;

            // Dropping onto the first dragged item means "no move", so nothing changes.
            if (index < pageListView.Items.Count)
            {
                PageItem pageItem = pageListView.Items[index] as PageItem;
                if (pageItem.Index == dropItems[0].Index)
                {
                    // ドラッグ開始位置にドロップしたので何もしない
                    return;
                }
            }

            // A drop on an item's right half inserts after it.
            if (info.Position == MouseOnPosition.Right)
            {
                // マウスが右側にあるなら、位置を一つ降りてから挿入する
                index = index + 1;
            }

            // Clearing the selection raises OnSelectionPage; the inserted copies are selected
            // next.
            pageListView.SelectedItems.Clear(); // クリックでページ選択していた枠を消す

            int insertIndex = 0;
            foreach (PageItem item in dropItems)
            {
                // 他と全く同じオブジェクトにならないように新しいアイテムを作り、
                // ドロップした場所に挿入して選択状態にする
                PageItem newItem = new PageItem(item);
                // Copies are inserted before the originals are removed, so Remove below finds the
                // original objects and not the copies. Example: [p0..p5], drag p1 to the right
                // half of p3: index 4, giving [p0,p1,p2,p3,c1,p4,p5]; removing p1 leaves
                // [p0,p2,p3,c1,p4,p5].
                pageListView.Items.Insert(index + insertIndex, newItem);
                pageListView.SelectedItems.Add(newItem);
                insertIndex = insertIndex + 1;
            }

            // 挿入した分だけアイテムを削除する
            foreach (PageItem item in dropItems)
            {
                // Removing originals that came before the insert point shifts the copies left,
                // which keeps them at the intended position.
                pageListView.Items.Remove(item);
            }

            // The preview and buttons follow the new selection; thumbnails are queued for any item
            // not yet sized.
            this.UpdatePageButtonPreview();
            UpdateThumbnailList();
        }

        /// <summary>
        /// Drag-over handler that auto-scrolls the list while the pointer is near its top or bottom
        /// edge.
        /// </summary>
        private void OnPageListViewDropOver(object sender, DragEventArgs e)
        {
            Point mousePoint = e.GetPosition(_pageItemScrollViewer);

            // Holds the current vertical offset, the base for every scroll step below.
            double scrollViewerBottom = _pageItemScrollViewer.VerticalOffset;
            // Distance to the bottom edge; Abs lets a pointer slightly below the edge count too.
            // Viewport 600, y 560: 40, scroll +10; y 598: 2, scroll +50.
            double bottomOffset = Math.Abs(mousePoint.Y - _pageItemScrollViewer.ViewportHeight);
            double topOffset = mousePoint.Y;

            if (bottomOffset <= 5)
            {
                // 下端から5ドット以内なら50ドットスクロールする
                _pageItemScrollViewer.ScrollToVerticalOffset(scrollViewerBottom + 50);
            }
            else if (bottomOffset <= 50)
            {
                // 下端から50ドット以内なら10ドットスクロールする
                _pageItemScrollViewer.ScrollToVerticalOffset(scrollViewerBottom + 10);
            }

            // Checked after the bottom zone, so in a viewport of 100 or less where both zones
            // apply, the upward scroll is the last one set.
            if (topOffset <= 5)
            {
                // 上端から5ドット以内なら50ドットスクロールする
                _pageItemScrollViewer.ScrollToVerticalOffset(scrollViewerBottom - 50);
                return;
            }
            else if (topOffset <= 50)
            {
                // 上端から50ドット以内なら10ドットスクロールする
                _pageItemScrollViewer.ScrollToVerticalOffset(scrollViewerBottom - 10);
            }
        }

        /// <summary>
        /// 引数の座標（pos）がサムネイル一覧コントロール上に座標有るとき、そのアイテムのインデックスを返す
        /// </summary>
        /// <param name="pos"></param>
        /// <returns>座標が何かのアイテム上ならインデックス、上にないなら-1</returns>
        private MouseOnItemInfo GetMouseOnPageItemIndex(Point pos)
        {
            // Each item cell is treated as 160 x 160 for hit-testing.
            const double itemHeight = 160;
            const double itemWidth = 160;
            // Adds the vertical scroll offset to get content coordinates; the horizontal offset is
            // not added.
            Point scrollViewerPoint = new Point(pos.X, pos.Y + _pageItemScrollViewer.VerticalOffset);

            // Column count as in CalcViewableCount, at least 1.
            int col = (int)(_pageItemScrollViewer.ViewportWidth / itemWidth);
            if (col == 0) col = 1;

            int count = _listView.Items.Count;
            int columnCnt = col;
            int rowCnt = (int)Math.Ceiling((double)(count / col));

            // targetX is the first column whose right edge reaches x, capped at the column count:
            // x 330 with 3 columns gives 3. With content y 500 (and at least 3 rows), targetY is
            // 4, since 480 < 500 ≤ 640.
            int targetX = 1;
            for (; targetX < columnCnt; targetX++)
            {
                if ((targetX) * itemWidth >= scrollViewerPoint.X)
                    break;
            }
            int targetY = 1;
            for (; targetY < rowCnt + 1; targetY++)
            {
                if ((targetY) * itemHeight >= scrollViewerPoint.Y)
                    break;
            }

            // アイテムの中心より左にあるなら位置は左
            MouseOnPosition mp = MouseOnPosition.Left;
            // Left or right half is judged from the column's start plus half a cell, compared with
            // pos.X.
            if (((targetX - 1) * itemWidth + (itemWidth / 2)) > pos.X)
            {
                mp = MouseOnPosition.Left;
            }
            else
            {
                mp = MouseOnPosition.Right;
            }

            // Row-major index: targetX 3 and targetY 4 with 3 columns give 3*3 + 2 = 11.
            int ix = (((targetY - 1) * col) + (targetX - 1));
            // For a row-end item, a pointer beyond the last full column is flagged as not on an
            // item.
            bool validMouse = true; //マウスカーソルが場所として正常か

            // 行の末尾のアイテムで、マウスポインタのx座標がitemWidth*colより大きい場合
            if (((ix + 1) % col == 0) && (itemWidth * col) < pos.X)
                validMouse = false;

            MouseOnItemInfo info = new MouseOnItemInfo();

            // A point past the last item reports the last item's right side, so a drop there
            // appends to the end; IsMouseOn is false.
            if (count <= ix) //格納すべき画像枚数を超える場合
            {
                info.Index = _listView.Items.Count - 1;
                info.Position = MouseOnPosition.Right;
                info.IsMouseOn = false;
            }
            else
            {
                info.Index = ix;
                info.Position = mp;
                info.IsMouseOn = validMouse;
            }

            return info;
        }
        #endregion         
    }
}
