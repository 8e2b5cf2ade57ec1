/*
 * Shows a page-by-page preview of a print job in the print dialog while the job's pages are still
 * arriving. OnAddPage feeds each received page and its page print ticket into a PreviewFixedDoc
 * and, once the window is loaded, queues AddPage on the Dispatcher. OnEndJob and EndJob finish the
 * page list and make sure a first render happens. UpdatePreview builds every displayed
 * FixedDocument, either a page image or a message when the current settings cannot be previewed,
 * and releases the image brushes of the document it replaces. Navigation buttons, setting
 * handlers, page editing and the zoom window all route back through UpdatePreview, sharing
 * _previewStatus, _currentIndex and _pageNumber.
 */
using Ralvirix.Pslib.Ptpc;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    using Pslib.Data;
    using Pslib.Data.HeaderFooter;
    using Pslib.Data.RollUpDocument;
    using Pslib.Ptpc.RalvirixFeature;
    using Pslib.Util;
    using Ralvirix.PrintDialogParts.Strings;
    using Workflow;

    /// <summary>
    /// PreviewDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PreviewDialog : PrintDialogBase
    {
        /// <summary>
        /// Signature used to queue AddPage on the Dispatcher from OnAddPage.
        /// </summary>
        private delegate void AddPageDelegate(int pageNumber);

        /// <summary>
        /// Values stored in the page buttons' Tag. First is 0, and Last follows Next, so it is 2.
        /// Previous and Next double as the step added to _currentIndex in OnChangePage.
        /// </summary>
        private enum ePage
        {
            First,
            Previous = -1,
            Next = 1,
            Last
        }

        /// <summary>
        /// Disabled until the first usable page or the end of the job. Empty means a preview can be
        /// drawn but none has been yet. Viewed or ViewNG follows, depending on whether
        /// UpdatePreview drew a page or a message.
        /// </summary>
        private enum ePreviewStatus
        {
            Disabled,
            Empty,
            Viewed,
            ViewNG,
        }

        /// <summary>
        /// Zero-based index of the shown preview page, set by UpdatePreview and kept within
        /// 0..FixedDocNum-1 by OnChangePage.
        /// </summary>
        private volatile int _currentIndex;
        /// <summary>
        /// Holds the received pages and builds both preview and message documents; created in
        /// Initialize and disposed in Dispose.
        /// </summary>
        private volatile PreviewFixedDoc _previewFixedDoc;
        /// <summary>
        /// Number of the last page OnAddPage added successfully. After the job ends, it serves as
        /// the page count for the total-page header/footer and the page edit button.
        /// </summary>
        private volatile int _pageNumber;
        /// <summary>
        /// Read by AddPage, OnEndJob, EndJob and UpdateDialogByPrintTicket to decide whether a
        /// first render, a button refresh or nothing is needed.
        /// </summary>
        private volatile ePreviewStatus _previewStatus;
        /// <summary>
        /// Non-null only while the modal zoom window is open, so page counter text can be forwarded
        /// to it.
        /// </summary>
        private ZoomWindow _zoomWindow;

        /// <summary>
        /// True while the displayed document is a message document or nothing has been drawn yet;
        /// ClearFixedDoc then leaves the displayed document untouched.
        /// </summary>
        private bool _isOldPreviewNG = true;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public PreviewDialog(bool isRalvirixPTPC, Pslib.Ptpc.RalvirixFeature.WholePrintCapabilities wholePc, bool isPcException)
            : base(isRalvirixPTPC, wholePc, isPcException)
        {
            Logger.Debug("Constructor-IN");
            InitializeComponent();
            Logger.Debug("InitializeComponent return"); 
            // Nothing is displayed until UpdatePreview assigns a paginator.
            _documentPageView.DocumentPaginator = null;
        }

        /// <summary>
        /// 初期設定
        /// </summary>
        public override void Initialize(JobEventHandler jobEventHandler, PrintDialogOption printDialogOption, JobInfo jobInfo)
        {
            Logger.Debug("Initialize-IN");
            Title = StrResources.StrPrintPreview;
            _runDeviceStatus.Text = StrResources.StrDeviceStatus;
            _helpFilePath = PrintDialogPartsUtility.GetHelpFilePath("print_preview.htm");

            // Input path without its extension, e.g. dir\job.dat becomes dir\job, and
            // PreviewFixedDoc is created from this base path. System.IO.Path is written out
            // because plain Path refers to the shape type in this class.
            string path = string.Format("{0}\\{1}",System.IO.Path.GetDirectoryName(jobInfo.InputFileName), System.IO.Path.GetFileNameWithoutExtension(jobInfo.InputFileName));
            _previewFixedDoc = new PreviewFixedDoc(path);

            // Hands the dialog's settings controls, economy images and area grids to the base
            // class in the order InitializeMembers takes them; the last argument is passed as
            // null.
            InitializeMembers(jobEventHandler, printDialogOption, jobInfo,
                _textBoxDocument, _comboBoxPrinter, _buttonDetailSetting,
                _hyperlinkDeviceStatus, _infoDeviceStatus,
                _easySettingListBox,
                _labelCopies, _textBoxCopies,
                _repeatUp, _repeatDown, _sliderCopies, _dummyCopies, _infoCopies,
                _labelColor, _comboBoxColor, _infoColor,
                _alertColor, _ecoColor,
                _labelLayout, _comboBoxLayout, _dummyLayout,
                _infoLayout, _alertLayout, _ecoLayout,
                _labelPageOrder, _comboBoxPageOrder, _checkBoxDrawBorder,
                _labelDuplex, _comboBoxDuplex, _dummyDuplex,
                _infoDuplex, _alertDuplex, _ecoDuplex,
                _labelStaple, _comboBoxStaple, _dummyStaple,
                _infoStaple, _alertStaple,
                _checkBoxPagePrint, _comboBoxPagePrint,
                _checkBoxDatePrint, _comboBoxDatePrint,
                _checkBoxCharPrint, _comboBoxCharPrint,
                _buttonDetail,
                _textEconomy, new Image[] { _imageEconomyA1, _imageEconomyA2, _imageEconomyA3, _imageEconomyA4, _imageEconomyA5 },
                new Image[] { _imageEconomyB1, _imageEconomyB2, _imageEconomyB3, _imageEconomyB4, _imageEconomyB5 },
                new Grid[] { _area1, _area2, _area3, _area4, _area5, _area6, _area7, _area8, _area9, _area10 },
                null);
        }

        /// <summary>
        /// 後処理
        /// </summary>
        public override void Dispose()
        {
            // Repeated calls return at once.
            if (_disposed)
                return;

            // The base class is disposed before this class clears its own controls.
            base.Dispose();
            _runDeviceStatus.Text = null;

            // Each navigation and action button has its click handler detached through
            // DisposeButton.
            DisposeButton(_buttonHelp, OnClickHelp);
            DisposeButton(_buttonPageFirst, OnChangePage);
            DisposeButton(_buttonPagePrevious, OnChangePage);
            DisposeButton(_buttonPageNext, OnChangePage);
            DisposeButton(_buttonPageLast, OnChangePage);
            DisposeButton(_buttonPageEdit, OnClickPageEdit);
            DisposeButton(_buttonPrint, OnClickPrint);
            DisposeButton(_buttonCancel, OnClickCancel);
            DisposeButton(_buttonRegister, OnClickRegister);

            _textCurrentPage.Text = null;

            // The current paginator is read before it is set to null, so its image brushes can
            // still be released.
            ClearFixedDoc(_documentPageView.DocumentPaginator);
            _documentPageView.DocumentPaginator = null;
            _scrollViewer.Content = null;

            DisposeGrid(new Grid[]
                {
                    _area1, _area2, _area3, _area4, _area5,
                    _area6, _area7, _area8, _area9, _area10
                });

            // Disposed last, after the view no longer refers to any document it produced.
            _previewFixedDoc.Dispose();
        }

        /// <summary>
        /// ページ編集・各項目リストのスタイル等初期化
        /// </summary>
        protected override void OnContentRendered(object sender, EventArgs e)
        {
            base.OnContentRendered(sender, e);
            // Page editing needs the finished job and at least two pages; a finished one-page job
            // leaves the button disabled.
            _buttonPageEdit.IsEnabled = _endJob && _pageNumber > 1;
        }

        /// <summary>
        /// ページを追加
        /// </summary>
        /// <param name="pageNumber">ページ番号 (1～)</param>
        /// <returns>True ….成功,False ....失敗</returns>
        public override bool OnAddPage(int pageNumber)
        {
            Logger.Debug(string.Format("### pageNumber={0}, _loaded={1} ###", pageNumber, _loaded));

            // The base class must accept the page first; if it refuses, nothing is added to the
            // preview.
            if (!base.OnAddPage(pageNumber))
                return false;

            try
            {
                // pageNumber starts at 1, so page 1 reads entry 0 of the page list; the page's
                // ticket is taken as the last entry of _pagePtList.
                _previewFixedDoc.AddPageXml(_jobInfo.InputPageFileNameList[pageNumber - 1], _pagePtList[_pagePtList.Count - 1]);
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory goes on to the caller. Any other failure reports the page as not
                // added and leaves _pageNumber and the status as they were.
                throw;
            }
            catch (Exception)
            {
                return false;
            }

            _pageNumber = pageNumber;
            // Leaves Disabled once the preview document holds a page. Without the PTPC flag it
            // leaves at the first page, since UpdatePreview will show a message instead of pages.
            // Other states are kept.
            _previewStatus = (_previewStatus == ePreviewStatus.Disabled
                              && (_previewFixedDoc.FixedDocNum > 0 || !_isRalvirixPTPC))
                             ? ePreviewStatus.Empty
                             : _previewStatus;

            // Before the window is loaded, only the data is recorded. Once loaded, AddPage is
            // queued without waiting, so the controls are changed on the Dispatcher's thread.
            if (_loaded)
            {
                AddPageDelegate addPage = new AddPageDelegate(AddPage);
                Dispatcher.BeginInvoke(addPage, new object[] { pageNumber });
            }
            return true;
        }

        /// <summary>
        /// ページを追加
        /// </summary>
        /// <param name="pageNumber">ページ番号 (1～)</param>
        private void AddPage(int pageNumber)
        {
            // The first usable page triggers the initial render with refreshed page data, and
            // UpdatePreview then moves the status to Viewed or ViewNG.
            if (_previewStatus == ePreviewStatus.Empty)
            {
                UpdatePreview(0, true);
            }

            // With a page already shown, only the navigation buttons and the counter need to
            // reflect the new total.
            if (_previewStatus == ePreviewStatus.Viewed)
            {
                UpdateChangePageButton();
            }
            else
            {
                // Otherwise the counter shows the receiving message. It uses _pageNumber as it is
                // when this runs, which may be ahead of the page this call was queued for.
                _textCurrentPage.Text = string.Format(StrResources.StrPreviewPageReceiving, _pageNumber);
                UpdateZoomWindowCurrentPage(_textCurrentPage.Text);
            }
        }

        /// <summary>
        /// 印刷ジョブ終了
        /// </summary>
        public override void OnEndJob(JobInfo jobInfo)
        {
            Logger.Debug(string.Format("### _loaded={0} ###", _loaded));

            // Passes the final page list to the preview document.
            _previewFixedDoc.EndPageXml(_jobInfo.InputPageFileNameList);
            // A job that ends without a usable page still leaves Disabled, so EndJob can render
            // once.
            _previewStatus = (_previewStatus == ePreviewStatus.Disabled) ? ePreviewStatus.Empty : _previewStatus;
            try
            {
                // While the window is still open, the buttons are updated synchronously on the
                // Dispatcher. A failure here is ignored so the base end-of-job handling still
                // runs.
                if (_previewStatus == ePreviewStatus.Viewed && !Closed)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => UpdateChangePageButton()));
                }
            }
            catch
            {
            }
            base.OnEndJob(jobInfo);

            Logger.Debug(string.Format("### _loaded={0} ###", _loaded));
        }

        /// <summary>
        /// 印刷ジョブ終了
        /// </summary>
        protected override void EndJob()
        {
            // The base end-of-job handling runs before the preview is finished here.
            base.EndJob();

            // A message preview loses its page counter, and a preview never drawn gets its first
            // render here.
            if (_previewStatus == ePreviewStatus.ViewNG)
            {
                _textCurrentPage.Text = null;
            }
            else if (_previewStatus == ePreviewStatus.Empty)
            {
                UpdatePreview(0, true);
            }

            // UpdatePreview passes the same HeaderFooterProperties to the renderer, so a change
            // here appears in the next render.
            RollUpDocument rollUpDocument = (RollUpDocument)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.ROLL_UP_DOCUMENT];
            HeaderFooterProperties hf = rollUpDocument.HeaderFooterProperties;

            // The total page count is only known now. For example, a page-number format with a
            // total that still holds 3 while _pageNumber is 5 is set to 5, and page 1 is redrawn
            // with refreshed data. After the Empty case above, this means a second render.
            if (hf.PageNumber.IsEnable && IsPageFormatContainsTotalPage(hf))
            {
                if (!hf.PageNumber.TotalPageNumber.HasValue || hf.PageNumber.TotalPageNumber != _pageNumber)
                {
                    hf.PageNumber.TotalPageNumber = _pageNumber;
                    UpdatePreview(0, true);
                }
            }

            // Page editing needs at least two pages.
            _buttonPageEdit.IsEnabled = _pageNumber > 1;
        }

        /// <summary>
        /// True for the two built-in formats that include a total, and for a custom format
        /// containing the %P token; a null custom format counts as having no total.
        /// </summary>
        private bool IsPageFormatContainsTotalPage(HeaderFooterProperties hf)
        {
            if (hf.PageNumber.PageFormat == PageFormat.JapanesePageNumberWithTotalPage ||
                hf.PageNumber.PageFormat == PageFormat.OnlyNumberWithTotalPage)
                return true;

            if (hf.PageNumber.PageFormat == PageFormat.Custom)
            {
                string customFormat = hf.PageNumber.CustomFormat;
                if (customFormat != null && customFormat.Contains("%P"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// プレビュー変更ボタン状態を更新
        /// </summary>
        private void UpdateChangePageButton()
        {
            // First and Previous need an earlier page, Next and Last a later one; with a single
            // page all four are disabled.
            _buttonPageFirst.IsEnabled = _buttonPagePrevious.IsEnabled = (_currentIndex > 0) ? true : false;
            _buttonPageNext.IsEnabled = _buttonPageLast.IsEnabled = (_currentIndex < _previewFixedDoc.FixedDocNum - 1) ? true : false;

            string message;
            // Booklet sheets hold two pages except the first and, after the job ends, the last.
            // With a finished job of 4 sheets the total is 4*2-2 = 6: index 0 shows page 1, index
            // 3 shows page 6, index 1 shows pages 2 and 3. While pages are still arriving, the
            // total is n*2-1 and only index 0 is shown as a single page.
            if ((_wholePt.JobBooklet.Booklet == JobBooklet.Booklet || _wholePt.JobBooklet.Booklet == JobBooklet.MiniBook))
            {
                if (_endJob)
                {
                    int totalPageNumber = _previewFixedDoc.FixedDocNum * 2 - 2;
                    message =
                        (_currentIndex == 0 || _currentIndex == _previewFixedDoc.FixedDocNum - 1)
                            ? string.Format(StrResources.StrPreviewPageBooklet_1,  _currentIndex == 0 ? 1 : _currentIndex * 2, totalPageNumber)
                            : string.Format(StrResources.StrPreviewPageBooklet_2, _currentIndex * 2, totalPageNumber, _currentIndex * 2 + 1, totalPageNumber);
                }
                else
                {
                    int totalPageNumber = _previewFixedDoc.FixedDocNum * 2 - 1; 
                    message =
                        (_currentIndex == 0)
                            ? string.Format(StrResources.StrPreviewPageBooklet_1,  1, totalPageNumber)
                            : string.Format(StrResources.StrPreviewPageBooklet_2, _currentIndex * 2, totalPageNumber, _currentIndex * 2 + 1, totalPageNumber);
                }
            }
            else if (_wholePt.JobDuplexAllDocumentsDirection != null && _wholePt.JobDuplexAllDocumentsDirection != JobDuplexAllDocumentsDirection.Off)
            {
                // Duplex: even indexes are fronts and odd ones backs. With 5 pages, index 4 is the
                // front of sheet 3 of (5+1)/2 = 3.
                message = string.Format(
                    _currentIndex % 2 == 0 ? StrResources.StrPreviewPageFront : StrResources.StrPreviewPageBack,
                    _currentIndex / 2 + 1, (_previewFixedDoc.FixedDocNum + 1) / 2);
            }
            else
            {
                // Single-sided: the page counts from 1, out of the total.
                message = string.Format(StrResources.StrPreviewPage1side,
                    _currentIndex + 1, _previewFixedDoc.FixedDocNum);
            }
            // The same text also goes to the zoom window when it is open.
            _textCurrentPage.Text = message;
            UpdateZoomWindowCurrentPage(_textCurrentPage.Text);
        }

        /// <summary>
        /// プレビュー用のPrintTicket設定を変更
        /// </summary>
        protected override void ChangeWholePrintTicket()
        {
            // Copies the driver flags and the whole-job ticket into the preview document so later
            // renders use them.
            _previewFixedDoc.IsRalvirixPTPC = _isRalvirixPTPC;
            _previewFixedDoc.IsBasicDriver = _isBasicDriver;
            _previewFixedDoc.WholePt = _wholePt;
        }

        /// <summary>
        /// プレビューを最新のPrintTicketに更新
        /// </summary>
        /// <param name="previewRefresh">ページ情報を再取得するか</param>
        /// <param name="updatePreview">ページ情報を再取得後プレビューに反映するか</param>
        protected override void UpdateDialogByPrintTicket(bool previewRefresh, bool updatePreview)
        {
            base.UpdateDialogByPrintTicket(previewRefresh, updatePreview);

            // Renders only once the preview is no longer Disabled. A refresh restarts at the first
            // page with refetched data; otherwise the current page is redrawn.
            if (_previewStatus != ePreviewStatus.Disabled)
            {
                if (updatePreview)
                {
                    UpdatePreview(previewRefresh ? 0 : _currentIndex, previewRefresh);
                }
            }
            Logger.Debug(string.Format("### PreviewDialog.UpdateDialogByPrintTicket() previewRefresh={0}, updatePreview={1}, _loaded={2}###",
                                      previewRefresh, updatePreview, _loaded));
        }

        /// <summary>
        /// かんたん設定選択変更
        /// </summary>
        protected override void OnSelectionEasySetting(object sender, SelectionChangedEventArgs e)
        {
            // Runs the base logic only when a whole-job ticket exists. If the base flagged a
            // header/footer change, the current page is redrawn without refetching and the flag is
            // cleared.
            if (_wholePt != null)
            {
                base.OnSelectionEasySetting(sender, e);

                if (_updateHeaderFooter)
                {
                    UpdatePreview(_currentIndex, false);
                    _updateHeaderFooter = false;
                }
            }
        }

        /// <summary>
        /// 各項目：ページ印刷チェックボックス
        /// </summary>
        protected override void OnClickPagePrint(object sender, RoutedEventArgs e)
        {
            // Same pattern as the easy-setting handler: base logic first, then a redraw only if a
            // header/footer change was flagged.
            if (_wholePt != null)
            {
                base.OnClickPagePrint(sender, e);

                if (_updateHeaderFooter)
                {
                    UpdatePreview(_currentIndex, false);
                    _updateHeaderFooter = false;
                }
            }
        }

        /// <summary>
        /// 各項目：ページ印刷選択コンボボックス
        /// </summary>
        protected override void OnSelectionPagePrint(object sender, RoutedEventArgs e)
        {
            if (_wholePt != null)
            {
                base.OnSelectionPagePrint(sender, e);

                if (_updateHeaderFooter)
                {
                    UpdatePreview(_currentIndex, false);
                    _updateHeaderFooter = false;
                }
            }
        }

        /// <summary>
        /// 各項目：日付印刷チェックボックス
        /// </summary>
        protected override void OnClickDatePrint(object sender, RoutedEventArgs e)
        {
            if (_wholePt != null)
            {
                base.OnClickDatePrint(sender, e);

                if (_updateHeaderFooter)
                {
                    UpdatePreview(_currentIndex, false);
                    _updateHeaderFooter = false;
                }
            }
        }

        /// <summary>
        /// 各項目：日付印刷選択コンボボックス
        /// </summary>
        protected override void OnSelectionDatePrint(object sender, RoutedEventArgs e)
        {
            if (_wholePt != null)
            {
                base.OnSelectionDatePrint(sender, e);

                if (_updateHeaderFooter)
                {
                    UpdatePreview(_currentIndex, false);
                    _updateHeaderFooter = false;
                }
            }
        }

        /// <summary>
        /// 各項目：文字印刷チェックボックス
        /// </summary>
        protected override void OnClickCharPrint(object sender, RoutedEventArgs e)
        {
            // This handler redraws the current page whether or not _updateHeaderFooter was set,
            // and then clears the flag.
            if (_wholePt != null)
            {
                base.OnClickCharPrint(sender, e);

                UpdatePreview(_currentIndex, false);
                _updateHeaderFooter = false;
            }
        }

        /// <summary>
        /// 各項目：文字印刷選択コンボボックス
        /// </summary>
        protected override void OnSelectionCharPrint(object sender, RoutedEventArgs e)
        {
            if (_wholePt != null)
            {
                base.OnSelectionCharPrint(sender, e);

                if (_updateHeaderFooter)
                {
                    UpdatePreview(_currentIndex, false);
                    _updateHeaderFooter = false;
                }
            }
        }

        /// <summary>
        /// 高度なプリント設定ボタン押下
        /// </summary>
        protected override void OnClickDetail(object sender, RoutedEventArgs e)
        {
            // Unlike the other settings handlers, this one runs without checking _wholePt.
            base.OnClickDetail(sender, e);

            if (_updateHeaderFooter)
            {
                UpdatePreview(_currentIndex, false);
                _updateHeaderFooter = false;
            }
        }

        /// <summary>
        /// ページ変更ボタン押下
        /// </summary>
        internal void OnChangePage(object sender, RoutedEventArgs e)
        {
            // The Tag holds an ePage value, e.g. -1 on the Previous button.
            int param = Convert.ToInt32(((Button)sender).Tag);

            if (param == (int)ePage.First)
            {
                _currentIndex = 0;
            }
            else if (param == (int)ePage.Last)
            {
                _currentIndex = _previewFixedDoc.FixedDocNum - 1;
            }
            else
            {
                // Steps are clamped: from index 0, Previous gives -1 and is raised to 0; from the
                // last index n-1, Next gives n and is lowered to n-1.
                _currentIndex += param;
                _currentIndex = (_currentIndex > 0) ? _currentIndex : 0;
                _currentIndex = (_currentIndex < _previewFixedDoc.FixedDocNum) ? _currentIndex : _previewFixedDoc.FixedDocNum - 1;
            }
            // Redraws the chosen page without refetching page data.
            UpdatePreview(_currentIndex, false);
        }

        /// <summary>
        /// 指定ページのプレビュー表示
        /// </summary>
        /// <param name="pageIndex">ページ番号（0～）</param>
        /// <param name="previewRefresh">ページ情報を再取得するか</param>
        private void UpdatePreview(int pageIndex, bool previewRefresh)
        {
            string status = null;

            //機能の組合せが不正で作成できない場合
            if (_isRalvirixPTPC)
            {
                // With the PTPC flag, a preview is refused only for a non-booklet job with mixed
                // page sizes, printed at page size, that also staples or punches. Without the
                // flag, the NG_1 message is always shown.
                if ((_wholePt.JobBooklet.Booklet == null || _wholePt.JobBooklet.Booklet == JobBooklet.Off)
                    && _previewFixedDoc.IsMixedSize
                    && _wholePt.PagePrintPaperSize.PagePrintPaperSizeName == PagePrintPaperSizeName.SameAsPageMediaSize
                    && ((_wholePt.JobStapleAllDocuments != null && _wholePt.JobStapleAllDocuments != JobStapleAllDocuments.None)
                        || (_wholePt.JobHolePunch != null && _wholePt.JobHolePunch != JobHolePunch.None)))
                {
                    status = StrResources.StrPreviewNg_2;
                }
            }
            else
            {
                status = StrResources.StrPreviewNg_1;
            }

            FixedDocument fixedDocument;
            DocumentPaginator oldDocument;
            if (status == null)
            {
                // Status and index are set before UpdateChangePageButton, which reads both.
                _previewStatus = ePreviewStatus.Viewed;
                _currentIndex = pageIndex;
                RollUpDocument rollUpDocument = (RollUpDocument)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.ROLL_UP_DOCUMENT];
                fixedDocument = _previewFixedDoc.GetPreviewFixedDoc(_currentIndex, previewRefresh, rollUpDocument.HeaderFooterProperties);
                UpdateChangePageButton();
                
                //文書サイズ・出力サイズ
                _textSizeInfo.Text = StrResources.StrDocumentSize +
                                     PrintDialogPartsUtility.GetPageSizeName(_previewFixedDoc.PageMediaSize, null) +
                                     "\n" + StrResources.StrPrintOn +
                                     PrintDialogPartsUtility.GetPageSizeName(null, _wholePt.PagePrintPaperSize);
            }
            else
            {
                _previewStatus = ePreviewStatus.ViewNG;
                // A message disables all navigation. The counter is cleared only after the job has
                // ended, so the receiving text stays while pages are still arriving.
                _buttonPageFirst.IsEnabled = _buttonPagePrevious.IsEnabled = _buttonPageNext.IsEnabled = _buttonPageLast.IsEnabled = false;
                if (_endJob)
                    _textCurrentPage.Text = null;
                fixedDocument = _previewFixedDoc.GetMessageFixedDoc(status);

                //文書サイズ・出力サイズ
                _textSizeInfo.Text = null;
            }

            // The old paginator is released after the new one is attached but before
            // _isOldPreviewNG is updated, so ClearFixedDoc still judges the old document by its
            // own flag.
            oldDocument = _documentPageView.DocumentPaginator;
            _documentPageView.DocumentPaginator = fixedDocument != null ? fixedDocument.DocumentPaginator : null;
            ClearFixedDoc(oldDocument);
            _isOldPreviewNG = (status == null) ? false : true;
            // Zoom is offered only for a real page preview.
            UpdateZoomButtonEnabled(!_isOldPreviewNG);
        }

        private void UpdateZoomButtonEnabled(bool isEnablePreview)
        {
            //ズームボタンの設定
            _zoomButton.IsEnabled = isEnablePreview;
        }

        /// <summary>
        /// 前回表示した画像プレビュー用FixedDocのImageBrushを解放する
        /// </summary>
        private void ClearFixedDoc(DocumentPaginator documentPaginator)
        {
            // There is nothing to release when no document is shown or the shown one is a message.
            if (documentPaginator == null || _isOldPreviewNG)
                return;

            FixedDocument oldFixedDocument = documentPaginator.Source as FixedDocument;
            if (oldFixedDocument != null)
            {
                // Only the first page is examined; GetPageRoot(false) returns it without forcing a
                // reload.
                PageContent oldPageContent = oldFixedDocument.Pages[0];
                FixedPage oldFixedPage = oldPageContent.GetPageRoot(false);

                // Image brushes in every Canvas on the page are released first. All children are
                // removed after the loop, so the collection is not changed while it is iterated.
                foreach (UIElement element in oldFixedPage.Children)
                {
                    Canvas canvas = element as Canvas;
                    if (canvas != null)
                    {
                        ClearImageFromCanvas(canvas);
                    }
                }
                oldFixedPage.Children.Clear();
            }
        }

        /// <summary>
        /// 指定したCanvas内の再帰的なCanvasに含まれる画像BrushからImageSourceを解放する
        /// </summary>
        private void ClearImageFromCanvas(Canvas canvas)
        {
            // Walks nested canvases. A Path filled with an ImageBrush gets both the brush's
            // ImageSource and its Fill set to null; other elements are left alone.
            foreach (UIElement element in canvas.Children)
            {
                Path path = element as Path;
                if (path != null)
                {
                    ImageBrush imageBrush = path.Fill as ImageBrush;
                    if (imageBrush != null)
                    {
                        imageBrush.ImageSource = null;
                        path.Fill = null;
                    }
                }
                else
                {
                    Canvas child = element as Canvas;
                    if (child != null)
                    {
                        ClearImageFromCanvas(child);
                    }
                }
            }
        }

        /// <summary>
        /// ページ編集ボタン押下
        /// </summary>
        private void OnClickPageEdit(object sender, RoutedEventArgs e)
        {
            // 0 stays when the window gives no result, and 1 from the window means editing
            // completed. 2 and 3 are set here for out-of-memory and other errors.
            int result = 0;
            RollUpDocument rollUp = (RollUpDocument)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.ROLL_UP_DOCUMENT];

            // The using block disposes the edit window after it closes or fails.
            using (PageEditWindow pageEditWindow = new PageEditWindow())
            {
                try
                {
                    // The wait cursor is shown while the edit window is initialised and restored
                    // before it is shown.
                    Cursor cursor = Cursor;
                    Cursor = Cursors.Wait;

                    pageEditWindow.Initialize(rollUp);
                    Cursor = cursor;
                    pageEditWindow.Owner = this;
                    // The modal window opens offset 10 units right and down from this dialog.
                    pageEditWindow.Left = Left + 10;
                    pageEditWindow.Top = Top + 10;

                    Logger.Debug("pageEditWindow.ShowDialog()");
                    pageEditWindow.ShowDialog();
                    Logger.Debug("pageEditWindow.ShowDialog()....return");

                    result = pageEditWindow.IsResult;
                }
                catch (OutOfMemoryException ex)
                {
                    result = 2;
                    Logger.Error(ex.Message);
                }
                catch (Exception ex2)
                {
                    result = 3;
                    Logger.Error(ex2.Message);
                }
            }

            switch (result)
            {
                case 1: //ページ編集完了
                    // The new order of document 0 is read back as each page's OriginalIndex. For
                    // example, [2, 0, 1] when the last page was moved to the front; UpdatePageXml
                    // reorders the preview pages to match.
                    rollUp.UpdatePageIndex(0);
                    List<int> list = new List<int>();

                    int pageCount = rollUp.GetPageCount(0);
                    for (int i = 0; i < pageCount; i++)
                    {
                        RollUpFixedPageItem item =rollUp.GetRollUpFixedPageItem(0, i);
                        list.Add(item.OriginalIndex);
                    }
                    _previewFixedDoc.UpdatePageXml(list);

                    RollUpFixedPageItem firstItem = rollUp.GetRollUpFixedPageItem(0, 0);
                    int firstOriginalIndex = firstItem.OriginalIndex;

                    // Whole-job media size and orientation follow the ticket of the new first
                    // page, found by its original index.
                    _wholePt.PageMediaSize = _pagePtList[firstOriginalIndex].PageMediaSize;
                    _wholePt.PageOrientation = _pagePtList[firstOriginalIndex].PageOrientation;

                    // Calls the base method directly, skipping this class's override, so the
                    // preview is drawn once, by the explicit UpdatePreview at the first page
                    // without refetching.
                    base.UpdateDialogByPrintTicket(true, true);
                    UpdatePreview(0, false);
                    // Editing stays available while more than one page remains.
                    _buttonPageEdit.IsEnabled = pageCount > 1;

                    break;

                case 2: //メモリ不足エラー

                    Logger.Debug("MsgBox.Show(PAGEEDIT_MEMORYEXCEPTION)");
                    MsgBox.Show(
                        this, StrResources.StrMessage_03, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    break;

                case 3: //共通エラー

                    Logger.Debug("MsgBox.Show(PAGEEDIT_EXCEPTION)");
                    // The common error text takes the dialog title as its argument.
                    string message = string.Format(StrResources.message_commonError, Title);
                    MsgBox.Show(
                        this, message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// プレビュー拡大ボタン押下
        /// </summary>
        private void OnClickZoom(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the zoom window closes; meanwhile
            // UpdateZoomWindowCurrentPage forwards counter changes to it, and the field is cleared
            // afterwards.
            _zoomWindow = new ZoomWindow(this);
            _zoomWindow.ShowDialog();
            _zoomWindow = null;
        }

        /// <summary>
        /// 拡大表示のダイアログが表示されている場合、ページ表示を更新する
        /// </summary>
        private void UpdateZoomWindowCurrentPage(string page)
        {
            // Does nothing when the zoom window is not open.
            if (_zoomWindow != null)
            {
                _zoomWindow.CurrentPage = page;
            }
        }
    }
}
