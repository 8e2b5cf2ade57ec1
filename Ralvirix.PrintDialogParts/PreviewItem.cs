/*
 * Holds the brush, width and height shared by the preview image controls. Each setter stores the
 * value and raises PropertyChanged with the property's name, so bound controls refresh.
 */
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// 全てのイメージコントロールで表示するプレビュー用の共通情報
    /// <para>サムネイルビューワを使用している、プレビュー画面で使用</para>
    /// </summary>
    class PreviewItem : INotifyPropertyChanged
    {
        // プレビュー
        private Brush _previewBrush;
        public Brush PreviewBrush
        {
            get { return _previewBrush; }
            set
            {
                // The notice is raised on every assignment, even when the new value equals the old
                // one.
                _previewBrush = value;
                OnPropertyChanged("PreviewBrush");
            }
        }
        // プレビューの横幅
        private double _previewWidth;
        public double PreviewWidth
        {
            get { return _previewWidth; }
            set
            {
                _previewWidth = value;
                OnPropertyChanged("PreviewWidth");
            }
        }
        // プレビューの縦幅
        private double _previewHeight;
        public double PreviewHeight
        {
            get { return _previewHeight; }
            set
            {
                _previewHeight = value;
                OnPropertyChanged("PreviewHeight");
            }
        }

        #region INotifyPropertyChanged メンバ

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot turn the invocation into a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged メンバ
    }
}
