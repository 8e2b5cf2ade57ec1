/*
 * Pulls visible text out of XPS page markup by scanning for Glyphs elements and joining their
 * UnicodeString attributes, with optional trimming, space removal and a newline after each run.
 * Text can come from a page file on disk, a whole XpsDocument, one fixed document or chosen pages,
 * and every path ends in the XmlReader-based ExtractText. WaitData takes its PageInfo as an
 * object, reads that page file, then, under a static lock, appends the text to the cache list and
 * records the page index. Callers read the results through TextCaches and
 * CompletedTextCachePageIndex.
 */
using Ralvirix.Pslib.Util;
using System;
using System.Collections.Generic;
using System.Windows.Xps.Packaging;
using System.Xml;

namespace Ralvirix.Pslib.Data
{
    /// <summary>
    /// ファイルからテキストを取得する
    /// </summary>
    internal class XpsDataTextReader
    {
        /// <summary>
        /// テキストキャッシュ排他用
        /// </summary>
        private static readonly object syncObject = new object();
        /// <summary>
        /// 単語解析
        /// 単語ごとに改行を行う
        /// </summary>
        private bool isDivideWords = false;
        /// <summary>
        /// 単語の区切りに空白だけを設定している部分があれば、空白を削除する
        /// </summary>
        private bool isTrimSpace = true;
        /// <summary>
        /// 空白を無視する(テキスト中の空白をすべて削除します)
        /// </summary>
        private bool isIgnoreSpace = false;
        #region テキストキャッシュ
        /// <summary>
        /// 読み込んだテキストのキャッシュ
        /// </summary>
        private volatile List<string> textCaches;

        /// <summary>
        /// 可読完了したテキストのあるページ番号
        /// </summary>
        private volatile int completedTextCachePageIndex;

        #endregion

        public XpsDataTextReader()
        {
            Initialize();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Initialize()
        {
            isDivideWords = false;
            isTrimSpace = true;
            isIgnoreSpace = false;
            // Builds a fresh, empty cache, so nothing from earlier work carries over.
            textCaches = new List<string>();
            // Reads 0 until the first page completes, which is the same value page 0 sets.
            completedTextCachePageIndex = 0;
        }

        public void WaitData(object obj)
        {
            PageInfo pageInfo = (PageInfo)obj;
            string fileName = pageInfo.FileName;
            int pageIndex = pageInfo.PageIndex;
            // Extraction runs outside the lock, so several pages can be parsed at once and only
            // the list update is serialized.
            string result = ExtractText(fileName);
            // The lock object is static, so it serializes these updates across every reader
            // instance. When calls overlap, list order follows completion order, not page order.
            lock (syncObject)
            {
                textCaches.Add(result);
                // Holds whichever page finished last, which need not be the highest index.
                completedTextCachePageIndex = pageIndex;
            }

        }

        /// <summary>
        /// xpsconvertest_ex.ConvertTestのソースコードを元に改変
        /// </summary>
        /// <returns></returns>
        private string ExtractText(string file)
        {
            // DTD processing is ignored and the resolver is cleared, so the page XML is parsed
            // without fetching external resources.
            using (XmlReader reader = new XmlTextReader(file) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })
            {
                return ExtractText(reader);
            }
        }

        /// <summary>
        /// xpsconvertest_ex.ConvertTestのソースコードを元に改変
        /// </summary>
        /// <param name="fixedPageReader"></param>
        /// <returns></returns>
        private string ExtractText(IXpsFixedPageReader fixedPageReader)
        {
            // The using block disposes the page's XmlReader once its text has been read.
            using (XmlReader reader = fixedPageReader.XmlReader)
            {
                return ExtractText(reader);
            }
        }

