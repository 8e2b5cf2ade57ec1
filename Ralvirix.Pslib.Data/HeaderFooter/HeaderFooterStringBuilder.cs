/*
 * Turns the header and footer settings held in a HeaderFooterProperties into the text and
 * placement for each of six page positions. Each Get…String method for a position calls a
 * combining helper. The helper gathers the enabled page number, text and date parts whose Position
 * matches, joining them with single spaces in a fixed order that differs between the left
 * positions and the others. The Get…Position methods and GetThickness then measure that string
 * with WPF FormattedText in the configured font and return its top-left offset in pixels. Font
 * size is converted from points and the margin from millimetres before use, so callers pass page
 * sizes in the same 96-per-inch pixels.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Ralvirix.Pslib.Data.HeaderFooter
{
    /// <summary>
    /// 文字列を生成します。
    /// ヘッダ&フッタの設定を管理します。
    /// このクラスを継承して新規にヘッダフッタ文字列の生成をおこなうことができます。
    /// </summary>
    public class HeaderFooterStringBuilder
    {
        /// <summary>
        /// Read by every getter and builder method. The constructor stores the reference it is
        /// given, so later changes to those settings show up in the next generated string or
        /// position.
        /// </summary>
        private HeaderFooterProperties _headerFooterProperties = null;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="headerFooterProperties"></param>
        public HeaderFooterStringBuilder(HeaderFooterProperties headerFooterProperties)
        {
            this._headerFooterProperties = headerFooterProperties;
        }
        /// <summary>
        /// ページ番号機能の設定を管理します。
        /// </summary>
        public PageNumber PageNumber
        {
            // PageNumber, Date and Text are classes, so these getters return the same instances
            // held in the settings object.
            get { return _headerFooterProperties.PageNumber; }
        }
        /// <summary>
        /// 日付機能の設定を管理します。
        /// </summary>
        public Date Date
        {
            get { return _headerFooterProperties.Date; }
        }
        /// <summary>
        /// テキスト機能の設定を管理します。
        /// </summary>
        public Text Text
        {
            get { return _headerFooterProperties.Text; }
        }

        /// <summary>
        /// フォント名を取得します
        /// </summary>
        public string FontName
        {
            get { return _headerFooterProperties.FontName; }
        }
        /// <summary>
        /// 文字のサイズを取得します。
        /// 単位はptです。
        /// </summary>
        public double FontSize
        {
            // The stored size is in points and is converted here with ConvertFontSizeForWPF, so 12
            // pt comes back as 12 × 96 / 72 = 16. That is the pixel unit the measuring helpers
            // expect.
            get { return ConvertFontSizeForWPF(_headerFooterProperties.FontSize); }
        }
        /// <summary>
        /// 文字とページの端までのマージンを取得します。
        /// 単位はmmです。
        /// </summary>
        public double Margin
        {
            // Still in millimetres; GetMarginPixel converts it to pixels for layout.
            get { return _headerFooterProperties.Margin; }
        }
        /// <summary>
        /// 日付情報を取得します
        /// </summary>
        public DateTime DateTime
        {
            // GetDateString formats this value. It is marked XmlIgnore, so it is not part of XML
            // serialization and holds whatever the caller last assigned.
            get { return _headerFooterProperties.Date.DateTime; }
        }
        /// <summary>
        /// 左上にくる文字列を生成して返します。
        /// </summary>
        /// <param name="page">文字列生成しているページ番号</param>
        /// <param name="totalPage">全部のページ数</param>
        /// <returns>生成された文字列</returns>
        public string GetTopLeftString(int page, int totalPage)
        {
            // Both left positions put the page number first, while the other four positions put it
            // last.
            return CombineStringsForLeft(page, totalPage, Position.TopLeft);
        }
        /// <summary>
        /// 中央にくる文字列を生成して返します。
        /// </summary>
        /// <param name="page">文字列生成しているページ番号</param>
        /// <param name="totalPage">全部のページ数</param>
        /// <returns>生成された文字列</returns>
        public string GetTopCenterString(int page, int totalPage)
        {
            // Center and right positions share one ordering: text, then date, then page number.
            return CombineStringsForCenterOrRight(page, totalPage, Position.TopCenter);
        }
        /// <summary>
        /// 右にくる文字列を生成して返します。
        /// </summary>
        /// <param name="page">文字列生成しているページ番号</param>
        /// <param name="totalPage">全部のページ数</param>
        /// <returns>生成された文字列</returns>
        public string GetTopRightString(int page, int totalPage)
        {
            return CombineStringsForCenterOrRight(page, totalPage, Position.TopRight);
        }
        /// <summary>
        /// 左下にくる文字列を生成して返します。
        /// </summary>
        /// <param name="page">文字列生成しているページ番号</param>
        /// <param name="totalPage">全部のページ数</param>
        /// <returns>生成された文字列</returns>
        public string GetBottomLeftString(int page, int totalPage)
        {
            return CombineStringsForLeft(page, totalPage, Position.BottomLeft);
        }
        /// <summary>
        /// 中央にくる文字列を生成して返します。
        /// </summary>
        /// <param name="page">文字列生成しているページ番号</param>
        /// <param name="totalPage">全部のページ数</param>
        /// <returns>生成された文字列</returns>
        public string GetBottomCenterString(int page, int totalPage)
        {
            return CombineStringsForCenterOrRight(page, totalPage, Position.BottomCenter);
        }
        /// <summary>
        /// 右にくる文字列を生成して返します。
        /// </summary>
        /// <param name="page">文字列生成しているページ番号</param>
        /// <param name="totalPage">全部のページ数</param>
        /// <returns>生成された文字列</returns>
        public string GetBottomRightString(int page, int totalPage)
        {
            return CombineStringsForCenterOrRight(page, totalPage, Position.BottomRight);
        }

        /// <summary>
        /// フォーマットに従ったページ番号の文字列を生成して返します。
        /// </summary>
        /// <param name="page">文字列生成しているページ番号</param>
        /// <param name="totalPage">全部のページ数</param>
        /// <returns>生成された文字列</returns>
        public string GetPageNumberString(int page, int? totalPage = null)
        {
            // For page 3, OnlyNumber gives "3" and PageNumber gives "Page 3".
            // OnlyNumberWithTotalPage with a total of 10 gives "3/10".
            switch (this.PageNumber.PageFormat)
            {
                case PageFormat.OnlyNumber:
                    return page.ToString();
                case PageFormat.JapanesePageNumber:
                    return string.Format(PAGE_JAPANESE_PAGE_NUMBER, page.ToString());
                case PageFormat.PageNumber:
                    return string.Format(PAGE_PAGE_NUMBER, page.ToString());
                case PageFormat.OnlyNumberWithTotalPage:
                    // A null total falls back to the same format without the total instead of
                    // printing an empty slot; the case is only logged at debug level.
                    if (totalPage == null)
                    {
                        Util.Logger.Debug("Total page is null although page format is OnlyNumberWithTotalPage.");
                        return page.ToString();
                    }
                    return string.Format(PAGE_ONLY_NUMBER_WITH_TOTAL_PAGE, page.ToString(), totalPage.ToString());
                case PageFormat.JapanesePageNumberWithTotalPage:
                    // Same fallback as above, this time to the Japanese page format without the
                    // total.
                    if (totalPage == null)
                    {
                        Util.Logger.Debug("Total page is null although page format is JapanesePageNumberWithTotalPage.");
                        return string.Format(PAGE_JAPANESE_PAGE_NUMBER, page.ToString());
                    }
                    return string.Format(PAGE_JAPANESE_PAGE_NUMBER_WITH_TOTAL_PAGE, page.ToString(), totalPage.ToString());
                case PageFormat.Custom:
                    string customFormat = PageNumber.CustomFormat;
                    // Replace is ordinal and case-sensitive, so every %p is replaced while %P
                    // survives this step. For example, "%p of %P" with page 3 and total 10 becomes
                    // "3 of %P" here and "3 of 10" after the next replacement.
                    string result = customFormat.Replace(PAGE_FOMATTER, page.ToString());
                    // Without a total, any %P markers stay in the output exactly as typed.
                    if (totalPage == null)
                    {
                        return result;
                    }
                    return result.Replace(TOTAL_PAGE_FOMATTER, totalPage.ToString());
                default:
                    // An unrecognised format yields an empty string. The combining helpers then
                    // add no separator after it, because they check for a non-empty result first.
                    return EMPTY_STRING;
            }
        }
        /// <summary>
        /// フォーマットに従った日付の文字列を生成して返します。
        /// </summary>
        /// <returns>生成された文字列</returns>
        public string GetDateString()
        {
            DateFormat format = Date.DateFormat;

            // Numbers are inserted without padding, so a month of 3 and a minute of 5 print as 3
            // and 5 rather than 03 and 05.
            switch (format)
            {
                case DateFormat.YYYYMMDD_SlashFormat:
                    return string.Format(
                        DATE_YYYYMMDD_SLASH_FORMAT,
                        DateTime.Year,
                        DateTime.Month,
                        DateTime.Day);
                case DateFormat.YYYYMMDD_JapaneseFormat:
                    return string.Format(
                        DATE_YYYYMMDD_JAPANESE_FORMAT,
                        DateTime.Year,
                        DateTime.Month,
                        DateTime.Day);
                case DateFormat.YYYYMMDDhhmm_SlashFormat:
                    return string.Format(
                        DATE_YYYYMMDDhhmm_SLASH_FORMAT,
                        DateTime.Year,
                        DateTime.Month,
                        DateTime.Day,
                        DateTime.Hour,
                        DateTime.Minute);
                case DateFormat.YYYYMMDDhhmm_JapaneseFormat:
                    return string.Format(
                        DATE_YYYYMMDDhhmm_JAPANESE_FORMAT,
                        DateTime.Year,
                        DateTime.Month,
                        DateTime.Day,
                        DateTime.Hour,
                        DateTime.Minute);
                default:
                    return EMPTY_STRING;
            }
        }
        /// <summary>
        /// フォーマットに従ったテキストの文字列を生成して返します。
        /// </summary>
        /// <returns>生成された文字列</returns>
        public string GetTextString()
        {
            // FileName returns DocumentName, which is XmlIgnore and so comes only from what the
            // caller assigned. Either branch can return null, which the string concatenation in
            // the combining helpers treats as empty.
            switch (Text.TextFormat)
            {
                case TextFormat.FileName:
                    return Text.DocumentName;
                case TextFormat.Custom:
                    return Text.CustomText;
                default:
                    return EMPTY_STRING;
            }
        }
        /// <summary>
        /// ページ番号の挿入位置を取得する。
        /// </summary>
        /// <param name="pageWidth">ページ幅</param>
        /// <param name="pageHeight">ページ高さ</param>
        /// <param name="pageNumberString">ページ番号文字列</param>
        /// <returns>挿入位置</returns>
        public Thickness GetPageNumberPosition(double pageWidth, double pageHeight, string pageNumberString)
        {
            // Each of the three position getters only supplies its feature's Position to
            // GetThickness. The string passed in should be the one that will be drawn, because its
            // measured size decides the offset.
            return GetThickness(pageWidth, pageHeight, PageNumber.Position, pageNumberString);
        }
        /// <summary>
        /// 日付の挿入位置を取得する
        /// </summary>
        /// <param name="pageWidth">ページ幅</param>
        /// <param name="pageHeight">ページ高さ</param>
        /// <param name="dateString">日付文字列</param>
        /// <returns>挿入位置</returns>
        public Thickness GetDatePosition(double pageWidth, double pageHeight, string dateString)
        {
            return GetThickness(pageWidth, pageHeight, Date.Position, dateString);
        }
        /// <summary>
        /// テキストの挿入位置を取得する
        /// </summary>
        /// <param name="pageWidth">ページ幅</param>
        /// <param name="pageHeight">ページ高さ</param>
        /// <param name="textString">テキスト文字列</param>
        /// <returns>挿入位置</returns>
        public Thickness GetTextPosition(double pageWidth, double pageHeight, string textString)
        {
            return GetThickness(pageWidth, pageHeight, Text.Position, textString);
        }

        /// <summary>
        /// 指定された位置の挿入位置を取得する。
        /// </summary>
        /// <param name="pageWidth">ページ幅</param>
        /// <param name="pageHeight">ページ高さ</param>
        /// <param name="position">位置情報</param>
        /// <param name="headerFooterString">ヘッダフッタ文字列</param>
        /// <returns>挿入位置</returns>
        public Thickness GetThickness(double pageWidth, double pageHeight, Position position, string headerFooterString)
        {
            // ヘッダ&フッタの設定されているマージン
            double margin = GetMarginPixel();

            // Only Left and Top are set, with Right and Bottom left at 0. The Thickness therefore
            // works as an offset of the string's top-left corner from the page's top-left corner.
            switch (position)
            {
                case Position.TopLeft:
                    return new Thickness(margin,
                        margin, 0, 0);
                // Centered strings ignore the margin horizontally. For a page 794 wide and a
                // string 60 wide, the left offset is 794/2 − 60/2 = 367.
                case Position.TopCenter:
                    double topCenterPos = GetCenterHorizontalAlignedPosition(
                        pageWidth,
                        headerFooterString,
                        FontName,
                        FontSize);
                    return new Thickness(topCenterPos,
                        margin, 0, 0);
                // The right edge of the text ends up margin pixels from the page's right edge:
                // page width minus measured width, then minus the margin.
                case Position.TopRight:
                    double topRightPos = GetRightAlignedPosition(pageWidth, headerFooterString, FontName, FontSize);
                    return new Thickness(topRightPos - margin, margin, 0, 0);
                // Bottom positions subtract the measured text height and then the margin from the
                // page height, so the text's bottom sits margin pixels above the lower edge.
                case Position.BottomLeft:
                    double topLeftPos = GetBottomAlignedPosition(pageHeight, headerFooterString, FontName, FontSize);
                    return new Thickness(margin, topLeftPos - margin, 0, 0);
                case Position.BottomCenter:
                    double centerPosition = GetCenterHorizontalAlignedPosition(
                        pageWidth,
                        headerFooterString,
                        FontName,
                        FontSize);
                    double bottomPosition = GetBottomAlignedPosition(
                        pageHeight,
                        headerFooterString,
                        FontName,
                        FontSize);
                    return new Thickness(centerPosition, bottomPosition - margin, 0, 0);
                // Example with a 10 mm margin (about 37.8 px), a 794 × 1123 page and a 60 × 16
                // string: left = 794 − 60 − 37.8 = 696.2, top = 1123 − 16 − 37.8 = 1069.2.
                case Position.BottomRight:
                    double rightPos = GetRightAlignedPosition(pageWidth, headerFooterString, FontName, FontSize);
                    double bottomRightPos = GetBottomAlignedPosition(pageHeight, headerFooterString, FontName, FontSize);
                    return new Thickness(rightPos - margin, bottomRightPos - margin, 0, 0);
                // Any other Position value is placed as TopLeft.
                default:
                    return new Thickness(margin, margin, 0, 0);
            }
        }

        /// <summary>
        /// 左に配置される文字列を、システムで決められた順番に組合せる。
        /// </summary>
        /// <param name="page">現在ページ数</param>
        /// <param name="totalPage">全ページ数</param>
        /// <param name="position">配置位置</param>
        /// <returns>生成された文字列</returns>
        private string CombineStringsForLeft(int page, int totalPage, Position position)
        {
            // Starts empty and builds in the order page number, text, date. A part is included
            // only when its Position equals the requested one and it is enabled.
            string result = EMPTY_STRING;
            if (PageNumber.Position == position && PageNumber.IsEnable)
            {
                // totalPage is an int here, so GetPageNumberString always receives a value and its
                // null-total fallbacks are never reached through this path.
                result = GetPageNumberString(page, totalPage);
            }
            if (Text.Position == position && Text.IsEnable)
            {
                // A space is added only when something precedes, so the first non-empty part has
                // no leading space. For example, "Page 2" and a text of "Memo" give "Page 2 Memo".
                // A later part that turns out empty still leaves a trailing space.
                if (!string.IsNullOrEmpty(result))
                {
                    result += SPACE_STRING;
                }
                result += GetTextString();
            }
            if (Date.Position == position && Date.IsEnable)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += SPACE_STRING;
                }
                result += GetDateString();
            }

            return result;

        }
        /// <summary>
        /// 中央に配置される文字列を、システムで決められた順番に組合せる。
        /// </summary>
        /// <param name="page">現在ページ数</param>
        /// <param name="totalPage">全ページ数</param>
        /// <param name="position">配置位置</param>
        /// <returns>生成された文字列</returns>
        private string CombineStringsForCenterOrRight(int page, int totalPage, Position position)
        {
            // Same joining rules as the left helper, but in the order text, date, page number, so
            // the page number moves from first to last.
            string result = EMPTY_STRING;
            if (Text.Position == position && Text.IsEnable)
            {
                result = GetTextString();
            }
            if (Date.Position == position && Date.IsEnable)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += SPACE_STRING;
                }
                result += GetDateString();
            }
            if (PageNumber.Position == position && PageNumber.IsEnable)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += SPACE_STRING;
                }
                // With text "Memo" and page number "Page 2" both placed here, the result is "Memo
                // Page 2".
                result += GetPageNumberString(page, totalPage);
            }
            return result;
        }

        /// <summary>
        /// 指定のフォントで指定の文字列が中央寄せで表示される横位置を計算します。
        /// </summary>
        /// <param name="PageWidth">ページの幅[pixel]</param>
        /// <param name="text">文字列</param>
        /// <param name="fontName">フォント名</param>
        /// <param name="fontSize">文字のサイズ[pixel]</param>
        /// <returns>位置[pixel]</returns>
        private double GetCenterHorizontalAlignedPosition(
            double PageWidth,
            string text,
            string fontName,
            double fontSize)
        {
            // 文字のサイズを計算
            Size stringSize = MeasureString(text, fontSize, fontName);
            // ページ幅の半分から文字幅の半分引いた位置
            return PageWidth / 2d - stringSize.Width / 2d;
        }
        /// <summary>
        /// 指定のフォントで指定の文字列が右詰めで表示される横位置を計算します。
        /// </summary>
        /// <param name="PageWidth">ページの幅[pixel]</param>
        /// <param name="text">文字列</param>
        /// <param name="fontName">フォント名</param>
        /// <param name="fontSize">文字のサイズ[pixel]</param>
        /// <returns>位置[pixel]</returns>
        private double GetRightAlignedPosition(
            double PageWidth,
            string text,
            string fontName,
            double fontSize)
        {
            // 文字のサイズを計算
            Size stringSize = MeasureString(text, fontSize, fontName);
            // ページ幅から文字幅を引いた位置
            return PageWidth - stringSize.Width;
        }
        /// <summary>
        /// 指定のフォントで指定の文字列が下寄せで表示される縦位置を計算します。
        /// </summary>
        /// <param name="PageHeight">ページの高さ[pixel]</param>
        /// <param name="text">文字列</param>
        /// <param name="fontName">フォント名</param>
        /// <param name="fontSize">文字のサイズ[pixel]</param>
        /// <returns>位置[pixel]</returns>
        private double GetBottomAlignedPosition(
            double PageHeight,
            string text,
            string fontName,
            double fontSize)
        {
            // 文字のサイズを計算
            Size stringSize = MeasureString(text, fontSize, fontName);
            // ページ高さから文字の高さを引いた位置
            return PageHeight - stringSize.Height;
        }
        /// <summary>
        /// 文字列のサイズを計算します。
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="fontSize">文字のサイズ[pixel]</param>
        /// <param name="typeFace">フォント名</param>
        /// <returns>文字列のサイズ[pixel]</returns>
        private Size MeasureString(string text, double fontSize, string typeFace)
        {
            // Uses the current culture and left-to-right flow. The brush affects only drawing, not
            // size. fontSize arrives already in pixels from the FontSize getter, and the returned
            // width and height are in the same units.
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(typeFace),
                fontSize,
                System.Windows.Media.Brushes.White);

            // The three aligning helpers each call this separately, so BottomCenter and
            // BottomRight measure the same string twice.
            return new Size(formattedText.Width, formattedText.Height);
        }


        /// <summary>
        /// ヘッダ&フッタの文字とページの端までのマージンを取得します。
        /// pixel単位に変換して返します。
        /// </summary>
        public double GetMarginPixel()
        {
            // The margin is stored in millimetres and converted with 96 pixels per inch, so 10 mm
            // becomes 96 × 10 / 25.4 ≈ 37.8 pixels.
            return MilliToPixel(Margin);
        }

        /// <summary>
        /// ミリをpixelに変換します。
        /// </summary>
        /// <param name="milli">ミリ</param>
        /// <returns>pixel</returns>
        private double MilliToPixel(double milli)
        {
            //1 pixel(px) = 1 / 96 in = 25.4 / 96 mm
            return 96 * milli / 25.4;
        }

        /// <summary>
        /// PointをpixelにWPF用の拡大率で変換します。
        /// </summary>
        /// <param name="pt">Point</param>
        /// <returns>pixel</returns>
        public static double ConvertFontSizeForWPF(double pt)
        {
            // A point is 1/72 inch and a WPF unit is 1/96 inch, so 9 pt converts to 12. The method
            // is static and public, so it can be used without a builder instance.
            return pt * 96 / 72;
        }

        // カスタムページ番号フォーマットに置き換える
        // %pは、印刷ジョブに割り当てられた現在ページ番号
        // %Pは、印刷ジョブの総ページ数

        /// <summary> カスタムページフォーマット文字（前方） </summary>
        private static readonly string PAGE_FOMATTER = "%p";

        /// <summary> カスタムページフォーマット文字（後方） </summary>
        private static readonly string TOTAL_PAGE_FOMATTER = "%P";

        /// <summary> ページ番号フォーマット（日本語：PageのみNumberなし） </summary>
        private static readonly string PAGE_JAPANESE_PAGE_NUMBER = "{0}ページ";

        /// <summary> ページ番号フォーマット（英語：Pageのみ） </summary>
        private static readonly string PAGE_PAGE_NUMBER = "Page {0}";

        /// <summary> ページフォーマット（総ページ番号付き／日本語：Pageなし）  </summary>
        private static readonly string PAGE_ONLY_NUMBER_WITH_TOTAL_PAGE = "{0}/{1}";

        /// <summary> ページ番号（日本語：Pageのみ）  </summary>
        private static readonly string PAGE_JAPANESE_PAGE_NUMBER_WITH_TOTAL_PAGE = "{0}/{1}ページ";

        /// <summary> 日付フォーマット（YYYY/MM/DD） </summary>
        private static readonly string DATE_YYYYMMDD_SLASH_FORMAT = "{0}/{1}/{2}";

        /// <summary> 日付フォーマット（YYYY年MM月DD日） </summary>
        private static readonly string DATE_YYYYMMDD_JAPANESE_FORMAT = "{0}年{1}月{2}日";

        /// <summary> 日付フォーマット（YYYY/MM/DD hh:mm） </summary>
        private static readonly string DATE_YYYYMMDDhhmm_SLASH_FORMAT = "{0}/{1}/{2} {3}:{4}";

        /// <summary> 日付フォーマット（YYYY年MM月DD日 hh時mm分） </summary>
        private static readonly string DATE_YYYYMMDDhhmm_JAPANESE_FORMAT = "{0}年{1}月{2}日 {3}時 {4}分";

        /// <summary> 空の長さゼロの文字列 </summary>
        private static readonly string EMPTY_STRING = "";

        /// <summary> 空白文字列 </summary>
        private static readonly string SPACE_STRING = " ";
    }
}
