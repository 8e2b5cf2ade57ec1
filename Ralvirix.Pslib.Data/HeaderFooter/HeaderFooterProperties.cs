using System;
using System.Xml.Serialization;

namespace Ralvirix.Pslib.Data.HeaderFooter
{
    /// <summary>
    /// ヘッダ&フッタの設定を管理します。
    /// </summary>
    public class HeaderFooterProperties
    {
        /// <summary>
        /// いずれかの機能が設定されているとき、TRUE
        /// </summary>
        public bool IsEnable
        {
            // This value is derived from the three feature flags and never stored. Having no
            // setter, it is left out of XML serialisation, so a feature is switched on or off only
            // through its own IsEnable.
            get
            {
                // The three setters store whatever they are given, including null. This getter and
                // every HeaderFooterStringBuilder member that reads a feature dereference it
                // directly, so each must always hold an instance.
                if (this.PageNumber.IsEnable || this.Date.IsEnable || this.Text.IsEnable)
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// ページ番号機能の設定を管理します。
        /// </summary>
        public PageNumber PageNumber
        {
            // The backing fields start as new instances, so a freshly constructed or XML-loaded
            // object has all three features present. Because bool defaults to false, all three
            // start disabled.
            get
            {
                return _pageNumber;
            }
            set
            {
                // A newly assigned instance is seen at once by any HeaderFooterStringBuilder over
                // this object. The builder reads these properties on every call instead of keeping
                // its own reference.
                _pageNumber = value;
            }
        }
        /// <summary>
        /// 日付機能の設定を管理します。
        /// </summary>
        public Date Date
        {
            get
            {
                return _date;
            }
            set
            {
                // The DateTime of an assigned Date is not serialised. It must be filled in at run
                // time, or it stays DateTime.MinValue.
                _date = value;
            }
        }
        /// <summary>
        /// テキスト機能の設定を管理します。
        /// </summary>
        public Text Text
        {
            get
            {
                return _text;
            }
            set
            {
                // DocumentName on an assigned Text is likewise not serialised and stays null until
                // set.
                _text = value;
            }
        }

        /// <summary>
        /// 文字のフォント名を設定します。
        /// </summary>
        public string FontName { get; set; }
        /// <summary>
        /// 文字のサイズを設定します。
        /// 単位はptで指定してください。
        /// </summary>
        public double FontSize { get; set; }

        /// <summary>
        /// 文字とページの端までのマージンを設定します。
        /// </summary>
        public double Margin { get; set; }

        /// <summary>
        /// ページ番号機能の設定。
        /// </summary>
        private PageNumber _pageNumber = new PageNumber();

        /// <summary>
        /// 日付機能の設定。
        /// </summary>
        private Date _date = new Date();

        /// <summary>
        /// テキスト機能の設定。
        /// </summary>
        private Text _text = new Text();
    }

    /// <summary>
    /// ページ番号機能の設定を管理します。
    /// </summary>
    public class PageNumber
    {
        /// <summary>
        /// 機能が有効なとき、TRUE
        /// </summary>
        public bool IsEnable { get; set; }
        /// <summary>
        /// 位置を設定します。
        /// </summary>
        public Position Position { get; set; }
        /// <summary>
        /// フォーマットを設定します。
        /// </summary>
        public PageFormat PageFormat { get; set; }
        /// <summary>
        /// カスタムフォーマットを設定します。
        /// フォーマットがCustomPageFormart出ない場合はnullを設定してください。
        /// </summary>
        public string CustomFormat { get; set; }
        /// <summary>
        /// 開始ページ番号を設定します。
        /// </summary>
        public int StartPageNumber { get; set; }
        /// <summary>
        /// 総ページ数を指定するとき、TRUE
        /// </summary>
        public bool IsSpecifyTotalPageNumber { get; set; }
        /// <summary>
        /// 総ページ数を設定します。
        /// </summary>
        public int? TotalPageNumber { get; set; }
        /// <summary>
        /// ページ番号の範囲を指定するとき、TRUE
        /// </summary>
        public bool IsSpecifyPageNumberRange { get; set; }
        /// <summary>
        /// ページ番号範囲の開始番号を設定します。
        /// </summary>
        public int? PageNumberRangeStartNumber { get; set; }
        /// <summary>
        /// ページ番号範囲の終了番号を設定します。
        /// </summary>
        public int? PageNumberRangeEndNumber { get; set; }
    }

    /// <summary>
    /// 日付機能の設定を管理します。
    /// </summary>
    public class Date
    {
        /// <summary>
        /// 機能が有効なとき、TRUE
        /// </summary>
        public bool IsEnable { get; set; }
        /// <summary>
        /// 位置を設定します。
        /// </summary>
        public Position Position { get; set; }
        /// <summary>
        /// フォーマットを設定します。
        /// </summary>
        public DateFormat DateFormat { get; set; }
        /// <summary>
        /// 日付情報を設定します。
        /// </summary>
        [XmlIgnore]
        public DateTime DateTime { get; set; }
    }

    /// <summary>
    /// テキスト機能の設定を管理します。
    /// </summary>
    public class Text
    {
        /// <summary>
        /// 機能が有効なとき、TRUE
        /// </summary>
        public bool IsEnable { get; set; }
        /// <summary>
        /// 位置を設定します。
        /// </summary>
        public Position Position { get; set; }
        /// <summary>
        /// フォーマットを設定します。
        /// </summary>
        public TextFormat TextFormat { get; set; }
        /// <summary>
        /// カスタムのテキストを設定します。
        /// カスタムフォーマットを使っていない場合は、	nullを設定してください。
        /// </summary>
        public string CustomText { get; set; }
        /// <summary>
        /// ドキュメント名を設定します。
        /// </summary>
        [XmlIgnore]
        public string DocumentName { get; set; }
    }
}