        /// <summary>
        /// xpsconvertest_ex.ConvertTestのソースコードを元に改変
        /// XPSが持っているXmlからGlyphsパスにあるテキストを読み込む
        /// </summary>
        public string ExtractText(XmlReader reader)
        {
            string text = "";

            while (reader.Read())
            {
                // LocalName ignores any namespace prefix. All other elements and all text nodes
                // are skipped.
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName.Equals("Glyphs"))
                {
                    // A Glyphs element without UnicodeString counts as empty and adds nothing.
                    string unicodeString = reader.GetAttribute("UnicodeString") ?? "";
                    if (isTrimSpace)
                    {
                        // Trim removes leading and trailing whitespace of every kind, so " a b "
                        // becomes "a b".
                        unicodeString = unicodeString.Trim();
                    }
                    if (isIgnoreSpace)
                    {
                        // Only ASCII spaces are removed, so "a b" becomes "ab" but tabs stay.
                        unicodeString = unicodeString.Replace(" ", "");
                    }
                    // A run left empty after trimming adds no text and, with dividing on, no blank
                    // line.
                    if (!string.IsNullOrEmpty(unicodeString))
                    {
                        // Runs are joined with no separator unless dividing is on, so "Hello" and
                        // "World" give "HelloWorld", or "Hello\nWorld\n" with dividing on.
                        text += unicodeString;
                        if (isDivideWords)
                        {
                            text += "\n";
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// XPSドキュメントからテキストを取得する
        /// </summary>
        /// <param name="xpsDocument"></param>
        /// <param name="documentIndex"></param>
        /// <param name="pageIndex"></param>
        public string GetText(XpsDocument xpsDocument, int? documentIndex, int? pageIndex)
        {
            string text = "";
            try
            {
                IXpsFixedDocumentSequenceReader sequenceReader = xpsDocument.FixedDocumentSequenceReader;

                var docReaderColl = sequenceReader.FixedDocuments;
                // A null documentIndex concatenates every fixed document in order. Otherwise only
                // that zero-based document is read. pageIndex is applied inside each document, so
                // a document lacking that page throws and ends the loop.
                if (documentIndex == null)
                {
                    foreach (var docReader in docReaderColl)
                    {
                        //全文検索
                        text += GetText(docReader, pageIndex);

                    }
                }
                else
                {
                    //検索範囲にドキュメントを制限
                    IXpsFixedDocumentReader docReader = docReaderColl[(int)documentIndex];
                    text = GetText(docReader, pageIndex);

                }
            }
            catch (System.Exception e)
            {
                // The exception is only logged. The text gathered before the failure is returned,
                // which may be empty, for example after an out-of-range documentIndex.
                Logger.Debug("Exception occured.\n" + e.Message + "\n" + (e.InnerException != null ? e.InnerException.Message : ""));
            }
            return text;
        }

        /// <summary>
        /// XPSドキュメントからテキストを取得する
        /// </summary>
        /// <param name="docReader"></param>
        /// <param name="pageIndex"></param>
        private string GetText(IXpsFixedDocumentReader docReader, int? pageIndex)
        {
            string text = "";
            var pageReaderColl = docReader.FixedPages;
            // A null pageIndex concatenates all pages in order. An index outside the collection
            // throws here and is caught by the public GetText.
            if (pageIndex == null)
            {
                foreach (var pageReader in pageReaderColl)
                {
                    //全文検索
                    text += ExtractText(pageReader);
                }
            }
            else
            {
                //検索範囲にドキュメントを制限
                IXpsFixedPageReader pageReader = pageReaderColl[(int)pageIndex];

                text += ExtractText(pageReader);
            }

            return text;
        }


        /// <summary>
        /// XPSドキュメントからテキストを取得する
        /// </summary>
        /// <param name="pageReaderColl"></param>
        /// <param name="pageIndices"></param>
        private string GetTextAtPage(System.Collections.ObjectModel.ReadOnlyCollection<IXpsFixedPageReader> pageReaderColl, List<int> pageIndices)
        {
            string text = "";
            if (pageIndices == null)
            {
                foreach (var pageReader in pageReaderColl)
                {
                    //全文検索
                    text += ExtractText(pageReader);
                }
            }
            else
            {
                // Pages are read in the order given, so [2, 0] yields page 2's text before page
                // 0's, and a repeated index repeats its text. Invalid indices are not caught in
                // this method.
                foreach (var pageIndex in pageIndices)
                {
                    //検索範囲にドキュメントを制限
                    IXpsFixedPageReader pageReader = pageReaderColl[(int)pageIndex];

                    text += ExtractText(pageReader);
                }
            }
            return text;
        }

        /// <summary>
        /// ExtractText reads this option on each call, so a change applies to every page read
        /// afterwards.
        /// </summary>
        public bool IsDivideWords
        {
            get
            {
                return isDivideWords;
            }
            set
            {
                this.isDivideWords = value;
            }
        }
        public bool IsTrimSpace
        {
            get
            {
                return isTrimSpace;
            }
            set
            {
                this.isTrimSpace = value;
            }
        }
        /// <summary>
        /// 空白を無視する
        /// </summary>
        public bool IsIgnoreSpace
        {
            get
            {
                return isIgnoreSpace;
            }
            set
            {
                this.isIgnoreSpace = value;
            }
        }

        /// <summary>
        /// 読み込んだテキストのキャッシュ
        /// </summary>
        public List<string> TextCaches
        {
            get
            {
                // Returns the list itself rather than a copy, so entries that WaitData adds later
                // appear in it.
                return textCaches;
            }
        }

        public int CompletedTextCachePageIndex
        {
            get
            {
                // Reads 0 before any page has finished.
                return completedTextCachePageIndex;
            }
        }


    }
}
