/*
 * Runs a WPF dialog for editing header and footer print settings: the page-number format and
 * range, the date format, the text to print, and the font, size and margin. The caller assigns
 * HeaderFooterProperties and TotalPages before showing the dialog. OnLoaded calls Initialize to
 * copy those settings into the controls. After that, each control event re-runs some of the Update
 * methods, which decide which controls are enabled, show or hide the empty-text error icons and
 * tooltips, redraw the page-number sample and enable or disable OK. Spin buttons and key commands
 * move the paired sliders, and the text-changed or lost-focus handlers clamp typed numbers. OK
 * checks the page range, rebuilds the settings from the controls and closes with DialogResult
 * true.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Diagnostics;
using System.Drawing.Text;
using System.Drawing;
using Ralvirix.Pslib.Data.HeaderFooter;
using Ralvirix.Pslib.Util;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Strings = Ralvirix.PrintDialogParts.Strings;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// [プリントダイアログパーツ] ページ/日付/文字印刷 設定ダイアログ
    /// </summary>
    public partial class HeaderFooterEditDialog : Window
    {
        /// <summary>
        /// ヘルプ ハンドラ
        /// </summary>
        public static readonly ICommand CommandHelpF1Key =
            new RoutedCommand("CommandHelpF1Key", typeof(HeaderFooterEditDialog));

        /// <summary>
        /// スピンボックス キー入力 ハンドラ
        /// </summary>
        public static readonly ICommand CommandPageRangeMinUpDownKey =
            new RoutedCommand("CommandPageRangeMinUpDownKey", typeof(HeaderFooterEditDialog));

        /// <summary>
        /// スピンボックス キー入力 ハンドラ
        /// </summary>
        public static readonly ICommand CommandPageRangeMaxUpDownKey =
            new RoutedCommand("CommandPageRangeMaxUpDownKey", typeof(HeaderFooterEditDialog));

        /// <summary>
        /// スピンボックス キー入力 ハンドラ
        /// </summary>
        public static readonly ICommand CommandStartPageUpDownKey =
            new RoutedCommand("CommandStartPageUpDownKey", typeof(HeaderFooterEditDialog));

        /// <summary>
        /// スピンボックス キー入力 ハンドラ
        /// </summary>
        public static readonly ICommand CommandTotalPageUpDownKey =
            new RoutedCommand("CommandTotalPageUpDownKey", typeof(HeaderFooterEditDialog));

        /// <summary>
        /// スピンボックス キー入力 ハンドラ
        /// </summary>
        public static readonly ICommand CommandSizeUpDownKey =
            new RoutedCommand("CommandSizeUpDownKey", typeof(HeaderFooterEditDialog));

        /// <summary>
        /// スピンボックス キー入力 ハンドラ
        /// </summary>
        public static readonly ICommand CommandPositionUpDownKey =
            new RoutedCommand("CommandPositionUpDownKey", typeof(HeaderFooterEditDialog));

        /// <summary>
        /// ヘルプファイル パス
        /// </summary>
        private string _helpFilePath;

        /// <summary>
        /// 非公開データ : プロパティ
        /// </summary>
        private HeaderFooterProperties _headerFooterProperties = null;

        /// <summary>
        /// ツールチップ (ページ)
        /// </summary>
        private ToolTip _toolTipPage;

        /// <summary>
        /// ツールチップ (文字)
        /// </summary>
        private ToolTip _toolTipChar;

        /// <summary>
        /// 総ページ数
        /// </summary>
        private uint _totalPages;

        /// <summary>
        /// ドキュメント名
        /// </summary>
        private string _documentName;

        /// <summary>
        /// プロパティ : ヘッダー/フッター 印刷設定
        /// </summary>
        public HeaderFooterProperties HeaderFooterProperties
        {
            // Initialize reads this object from OnLoaded without a null check, so the caller must
            // assign it before the window loads. After a successful OK it holds the object filled
            // in by GetHeaderFooterProperties.
            get { return _headerFooterProperties; }
            set { _headerFooterProperties = value; }
        }

        /// <summary>
        /// プロパティ : 総ページ数
        /// </summary>
        public uint TotalPages
        {
            // Write-only page count. UpdatePrintSample and OnClickOK use it as the last page when
            // "all pages" is selected or when the range-end or total-page text box is empty.
            set { _totalPages = value; }
        }

        /// <summary>
        /// プロパティ : ドキュメント名称
        /// </summary>
        public string DocumentName
        {
            set { _documentName = value; }
        }

        /// <summary>
        /// [プリントダイアログパーツ] コンストラクタ
        /// </summary>
        public HeaderFooterEditDialog()
        {
            Logger.Debug("Constructor-IN");
            // The title comes from the localized resource class that the using alias points to,
            // not from the XAML.
            this.Title = Title = Strings.StrResources.StrHeaderFooterEdit;

            // The path is resolved once here. OnClickHelp checks that the file exists each time
            // help is requested.
            _helpFilePath = PrintDialogPartsUtility.GetHelpFilePath(@"edit_header.htm");    // ヘルプファイル パス取得

            // ツールチップのインスタンス生成
            _toolTipPage = new ToolTip();
            // Both tooltips are created before InitializeComponent. The Update methods write to
            // them, and control events raised while the XAML loads can reach those methods.
            _toolTipChar = new ToolTip();

            // Named controls become non-null only as InitializeComponent builds them. This is why
            // every Update method and text handler first checks the controls it touches for null.
            InitializeComponent();
            Logger.Debug("InitializeComponent return");
        }

        /// <summary>
        /// ダイアログ初期化
        /// </summary>
        private void Initialize()
        {
            // Each section is loaded from the settings only when that kind of printing is enabled.
            // A disabled section keeps its XAML defaults, and the Update calls at the end disable
            // its controls.
            if (_headerFooterProperties.PageNumber.IsEnable)        // ページ印刷 有効
            {
                // The enum value is used directly as the list index, and GetHeaderFooterProperties
                // casts the index back. The combo's items must therefore stay in the same order as
                // the PageFormat members.
                _comboBoxPagePrintFormat.SelectedIndex = (int)_headerFooterProperties.PageNumber.PageFormat;
                if (_headerFooterProperties.PageNumber.PageFormat == Pslib.Data.HeaderFooter.PageFormat.Custom)
                {
                    // The free-form format text is loaded only for the Custom format. For the
                    // other formats the edit box keeps its default text.
                    _comboBoxPageFormatEdit.Text = _headerFooterProperties.PageNumber.CustomFormat;
                }
                // Exactly one of the two range radio buttons ends up checked.
                // UpdatePagePrintControl later uses this to enable or disable the range inputs.
                if (_headerFooterProperties.PageNumber.IsSpecifyPageNumberRange)
                {
                    _radioPageRangeAll.IsChecked = false;
                    _radioPageRangeSpecification.IsChecked = true;
                }
                else
                {
                    _radioPageRangeAll.IsChecked = true;
                    _radioPageRangeSpecification.IsChecked = false;
                }
                if (_headerFooterProperties.PageNumber.IsSpecifyPageNumberRange)
                {
                    // A missing range start shows as 1. A missing range end leaves the text box
                    // empty, and later code reads an empty end as "up to TotalPages". The sliders
                    // get 1 in both null cases, because a slider cannot be blank.
                    _textBoxPageRangeMin.Text = _headerFooterProperties.PageNumber.PageNumberRangeStartNumber == null ? "1" : _headerFooterProperties.PageNumber.PageNumberRangeStartNumber.ToString();
                    _sliderPageRangeMin.Value = _headerFooterProperties.PageNumber.PageNumberRangeStartNumber == null ? 1 : (double)_headerFooterProperties.PageNumber.PageNumberRangeStartNumber;
                    _textBoxPageRangeMax.Text = _headerFooterProperties.PageNumber.PageNumberRangeEndNumber == null ? "" : _headerFooterProperties.PageNumber.PageNumberRangeEndNumber.ToString();
                    _sliderPageRangeMax.Value = _headerFooterProperties.PageNumber.PageNumberRangeEndNumber == null ? 1 : (double)_headerFooterProperties.PageNumber.PageNumberRangeEndNumber;
                }
                // The start page is always written while page printing is enabled.
                // GetHeaderFooterProperties later parses this box with int.Parse, so it must end
                // up holding an integer.
                _textBoxStartPage.Text = _headerFooterProperties.PageNumber.StartPageNumber.ToString();
                _checkBoxTotalPage.IsChecked = _headerFooterProperties.PageNumber.IsSpecifyTotalPageNumber;
                if (_headerFooterProperties.PageNumber.IsSpecifyTotalPageNumber)
                {
                    // A null total page count shows as an empty box, which UpdatePrintSample
                    // replaces with TotalPages when it builds the sample.
                    _textBoxTotalPage.Text = _headerFooterProperties.PageNumber.TotalPageNumber == null ? "" : _headerFooterProperties.PageNumber.TotalPageNumber.ToString();
                    _sliderTotalPage.Value = _headerFooterProperties.PageNumber.TotalPageNumber == null ? 1 : (double)_headerFooterProperties.PageNumber.TotalPageNumber;
                }
            }
            // As with the page format, the date enum value doubles as the combo index, so the
            // DateFormat order and the item order must match.
            if (_headerFooterProperties.Date.IsEnable)      // 日付印刷 有効
            {
                _comboBoxDateForm.SelectedIndex = (int)_headerFooterProperties.Date.DateFormat;
            }
            if (_headerFooterProperties.Text.IsEnable)      // 文字印刷 有効
            {
                // Only the Custom text format changes the radio buttons here. For any other
                // format, whichever radio the XAML checks by default stays in effect.
                if (_headerFooterProperties.Text.TextFormat == Pslib.Data.HeaderFooter.TextFormat.Custom)
                {
                    _radioChar.IsChecked = true;
                    _textBoxCharFormatEdit.Text = _headerFooterProperties.Text.CustomText;
                }
            }
            // Lists every font installed on the machine in enumeration order.
            InstalledFontCollection installedFonts = new InstalledFontCollection();
            System.Drawing.FontFamily[] fontFamilys = installedFonts.Families;
            for (int i = 0; i < fontFamilys.Length; i++)
            {
                string fontName = fontFamilys[i].Name;
                _comboBoxFont.Items.Add(fontName);
                // Setting SelectedIndex to i assumes the combo held no items before this loop, so
                // that list positions match the array. If no installed font matches the saved
                // name, nothing is selected, and GetHeaderFooterProperties then keeps the saved
                // name.
                if (fontName == _headerFooterProperties.FontName)
                {
                    _comboBoxFont.SelectedIndex = i;
                }
            }

            // Only the sliders are set here. OnSizeLostFocus and OnPositionLostFocus also treat
            // the slider as the fallback value for these text boxes.
            _sliderSize.Value = _headerFooterProperties.FontSize;
            _sliderPosition.Value = _headerFooterProperties.Margin;

            // ダイアログ コントロール設定
            UpdatePagePrintControl();
            UpdateDatePrintControl();
            UpdateCharPrintControl();
            UpdatePrintSample();
            UpdateOkButton();
        }

        /// <summary>
        /// ヘッダー/フッター 印刷設定取得
        /// </summary>
        /// <returns>ヘッダー/フッター 印刷設定</returns>
        private HeaderFooterProperties GetHeaderFooterProperties()
        {
            // The result starts as the current settings object, and the fields below are
            // overwritten from the controls. The IsEnable flags and anything the dialog does not
            // show are left untouched.
            HeaderFooterProperties result = _headerFooterProperties;

            // The reverse of the index mapping in Initialize: the selected position becomes the
            // PageFormat value.
            result.PageNumber.PageFormat = (PageFormat)_comboBoxPagePrintFormat.SelectedIndex;
            if (result.PageNumber.PageFormat == PageFormat.Custom)
            {
                // CustomFormat is kept only for the Custom format and is blanked otherwise, so a
                // stale custom text never survives a switch to a fixed format.
                result.PageNumber.CustomFormat = _comboBoxPageFormatEdit.Text;
            }
            else {
                result.PageNumber.CustomFormat = "";
            }
            // int.Parse expects an integer. OnTextChangedStartPage puts "1" back whenever this box
            // is emptied while it is enabled.
            result.PageNumber.StartPageNumber = int.Parse(_textBoxStartPage.Text);
            result.PageNumber.IsSpecifyTotalPageNumber = (bool)_checkBoxTotalPage.IsChecked;
            if (result.PageNumber.IsSpecifyTotalPageNumber)
            {
                // An empty total-page box is stored as null, not as TotalPages. That matches how
                // Initialize turns null back into an empty box.
                result.PageNumber.TotalPageNumber = _textBoxTotalPage.Text == "" ? (int?)null : int.Parse(_textBoxTotalPage.Text);
            }
            else
            {
                result.PageNumber.TotalPageNumber = null;
            }
            result.PageNumber.IsSpecifyPageNumberRange = (bool)_radioPageRangeSpecification.IsChecked;
            // When "all pages" is chosen, both range ends are stored as null, whatever the range
            // boxes still show.
            if (result.PageNumber.IsSpecifyPageNumberRange)
            {
                result.PageNumber.PageNumberRangeStartNumber = _textBoxPageRangeMin.Text == "" ? (int?)null : int.Parse(_textBoxPageRangeMin.Text);
                result.PageNumber.PageNumberRangeEndNumber = _textBoxPageRangeMax.Text == "" ? (int?)null : int.Parse(_textBoxPageRangeMax.Text);
            }
            else {
                result.PageNumber.PageNumberRangeStartNumber = null;
                result.PageNumber.PageNumberRangeEndNumber = null;
            }

            result.Date.DateFormat = (DateFormat)_comboBoxDateForm.SelectedIndex;

            // The text format has two outcomes: the document-name radio gives FileName, and any
            // other state gives Custom.
            result.Text.TextFormat = (bool)_radioDocName.IsChecked ? TextFormat.FileName : TextFormat.Custom;
            if (result.Text.TextFormat == TextFormat.Custom)
            {
                result.Text.CustomText = _textBoxCharFormatEdit.Text;
            }
            else {
                result.Text.CustomText = "";
            }

            // A missing selection keeps the earlier font name instead of storing null.
            result.FontName = _comboBoxFont.SelectedValue != null ? _comboBoxFont.SelectedValue.ToString() : result.FontName;
            // Size and margin are parsed from their text boxes. The lost-focus handlers put back a
            // number when these boxes are left empty or hold a non-integer.
            result.FontSize = double.Parse(_textBoxSize.Text);
            result.Margin = double.Parse(_textBoxPosition.Text);

            return result;
        }

        /// <summary>
        /// ダイアログ コントロール設定 (ページ印刷)
        /// </summary>
        private void UpdatePagePrintControl()
        {
            // If any control is still null, the whole method does nothing, which covers events
            // raised during InitializeComponent.
            if (_comboBoxPagePrintFormat != null && _comboBoxPageFormatEdit != null &&
                _radioPageRangeAll != null && _radioPageRangeSpecification != null &&
                _textBoxPageRangeMin != null &&
                _repeatUpPageRangeMin != null && _repeatDownPageRangeMin != null &&
                _textBoxPageRangeMax != null &&
                _repeatUpPageRangeMax != null && _repeatDownPageRangeMax != null &&
                _textBoxStartPage != null && _repeatUpStartPage != null && _repeatDownStartPage != null &&
                _textBoxTotalPage != null && _repeatUpTotalPage != null && _repeatDownTotalPage != null && _checkBoxTotalPage != null)
            {
                // With page printing turned off, every page-number control is disabled, including
                // the ones that the branch below enables conditionally.
                if (_headerFooterProperties.PageNumber.IsEnable == false)
                {
                    _comboBoxPagePrintFormat.IsEnabled = false;
                    _comboBoxPageFormatEdit.IsEnabled = false;
                    _radioPageRangeAll.IsEnabled = false;
                    _radioPageRangeSpecification.IsEnabled = false;
                    _textBoxPageRangeMin.IsEnabled = false;
                    _repeatUpPageRangeMin.IsEnabled = false;
                    _repeatDownPageRangeMin.IsEnabled = false;
                    _textBoxPageRangeMax.IsEnabled = false;
                    _repeatUpPageRangeMax.IsEnabled = false;
                    _repeatDownPageRangeMax.IsEnabled = false;
                    _textBoxStartPage.IsEnabled = false;
                    _repeatUpStartPage.IsEnabled = false;
                    _repeatDownStartPage.IsEnabled = false;
                    _textBoxTotalPage.IsEnabled = false;
                    _repeatUpTotalPage.IsEnabled = false;
                    _repeatDownTotalPage.IsEnabled = false;
                    _checkBoxTotalPage.IsEnabled = false;
                }
                else
                {
                    // Controls that depend on other choices are not enabled here. The format edit
                    // box, the range inputs and the total-page inputs get their final state from
                    // the blocks below. For the total-page inputs, this overrides the true values
                    // set just above.
                    _comboBoxPagePrintFormat.IsEnabled = true;
                    _radioPageRangeAll.IsEnabled = true;
                    _radioPageRangeSpecification.IsEnabled = true;
                    _textBoxStartPage.IsEnabled = true;
                    _repeatUpStartPage.IsEnabled = true;
                    _repeatDownStartPage.IsEnabled = true;
                    _textBoxTotalPage.IsEnabled = true;
                    _repeatUpTotalPage.IsEnabled = true;
                    _repeatDownTotalPage.IsEnabled = true;
                    _checkBoxTotalPage.IsEnabled = true;

                    // ページ番号書式編集
                    if ((_comboBoxPagePrintFormat.SelectedItem as ComboBoxItem).Content.ToString() == Strings.StrResources.StrPagePrintFormat6)
                    {
                        _comboBoxPageFormatEdit.IsEnabled = true;
                        if (_comboBoxPageFormatEdit.Text.Length == 0)
                        {
                            // An empty custom format shows the error icon and opens its tooltip at
                            // once, not on hover. UpdateOkButton disables OK for the same
                            // condition.
                            _iconPageFormatEdit.Visibility = System.Windows.Visibility.Visible;
                            _toolTipPage.Content = Strings.StrResources.StrCharLengthError;
                            _toolTipPage.PlacementTarget = _iconPageFormatEdit;
                            _toolTipPage.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                            _toolTipPage.IsOpen = true;
                            _iconPageFormatEdit.ToolTip = _toolTipPage;
                        }
                        else
                        {
                            _iconPageFormatEdit.Visibility = System.Windows.Visibility.Hidden;
                            _toolTipPage.IsOpen = false;
                        }
                    }
                    else
                    {
                        // Leaving the custom entry also clears any error shown for the custom box.
                        _comboBoxPageFormatEdit.IsEnabled = false;
                        _iconPageFormatEdit.Visibility = System.Windows.Visibility.Hidden;
                        _toolTipPage.IsOpen = false;
                    }
                    // ページ範囲設定
                    if ((bool)_radioPageRangeSpecification.IsChecked)
                    {
                        _textBoxPageRangeMin.IsEnabled = true;
                        _repeatUpPageRangeMin.IsEnabled = true;
                        _repeatDownPageRangeMin.IsEnabled = true;
                        _textBoxPageRangeMax.IsEnabled = true;
                        _repeatUpPageRangeMax.IsEnabled = true;
                        _repeatDownPageRangeMax.IsEnabled = true;
                    }
                    else
                    {
                        _textBoxPageRangeMin.IsEnabled = false;
                        _repeatUpPageRangeMin.IsEnabled = false;
                        _repeatDownPageRangeMin.IsEnabled = false;
                        _textBoxPageRangeMax.IsEnabled = false;
                        _repeatUpPageRangeMax.IsEnabled = false;
                        _repeatDownPageRangeMax.IsEnabled = false;
                    }
                    // 総ページ数
                    if ((bool)_checkBoxTotalPage.IsChecked)
                    {
                        _textBoxTotalPage.IsEnabled = true;
                        _repeatUpTotalPage.IsEnabled = true;
                        _repeatDownTotalPage.IsEnabled = true;
                    }
                    else
                    {
                        _textBoxTotalPage.IsEnabled = false;
                        _repeatUpTotalPage.IsEnabled = false;
                        _repeatDownTotalPage.IsEnabled = false;
                    }
                }
            }
        }


        /// <summary>
        /// ダイアログ コントロール設定 (日付印刷)
        /// </summary>
        private void UpdateDatePrintControl()
        {
            // The date section has a single control, enabled exactly when date printing is
            // enabled.
            if (_comboBoxDateForm != null)
            {
                if (_headerFooterProperties.Date.IsEnable == false)
                {
                    _comboBoxDateForm.IsEnabled = false;
                }
                else
                {
                    _comboBoxDateForm.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// ダイアログ コントロール設定 (文字印刷)
        /// </summary>
        private void UpdateCharPrintControl()
        {
            // If any of the three controls is still null, nothing happens.
            if (_radioDocName != null && _radioChar != null && _textBoxCharFormatEdit != null)
            {
                // With text printing off, both radios and the custom text box are disabled, and
                // the error icon keeps its last state.
                if (_headerFooterProperties.Text.IsEnable == false)
                {
                    _radioDocName.IsEnabled = false;
                    _radioChar.IsEnabled = false;
                    _textBoxCharFormatEdit.IsEnabled = false;
                }
                else
                {
                    if ((bool)_radioChar.IsChecked)
                    {
                        // Choosing custom text enables the box. An empty box shows the error icon
                        // with its tooltip opened, the same pattern used for the custom page
                        // format.
                        _textBoxCharFormatEdit.IsEnabled = true;
                        if (_textBoxCharFormatEdit.Text.Length == 0)
                        {
                            _iconCharFormatEdit.Visibility = System.Windows.Visibility.Visible;
                            _toolTipChar.Content = Strings.StrResources.StrCharLengthError;
                            _toolTipChar.PlacementTarget = _iconCharFormatEdit;
                            _toolTipChar.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                            _toolTipChar.IsOpen = true;
                            _iconCharFormatEdit.ToolTip = _toolTipChar;
                        }
                        else
                        {
                            _iconCharFormatEdit.Visibility = System.Windows.Visibility.Hidden;
                            _toolTipChar.IsOpen = false;
                        }
                    }
                    else
                    {
                        // Switching to the document name disables the box and clears any
                        // empty-text error.
                        _textBoxCharFormatEdit.IsEnabled = false;
                        _iconCharFormatEdit.Visibility = System.Windows.Visibility.Hidden;
                        _toolTipChar.IsOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// ボタン 有効化設定
        /// </summary>
        private void UpdateOkButton()
        {
            // OK is disabled in two cases: custom page format with an empty format box, or custom
            // text with an empty text box. Each check applies only when its section is enabled.
            // Otherwise OK is enabled.
            if (_comboBoxPagePrintFormat != null && _comboBoxPageFormatEdit != null && _radioChar != null && _textBoxCharFormatEdit != null && _buttonOK != null)
            {
                if (_headerFooterProperties.PageNumber.IsEnable == true)
                {
                    if ((_comboBoxPagePrintFormat.SelectedItem as ComboBoxItem).Content.ToString() == Strings.StrResources.StrPagePrintFormat6)
                    {
                        if (_comboBoxPageFormatEdit.Text.Length == 0)
                        {
                            _buttonOK.IsEnabled = false;
                            // The early return keeps OK disabled even if the text section would
                            // pass.
                            return;
                        }
                    }
                }
                if (_headerFooterProperties.Text.IsEnable == true)
                {
                    if ((bool)_radioChar.IsChecked)
                    {
                        if (_textBoxCharFormatEdit.Text.Length == 0)
                        {
                            _buttonOK.IsEnabled = false;
                            return;
                        }
                    }
                }
                _buttonOK.IsEnabled = true;
            }
        }

        /// <summary>
        /// 印刷形式サンプル 更新
        /// </summary>
        private void UpdatePrintSample()
        {
            // The sample is drawn only when page printing is enabled and the controls it reads
            // exist. When page printing is disabled, the last sample text stays as it was.
            if (_textBlockPrintSample != null && _comboBoxPagePrintFormat != null && _comboBoxPageFormatEdit != null &&
                _radioPageRangeAll != null && _textBoxStartPage != null &&
                _checkBoxTotalPage != null && _textBoxTotalPage != null
                )
            {
                if (_headerFooterProperties.PageNumber.IsEnable)
                {
                    string printFormat = null;
                    if ((_comboBoxPagePrintFormat.SelectedItem as ComboBoxItem).Content.ToString() == Strings.StrResources.StrPagePrintFormat6)
                    {
                        // A custom format is used as typed, so any %p and %P the user writes
                        // become the current page and the total page count below.
                        printFormat = _comboBoxPageFormatEdit.Text;
                    }
                    else
                    {
                        if ((_comboBoxPagePrintFormat.SelectedItem as ComboBoxItem).Content.ToString() == Strings.StrResources.StrPagePrintFormat1)
                        {
                            // For a fixed format, only the part of the item label before its first
                            // comma is used as the sample pattern.
                            printFormat = Strings.StrResources.StrPagePrintFormat1.Substring(0, Strings.StrResources.StrPagePrintFormat1.IndexOf(","));
                        }
                        else if ((_comboBoxPagePrintFormat.SelectedItem as ComboBoxItem).Content.ToString() == Strings.StrResources.StrPagePrintFormat2)
                        {
                            printFormat = Strings.StrResources.StrPagePrintFormat2.Substring(0, Strings.StrResources.StrPagePrintFormat2.IndexOf(","));
                        }
                        else if ((_comboBoxPagePrintFormat.SelectedItem as ComboBoxItem).Content.ToString() == Strings.StrResources.StrPagePrintFormat3)
                        {
                            printFormat = Strings.StrResources.StrPagePrintFormat3.Substring(0, Strings.StrResources.StrPagePrintFormat3.IndexOf(","));
                        }
                        else if ((_comboBoxPagePrintFormat.SelectedItem as ComboBoxItem).Content.ToString() == Strings.StrResources.StrPagePrintFormat4)
                        {
                            printFormat = Strings.StrResources.StrPagePrintFormat4.Substring(0, Strings.StrResources.StrPagePrintFormat4.IndexOf(","));
                        }
                        else if ((_comboBoxPagePrintFormat.SelectedItem as ComboBoxItem).Content.ToString() == Strings.StrResources.StrPagePrintFormat5)
                        {
                            printFormat = Strings.StrResources.StrPagePrintFormat5.Substring(0, Strings.StrResources.StrPagePrintFormat5.IndexOf(","));
                        }
                        // This turns the label's example digits into placeholders. For example, a
                        // label part "1 / 5" becomes "%p / %P". Every "1" and "5" in the part is
                        // replaced.
                        printFormat = printFormat.Replace("1", "%p");
                        printFormat = printFormat.Replace("5", "%P");
                    }

                    string currentPage = null;
                    string totalPage = null;
                    // The sample's current page is always the start page as typed.
                    currentPage = _textBoxStartPage.Text;
                    if ((bool)_checkBoxTotalPage.IsChecked)
                    {
                        // When a total is given explicitly, it is used, or TotalPages if the box
                        // is empty.
                        totalPage = _textBoxTotalPage.Text == "" ? _totalPages.ToString() : _textBoxTotalPage.Text;
                    }
                    else {
                        int minPage;
                        int maxPage;
                        int startPage;
                        // Without an explicit total, the total is derived from the printed range
                        // and the starting number. An empty range end means TotalPages, and an
                        // empty start means 1.
                        if ((bool)_radioPageRangeAll.IsChecked)
                        {
                            minPage = 1;
                            maxPage = (int)_totalPages;
                        }
                        else
                        {
                            minPage = _textBoxPageRangeMin.Text == "" ? 1 : int.Parse(_textBoxPageRangeMin.Text);
                            maxPage = _textBoxPageRangeMax.Text == "" ? (int)_totalPages : int.Parse(_textBoxPageRangeMax.Text);
                        }
                        startPage = _textBoxStartPage.Text == "" ? 1 : int.Parse(_textBoxStartPage.Text);
                        // This is the number of pages in the range, shifted by the start page. For
                        // example, range 3–10 with start page 5 gives (10−3+1)+(5−1) = 8+4 = 12,
                        // so the sample reads as page 5 of 12.
                        totalPage = ((maxPage - minPage + 1) + (startPage - 1)).ToString();
                    }

                    // Substitution runs after the format is chosen, so custom and fixed formats
                    // share the same placeholders.
                    printFormat = printFormat.Replace("%p", currentPage);
                    printFormat = printFormat.Replace("%P", totalPage);
                    _textBlockPrintSample.Text = printFormat;
                }
            }
        }

        /// <summary>
        /// イベント ハンドラ : 読み込みイベント
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Logger.Debug("---OnLoaded()-IN---");
            // Initialize runs here rather than in the constructor, because the caller assigns the
            // settings and the page count after construction and before the window loads.
            Initialize();
            Logger.Debug("---OnLoaded()-OUT---");
        }

        /// <summary>
        /// ヘルプ ボタンイベント
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">ボタンイベント引数</param>
        private void OnClickHelp(object sender, RoutedEventArgs e)
        {
            // If the help file does not exist, nothing happens and no message is shown.
            if (File.Exists(_helpFilePath))
            {
                Process.Start(_helpFilePath);
            }
        }

        /// <summary>
        /// ヘルプ キーインプット イベント
        /// </summary>
        /// <param name="sender">ヘルプ ハンドラ</param>
        /// <param name="e">イベント引数</param>
        private void OnHelpF1Key(object source, ExecutedRoutedEventArgs e)
        {
            // ヘルプ ボタンイベント
            OnClickHelp(null, null);
            // Both arguments are passed as null. OnClickHelp ignores them.
            return;
        }

        /// <summary>
        /// OK ボタンイベント
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">ボタンイベント引数</param>
        private void OnClickOK(object sender, RoutedEventArgs e)
        {
            // Empty range boxes fall back the same way UpdatePrintSample does: 1 for the start and
            // TotalPages for the end.
            int minPage = _textBoxPageRangeMin.Text == "" ? 1 : int.Parse(_textBoxPageRangeMin.Text);
            int maxPage = _textBoxPageRangeMax.Text == "" ? (int)_totalPages : int.Parse(_textBoxPageRangeMax.Text);
            // The order check applies only while the range inputs are enabled. For example, start
            // 7 and end 3 shows the error and leaves the dialog open. With "all pages" selected,
            // the boxes are ignored.
            if (_textBoxPageRangeMin.IsEnabled == true && minPage > maxPage)
            {
                MsgBox.Show(this, Strings.StrResources.StrPageRangeError, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The settings are rebuilt only after validation passes, so a rejected OK leaves the
            // stored settings unchanged.
            _headerFooterProperties = GetHeaderFooterProperties();

            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// キャンセル ボタンイベント
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">ボタンイベント引数</param>
        private void OnClickCancel(object sender, RoutedEventArgs e)
        {
            try
            {
                // In WPF, setting DialogResult throws when the window was not opened with
                // ShowDialog. The finally block still closes the window in that case.
                this.DialogResult = false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] 印刷形式
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnSelectionPagePrintFormat(object sender, SelectionChangedEventArgs e)
        {
            // Changing the format affects which controls are enabled and the sample text.
            this.UpdatePagePrintControl();
            this.UpdatePagePrintControl();
            this.UpdatePrintSample();
        }

        /// <summary>
        /// テキストボックスの最大長制限実装を追加 ファイル名入力
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnLoadedEditableComboBox(object sender, RoutedEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            if (combo != null && combo.Tag != null)
            {
                // An editable ComboBox edits its text through the template part named
                // PART_EditableTextBox. That part exists only once the template is applied, which
                // is why this runs on Loaded.
                TextBox editBox = combo.Template.FindName("PART_EditableTextBox", combo) as TextBox;
                if (editBox != null)
                {
                    int maxLength;
                    // The Tag holds the maximum length. If it does not parse as an integer, no
                    // limit is set and the text-changed hook is not attached either.
                    if (int.TryParse(combo.Tag.ToString(), out maxLength))
                    {
                        editBox.MaxLength = maxLength;
                        // This hook makes typing in the combo's edit part refresh the controls,
                        // the sample and OK on each keystroke.
                        editBox.TextChanged += new TextChangedEventHandler(OnTextChangedPageFormatEdit);
                    }
                }
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] ページ番号書式編集
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnTextChangedPageFormatEdit(object sender, TextChangedEventArgs e)
        {
            // The order matters: the controls and error icon are updated first, then the sample
            // that uses the new text, then OK.
            this.UpdatePagePrintControl();
            this.UpdatePrintSample();
            UpdateOkButton();
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] ページ番号書式編集
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnSelectionPageFormatEdit(object sender, SelectionChangedEventArgs e)
        {
            // Picking an item from the format combo's drop-down goes through the same three
            // updates as typing in it.
            this.UpdatePagePrintControl();
            this.UpdatePrintSample();
            UpdateOkButton();
        }

        /// <summary>
        /// [ページ印刷] ページラジオボタン チェック設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnCheckedPageRangeRadio(object sender, RoutedEventArgs e)
        {
            // Switching between all pages and a range changes which inputs are enabled and how the
            // sample computes the total.
            UpdatePagePrintControl();
            UpdatePrintSample();
        }

        /// <summary>
        /// イベント ハンドラ : [文字印刷] 指定文字ラジオボタン チェック設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnCheckedCharRadio(object sender, RoutedEventArgs e)
        {
            // The sample does not depend on the text section, so only the control states are
            // refreshed here.
            UpdateCharPrintControl();
        }

        /// <summary>
        /// イベント ハンドラ : [文字印刷] 文字印刷形式変更
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnTextChangedCharFormatEdit(object sender, TextChangedEventArgs e)
        {
            // The OK button is refreshed after the icon, so the two agree about an empty custom
            // text.
            this.UpdateCharPrintControl();
            UpdateOkButton();
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] ページ範囲始点スピンボックスアップ ダウンクリック設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnPageRangeMinRepeatUpDown(object sender, RoutedEventArgs e)
        {
            // An empty box is reset to 1 instead of being stepped. Otherwise the button's Tag
            // gives a signed step that is added to the slider.
            if (string.IsNullOrEmpty(_textBoxPageRangeMin.Text))
            {
                _textBoxPageRangeMin.Text = "1";
                _sliderPageRangeMin.Value = 1;
            }
            else
            {
                // The slider's own Minimum and Maximum keep the value in its range. For example,
                // value 5 with a Tag of -1 gives 4, and writing "4" back raises
                // OnTextChangedPageRangeMin, which refreshes the sample.
                _sliderPageRangeMin.Value += Convert.ToInt32((sender as RepeatButton).Tag);
                _textBoxPageRangeMin.Text = _sliderPageRangeMin.Value.ToString();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] ページ範囲始点スピンボックスアップ ダウンキー入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnPageRangeMinUpDownKey(object source, ExecutedRoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxPageRangeMin.Text))
            {
                _textBoxPageRangeMin.Text = "1";
                _sliderPageRangeMin.Value = 1;
            }
            else
            {
                // Same as the spin buttons, except the step comes from the key binding's
                // CommandParameter.
                _sliderPageRangeMin.Value += Convert.ToInt32(e.Parameter);
                _textBoxPageRangeMin.Text = _sliderPageRangeMin.Value.ToString();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] ページ範囲始点テキストボックス入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnTextChangedPageRangeMin(object sender, TextChangedEventArgs e)
        {
            // If the slider does not exist yet, the box text is left unvalidated and the sample is
            // not refreshed.
            if (_sliderPageRangeMin != null) // スライダー初期化前のTextBox初期化の場合があるので評価する
            {
                if (_textBoxPageRangeMin.Text == "")
                {
                    // An empty box moves the slider to 1 but stays empty, and later code reads an
                    // empty box as range start 1.
                    _sliderPageRangeMin.Value = 1;
                }
                else
                {
                    int _currentPageNum;
                    bool _isValid = int.TryParse(this._textBoxPageRangeMin.Text, out _currentPageNum);
                    // Only integers from 1 to 9999 are accepted. Anything else keeps the slider's
                    // previous value, and the next line puts that value back into the box. For
                    // example, "007" is rewritten as "7", and "12345" reverts to the old number.
                    _sliderPageRangeMin.Value = _isValid && _currentPageNum > 0 && _currentPageNum <= 9999 ? _currentPageNum : _sliderPageRangeMin.Value;
                    _textBoxPageRangeMin.Text = string.Format("{0}", _sliderPageRangeMin.Value);
                }
                UpdatePrintSample();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] ページ範囲終点スピンボックスアップ ダウンクリック設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnPageRangeMaxRepeatUpDown(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxPageRangeMax.Text))
            {
                // An empty end box is reset to 1 instead of being stepped.
                _textBoxPageRangeMax.Text = "1";
                _sliderPageRangeMax.Value = 1;
            }
            else
            {
                // The end slider is stepped by the button's Tag and the result is written back to
                // the box, which triggers OnTextChangedPageRangeMax.
                _sliderPageRangeMax.Value += Convert.ToInt32((sender as RepeatButton).Tag);
                _textBoxPageRangeMax.Text = _sliderPageRangeMax.Value.ToString();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] ページ範囲終点スピンボックスアップ ダウンキー入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnPageRangeMaxUpDownKey(object source, ExecutedRoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxPageRangeMax.Text))
            {
                _textBoxPageRangeMax.Text = "1";
                _sliderPageRangeMax.Value = 1;
            }
            else
            {
                // Same as the end spin buttons, except the step comes from the key binding's
                // CommandParameter.
                _sliderPageRangeMax.Value += Convert.ToInt32(e.Parameter);
                _textBoxPageRangeMax.Text = _sliderPageRangeMax.Value.ToString();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] ページ範囲終点テキストボックス入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnTextChangedPageRangeMax(object sender, TextChangedEventArgs e)
        {
            if (_sliderPageRangeMax != null) // スライダー初期化前のTextBox初期化の場合があるので評価する
            {
                if (_textBoxPageRangeMax.Text == "")
                {
                    // An empty end box moves the slider to 1 but keeps the text empty, which later
                    // code reads as TotalPages.
                    _sliderPageRangeMax.Value = 1;
                }
                else
                {
                    int _currentPageNum;
                    bool _isValid = int.TryParse(this._textBoxPageRangeMax.Text, out _currentPageNum);
                    // Same rule as the range start: integers from 1 to 9999 are accepted, anything
                    // else reverts to the slider's value, and the box is rewritten in normalized
                    // form.
                    _sliderPageRangeMax.Value = _isValid && _currentPageNum > 0 && _currentPageNum <= 9999 ? _currentPageNum : _sliderPageRangeMax.Value;
                    _textBoxPageRangeMax.Text = string.Format("{0}", _sliderPageRangeMax.Value);
                }
                UpdatePrintSample();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] 文字開始ページ数スピンボックスアップ ダウンクリック設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnStartPageRepeatUpDown(object sender, RoutedEventArgs e)
        {
            // テキストボックスは双方向バインディングのため省略
            _sliderStartPage.Value += Convert.ToInt32((sender as RepeatButton).Tag);
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] 文字開始ページ数スピンボックスアップ ダウンキー入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnStartPageUpDownKey(object source, ExecutedRoutedEventArgs e)
        {
            // テキストボックスは双方向バインディングのため省略
            _sliderStartPage.Value += Convert.ToInt32(e.Parameter);
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] 文字開始ページ数テキストボックス入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnTextChangedStartPage(object sender, TextChangedEventArgs e)
        {
            // This handler validates only while the box is enabled. While page printing is
            // disabled, its text is left as is.
            if (_textBoxStartPage.IsEnabled == true)
            {
                if (string.IsNullOrEmpty(_textBoxStartPage.Text))
                {
                    // Unlike the range boxes, an emptied start-page box is refilled with "1". This
                    // keeps int.Parse in GetHeaderFooterProperties and the sample from seeing
                    // empty text.
                    _textBoxStartPage.Text = "1";
                    _sliderStartPage.Value = 1;
                }
                else
                {
                    int _currentPageNum;
                    bool _isValid = int.TryParse(this._textBoxStartPage.Text, out _currentPageNum);
                    // Accepts integers from 1 to 9999. Any other input falls back to the slider's
                    // value and is written back in normalized form.
                    _sliderStartPage.Value = _isValid && _currentPageNum > 0 && _currentPageNum <= 9999 ? _currentPageNum : _sliderStartPage.Value;
                    _textBoxStartPage.Text = string.Format("{0}", _sliderStartPage.Value);
                }
                UpdatePrintSample();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] 総ページ数クリック設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnClickTotalPage(object sender, RoutedEventArgs e)
        {
            // Ticking or unticking the total-page box changes which inputs are enabled and
            // switches the sample between an explicit and a derived total.
            UpdatePagePrintControl();
            UpdatePrintSample();
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] 総ページ数スピンボックスアップ ダウンクリック設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnTotalPageRepeatUpDown(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxTotalPage.Text))
            {
                // An empty total box is reset to 1 instead of being stepped.
                _textBoxTotalPage.Text = "1";
                _sliderTotalPage.Value = 1;
            }
            else
            {
                // The total slider is stepped by the button's Tag and the new value is written
                // back, which triggers OnTextChangedTotalPage.
                _sliderTotalPage.Value += Convert.ToInt32((sender as RepeatButton).Tag);
                _textBoxTotalPage.Text = _sliderTotalPage.Value.ToString();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] 総ページ数スピンボックスアップ ダウンキー入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnTotalPageUpDownKey(object source, ExecutedRoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxTotalPage.Text))
            {
                _textBoxTotalPage.Text = "1";
                _sliderTotalPage.Value = 1;
            }
            else
            {
                // Same as the total-page spin buttons, except the step comes from the key
                // binding's CommandParameter.
                _sliderTotalPage.Value += Convert.ToInt32(e.Parameter);
                _textBoxTotalPage.Text = _sliderTotalPage.Value.ToString();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [ページ印刷] 総ページテキストボックス入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnTextChangedTotalPage(object sender, TextChangedEventArgs e)
        {
            if (_sliderTotalPage != null) // スライダー初期化前のTextBox初期化の場合があるので評価する
            {
                if (_textBoxTotalPage.Text == "")
                {
                    // An empty total box moves the slider to 1 and stays empty, and
                    // UpdatePrintSample then uses TotalPages.
                    _sliderTotalPage.Value = 1;
                }
                else
                {
                    int _currentPageNum;
                    bool _isValid = int.TryParse(_textBoxTotalPage.Text, out _currentPageNum);
                    // Accepts integers from 1 to 9999. Any other input reverts to the slider's
                    // value, and the box is normalized before the sample is refreshed.
                    _sliderTotalPage.Value = _isValid && _currentPageNum > 0 && _currentPageNum <= 9999 ? _currentPageNum : _sliderTotalPage.Value;
                    _textBoxTotalPage.Text = string.Format("{0}", _sliderTotalPage.Value);
                }
                UpdatePrintSample();
            }
        }

        /// <summary>
        /// イベント ハンドラ : [文字印刷] 文字サイズスピンボックスアップ ダウンクリック設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnSizeRepeatUpDown(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxSize.Text))
            {
                // 8 is the size used for an empty box, and it is also the lower limit that
                // OnSizeLostFocus enforces.
                _textBoxSize.Text = "8";
                _sliderSize.Value = 8;
            }
            else
            {
                // Only the slider is stepped here, and the text box is not written by this
                // handler.
                _sliderSize.Value += Convert.ToInt32((sender as RepeatButton).Tag);
            }
        }

        /// <summary>
        /// イベント ハンドラ : [文字印刷] 文字サイズスピンボックスアップ ダウンキー入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnSizeUpDownKey(object source, ExecutedRoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxSize.Text))
            {
                _textBoxSize.Text = "8";
                _sliderSize.Value = 8;
            }
            else
            {
                // Same as the size spin buttons, except the step comes from the key binding's
                // CommandParameter.
                _sliderSize.Value += Convert.ToInt32(e.Parameter);
            }
        }

        /// <summary>
        /// イベント ハンドラ : [文字印刷] 文字サイズテキストボックス初期値設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnSizeLostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxSize.Text))
            {
                _textBoxSize.Text = "8";
                _sliderSize.Value = 8;
            }
            else
            {
                int size;
                if (!int.TryParse(_textBoxSize.Text, out size))
                {
                    // Non-integer text is replaced by the slider's current value, and the slider
                    // is left as it is.
                    _textBoxSize.Text = string.Format("{0}", _sliderSize.Value);
                }
                else if (size < 8)
                {
                    // Sizes are clamped to 8–72 when focus leaves the box. For example, 5 becomes
                    // 8 and 100 becomes 72. A value inside the range is left in the box unchanged.
                    _textBoxSize.Text = "8";
                    _sliderSize.Value = 8;
                }
                else if (size > 72)
                {
                    _textBoxSize.Text = "72";
                    _sliderSize.Value = 72;
                }
            }
        }

        /// <summary>
        /// イベント ハンドラ : [文字印刷] 余白（位置）スピンボックスアップ ダウンクリック設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnPositionRepeatUpDown(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxPosition.Text))
            {
                // 6 is the margin used for an empty box, and it is also the lower limit that
                // OnPositionLostFocus enforces.
                _textBoxPosition.Text = "6";
                _sliderPosition.Value = 6;
            }
            else
            {
                // Only the margin slider is stepped, using the button's Tag. The text box is not
                // written here.
                _sliderPosition.Value += Convert.ToInt32((sender as RepeatButton).Tag);
            }
        }

        /// <summary>
        /// イベント ハンドラ : [文字印刷] 余白（位置）スピンボックスアップ ダウンキー入力設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnPositionUpDownKey(object source, ExecutedRoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxPosition.Text))
            {
                _textBoxPosition.Text = "6";
                _sliderPosition.Value = 6;
            }
            else
            {
                // Same as the margin spin buttons, except the step comes from the key binding's
                // CommandParameter.
                _sliderPosition.Value += Convert.ToInt32(e.Parameter);
            }
        }

        /// <summary>
        /// イベント ハンドラ : [文字印刷] 余白（位置）テキストボックス初期値設定
        /// </summary>
        /// <param name="sender">発行者</param>
        /// <param name="e">引数</param>
        private void OnPositionLostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_textBoxPosition.Text))
            {
                _textBoxPosition.Text = "6";
                _sliderPosition.Value = 6;
            }
            else
            {
                int position;
                if (!int.TryParse(_textBoxPosition.Text, out position))
                {
                    // Non-integer margin text is replaced by the slider's current value.
                    _textBoxPosition.Text = string.Format("{0}", _sliderPosition.Value);
                }
                else if (position < 6)
                {
                    // Margins are clamped to 6–40 when focus leaves the box. For example, 2
                    // becomes 6 and 50 becomes 40. An in-range value is left as typed.
                    _textBoxPosition.Text = "6";
                    _sliderPosition.Value = 6;
                }
                else if (position > 40)
                {
                    _textBoxPosition.Text = "40";
                    _sliderPosition.Value = 40;
                }
            }
        }

    }
}
