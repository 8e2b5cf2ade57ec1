/*
 * Holds one printer entry for a list in the dialog and tells bound views when any of its five
 * values changes. Each setter returns early when the new value equals the stored one, and
 * otherwise stores it and raises PropertyChanged with the property's name.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// プリンターリスト用アイテムクラス
    /// </summary>
    class PrinterItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// プリンター追加順 ※通常印刷時、全てのプリンタに印刷するために用いる
        /// </summary>
        int _index;

        /// <summary>
        /// プリンタの画像
        /// </summary>
        ImageSource _image;

        /// <summary>
        /// プリンタの定期監視情報
        /// </summary>
        PrinterMonitorInfo _monitorInfo;

        /// <summary>
        /// プリンタ名
        /// </summary>
        string _name;

        /// <summary>
        /// IPアドレス
        /// </summary>
        string _ipAddress;

        /// <summary>
        /// プリンター追加順 ※通常印刷時、全てのプリンタに印刷するために用いる
        /// </summary>
        public int Index { get { return _index; } set {
            // Setting the same index again raises no event, so a list can renumber its items
            // without redundant notifications.
            if (_index == value) { return; }
            _index = value;
            OnPropertyChanged("Index");
        } }
        /// <summary>
        /// プリンタの画像
        /// </summary>
        public ImageSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                // Assigning the image already held is ignored and raises no event.
                if (_image == value)
                {
                    return;
                }
                _image = value;
                OnPropertyChanged("Image");
            }
        }
        /// <summary>
        /// プリンタの定期監視情報
        /// </summary>
        public PrinterMonitorInfo MonitorInfo
        {
            get
            {
                return _monitorInfo;
            }
            set
            {
                // PrinterMonitorInfo defines no equality of its own, so this compares references.
                // A new instance with identical values still replaces the old one and raises the
                // event.
                if (_monitorInfo == value)
                {
                    return;
                }
                _monitorInfo = value;
                OnPropertyChanged("MonitorInfo");
            }
        }
        /// <summary>
        /// プリンタ名
        /// </summary>
        public string Name {
            get
            {
                return _name;
            }
            set
            {
                // String == compares contents, so re-assigning an equal name raises no event.
                if (_name == value)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// IPアドレス
        /// </summary>
        public string IPAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                if (_ipAddress == value)
                {
                    return;
                }
                _ipAddress = value;
                OnPropertyChanged("IPAddress");
            }
        }

        /// <summary>
        /// The string passed in must match the property name exactly, or bound views will not
        /// refresh. The event is null while nothing is subscribed, hence the check.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            //プロパティのセットを監視し、他のクラスにプロパティが変更したことを通知する
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// プロパティ変更通知イベントハンドラー
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
