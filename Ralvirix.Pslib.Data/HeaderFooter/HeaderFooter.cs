namespace Ralvirix.Pslib.Data.HeaderFooter
{
    /// <summary>
    /// 表示位置
    /// </summary>
    public enum Position { TopRight, TopLeft, TopCenter, BottomRight, BottomLeft, BottomCenter }
    /// <summary>
    /// ページ番号の表記形式
    /// </summary>
    public enum PageFormat
    {
        /// <summary>
        /// 番号のみ(1)
        /// </summary>
        OnlyNumber,
        /// <summary>
        /// 日本式のページ数表記(1ページ)
        /// </summary>
        JapanesePageNumber,
        /// <summary>
        /// ページ表記「Page 1」
        /// </summary>
        PageNumber,
        /// <summary>
        /// 番号のみ(「1/10」(10ページ表示の場合))
        /// </summary>
        OnlyNumberWithTotalPage,
        /// <summary>
        /// 日本式のページ数表記(「1/10ページ」(10ページ表示の場合))
        /// </summary>
        JapanesePageNumberWithTotalPage,
        /// <summary>
        /// カスタムで自由に文章を追加する
        /// </summary>
        Custom
    }
    /// <summary>
    /// 日時形式
    /// </summary>
    public enum DateFormat
    {
        /// <summary>
        /// スラッシュ日付表示
        /// </summary>
        YYYYMMDD_SlashFormat,
        /// <summary>
        /// 日本式日付表示(見た目通りに表示)
        /// </summary>
        YYYYMMDD_JapaneseFormat,
        /// <summary>
        /// スラッシュ日付 + 時間表示
        /// </summary>
        YYYYMMDDhhmm_SlashFormat,
        /// <summary>
        /// 日本式日付 + 時間表示(見た目通りに表示)
        /// </summary>
        YYYYMMDDhhmm_JapaneseFormat
    }
    /// <summary>
    /// 出力テキスト形式
    /// </summary>
    public enum TextFormat
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        FileName,
        /// <summary>
        /// カスタムで自由に文章を入力する(フォーマットの桁指定までは指定できない)
        /// </summary>
        Custom
    }
}
