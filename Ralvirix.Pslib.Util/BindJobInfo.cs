/*
 * Keeps the documents and pages of one bind job in two int-keyed dictionaries, both exposed with
 * setters so callers may swap in their own collections. Dispose empties the page dictionary and
 * strips each document's strings and page list, then drops both dictionary references. After that
 * the properties read null, and a second Dispose does nothing because both null checks fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvirix.Pslib.Util
{
    /// <summary>
    /// This class manages the BindPage information of a Bind job information.
    /// </summary>
    public class BindJobInfo : IDisposable
    {
        // メンバー変数(プロパティ化)
        private Dictionary<int, BindDocumentInfo> _bindDocumentInfoCollection = new Dictionary<int, BindDocumentInfo>();
        private Dictionary<int, BindPageInfo> _bindPageInfoCollection = new Dictionary<int, BindPageInfo>();

        #region public

        public Dictionary<int, BindDocumentInfo> BindDocumentInfoCollection
        {
            get { return _bindDocumentInfoCollection; }
            // Assigning null is allowed; Dispose checks for it before touching the collection.
            set { _bindDocumentInfoCollection = value; }
        }

        /// <summary>
        /// データを保持する Dictionary.<br />
        /// Dictionary [in] int page index (starting from 0), [out] BindPageInfo.
        /// </summary>
        public Dictionary<int, BindPageInfo> BindPageInfoCollection
        {
            get { return _bindPageInfoCollection; }
            set { _bindPageInfoCollection = value; }
        }

        #endregion
        #region IDisposable メンバ

        /// <summary>
        /// IDisposeable.Implementation
        /// </summary>
        public void Dispose()
        {
            if (_bindDocumentInfoCollection != null)
            {
                // Each BindDocumentInfo is changed in place, so any other code still holding one
                // sees its names, ticket and page list gone.
                foreach (BindDocumentInfo bindDocumentInfo in _bindDocumentInfoCollection.Values)
                {
                    bindDocumentInfo.InputFileName = null;
                    bindDocumentInfo.DocumentName = null;
                    bindDocumentInfo.InputXPSJobPrintTicket = null;

                    if (bindDocumentInfo.PageInfoList != null)
                    {
                        bindDocumentInfo.PageInfoList.Clear();
                        bindDocumentInfo.PageInfoList = null;
                    }
                }
            }

            if (_bindPageInfoCollection != null)
            {
                _bindPageInfoCollection.Clear();
                _bindPageInfoCollection = null;
            }

            // The document dictionary itself is never cleared, only released.
            _bindDocumentInfoCollection = null;
        }

        #endregion
    }
}
