/*
 * Plain data holders for the XPS text code. PageInfo pairs a page file name with its page index
 * and starts with a null result. DocumentProperty and PageProperty describe a document's page
 * count and per-page properties.
 */
using System.Collections.Generic;

namespace Ralvirix.Pslib.Data
{
    /// <summary>
    /// 変換しているページ情報
    /// </summary>
    internal class PageInfo
    {
        public string FileName;
        /// <summary>
        /// WaitData records this value as the completed page index once the page's text is cached.
        /// </summary>
        public int PageIndex;
        public string Result;

        public PageInfo(string fileName, int pageIndex)
        {
            FileName = fileName;
            PageIndex = pageIndex;
            // Left null here; WaitData stores extracted text in the reader's cache list, not in
            // this field.
            Result = null;
        }
    }
    /// <summary>
    /// xpsドキュメントプロパティ
    /// </summary>
    public class DocumentProperty
    {
        /// <summary>
        /// 合計ページ数
        /// </summary>
        public int totalPages { get; set; }
        /// <summary>
        /// ページプロパティ一覧
        /// </summary>
        public List<PageProperty> PageProperties { get; set; }
    }
    /// <summary>
    /// xpsページプロパティ
    /// </summary>
    public class PageProperty
    {
        /// <summary>
        /// ページ番号
        /// </summary>
        public int PageIndex { get; set; }
        private int Width { get; set; }
        private int Height { get; set; }

    }
}
