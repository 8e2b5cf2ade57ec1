using System;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// カスタムサイズで印刷設定するための用紙情報のデータ
    /// 単位はミリメートル
    /// 値が指定されていない場合はNULLにする
    /// PagePrintPaperSizeNameはカスタムサイズが指定されたときにNULLにする
    /// PagePrintPaperSizeNameにNULLを指定するとPagePrintPaperSizeSwitchはtrueになる
    /// </summary>
    public class PagePrintPaperSizeSettings
    {
        /// <summary>
        /// PagePrintPaperSizeSettingsクラスのインスタンスを初期化する
        /// </summary>
        /// <param name="paperSizeName">大分類用紙名</param>
        /// <param name="width">用紙の幅</param>
        /// <param name="height">用紙の高さ</param>
        public PagePrintPaperSizeSettings(PagePrintPaperSizeName? paperSizeName, Double? width, Double? height)
        {
            // All three values are stored as given, with no range or null check; null stands for a
            // value that was not specified, so any validation falls to the code that reads them.
            PagePrintPaperSizeName = paperSizeName;
            // Width comes before height in the argument list; since both are Double?, swapped
            // arguments at a call site still compile.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// 大分類用紙名
        /// </summary>
        public PagePrintPaperSizeName? PagePrintPaperSizeName { get; set; }

        /// <summary>
        /// 用紙の高さ
        /// </summary>
        public Double? Height { get; set; }

        /// <summary>
        /// 用紙の幅
        /// </summary>
        public Double? Width { get; set; }
    }
}
