/*
 * Defines a list box item for one page preview, holding its page number, its border and image
 * geometry, its brushes and the fill and opacity of its left and right drop borders. Most setters
 * compare the new value with the stored one and raise PropertyChanged only when it differs, so
 * bindings refresh without repeated notifications. PageWidth, PageHeight, OriginalIndex,
 * CurrentIndex and PageCreated raise nothing, so a binding to them keeps the value it first read.
 * A copy constructor builds a new item from an existing one, property by property.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// Stores its display values as plain fields behind notifying properties rather than as
    /// dependency properties, so bindings to them rely on the INotifyPropertyChanged event.
    /// </summary>
    public class PageItem : ListBoxItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through OnPropertyChanged, with this item as the sender and the property
        /// name as a string.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves brushes and PageNo null, numbers at 0 and PageCreated false until callers assign
        /// them.
        /// </summary>
        public PageItem()
        {
           
        }

        /// <summary>
        /// Copies the listed properties through their setters; the new item has no handlers yet, so
        /// no events fire. Brushes are copied as references, so both items share the same Brush
        /// objects. ListBoxItem's own properties, such as Content, are not copied. A null argument
        /// throws NullReferenceException on the first read.
        /// </summary>
        public PageItem(PageItem pageItem)
        {
            this.Index = pageItem.Index;
            this.BorderBackground = pageItem.BorderBackground;
            this.RectangleWidth = pageItem.RectangleWidth;
            this.RectangleHeight = pageItem.RectangleHeight;
            this.RectangleLeft = pageItem.RectangleLeft;
            this.RectangleTop = pageItem.RectangleTop;
            this.RectangleFill = pageItem.RectangleFill;
            this.ImageWidth = pageItem.ImageWidth;
            this.ImageHeight = pageItem.ImageHeight;
            this.ImageLeft = pageItem.ImageLeft;
            this.ImageTop = pageItem.ImageTop;
            this.PageNo = pageItem.PageNo;
            this.PageWidth = pageItem.PageWidth;
            this.PageHeight = pageItem.PageHeight;
            this.PageBrush = pageItem.PageBrush;
            this.OriginalIndex = pageItem.OriginalIndex;
            this.CurrentIndex = pageItem.CurrentIndex;
            this.PageCreated = pageItem.PageCreated;
            this.DropBorderLeftFill = pageItem.DropBorderLeftFill;
            this.DropBorderRightFill = pageItem.DropBorderRightFill;
            this.DropBorderLeftOpacity = pageItem.DropBorderLeftOpacity;
            this.DropBorderRightOpacity = pageItem.DropBorderRightOpacity;
        }

    
        /// <summary>
        /// The null check covers the case of no subscribers, when the event field is null. The name
        /// passed must match the property name exactly, or bindings to that property will not
        /// refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    
        private int _index;

        /// <summary>
        /// 页面序号
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                // Equal values return early; for example, setting Index to 3 while it is already 3
                // raises no event.
                if (_index == value)
                {
                    return;
                }

                _index = value;
                OnPropertyChanged("Index");
            }
        }

        private Brush _borderBackground;

        /// <summary>
        /// ListBoxItem的边框颜色
        /// </summary>
        public Brush BorderBackground
        {
            get { return _borderBackground; }
            set
            {
                // Brush comparison here is by reference, so a new brush of the same colour still
                // counts as a change and raises the event.
                if (_borderBackground == value)
                {
                    return;
                }

                _borderBackground = value;
                OnPropertyChanged("BorderBackground");
            }
        }


        private double _rectangleWidth;

        /// <summary>
        /// ListBoxItem的边框宽度
        /// </summary>
        public double RectangleWidth
        {
            get { return _rectangleWidth; }
            set
            {
                // Doubles compare by value, but NaN never equals itself, so assigning NaN again
                // still raises the event each time.
                if (_rectangleWidth == value)
                {
                    return;
                }

                _rectangleWidth = value;
                OnPropertyChanged("RectangleWidth");
            }
        }

        private double _rectangleHeight;

        /// <summary>
        /// ListBoxItem的边框高度
        /// </summary>
        public double RectangleHeight
        {
            get { return _rectangleHeight; }
            set
            {
                if (_rectangleHeight == value)
                {
                    return;
                }

                // The event fires only after the field is updated, so handlers that read
                // RectangleHeight see the new value.
                _rectangleHeight = value;
                OnPropertyChanged("RectangleHeight");           
            }
        }

        private double _rectangleLeft;

        /// <summary>
        /// ListBoxItem的边框左边界位置
        /// </summary>
        public double RectangleLeft
        {
            get { return _rectangleLeft; }
            set
            {
                if (_rectangleLeft == value)
                {
                    return;
                }

                _rectangleLeft = value;
                OnPropertyChanged("RectangleLeft");                               
            }
        }

        private double _rectangleTop;

        /// <summary>
        /// ListBoxItem的边框上边界位置
        /// </summary>
        public double RectangleTop
        {
            get { return _rectangleTop; }
            set
            {
                if (_rectangleTop == value)
                {
                    return;
                }

                _rectangleTop = value;
                OnPropertyChanged("RectangleTop");
            }
        }

        private Brush _rectangleFill;

        /// <summary>
        /// ListBoxItem的边框内部填充颜色
        /// </summary>
        public Brush RectangleFill
        {
            get { return _rectangleFill; }
            set
            {
                if (_rectangleFill == value)
                {
                    return;
                }

                // Same reference check as BorderBackground: only a different Brush instance raises
                // the event.
                _rectangleFill = value;
                OnPropertyChanged("RectangleFill");
            }
        }

        private double _imageWidth;

        /// <summary>
        /// 页面内容预览图的宽度
        /// </summary>
        public double ImageWidth
        {
            get { return _imageWidth; }
            set
            {
                if (_imageWidth == value)
                {
                    return;
                }

                // The image geometry is stored apart from the rectangle geometry above; nothing
                // here keeps the image inside the rectangle, so callers set both sets of values.
                _imageWidth = value;
                OnPropertyChanged("ImageWidth");
            }
        }

        private double _imageHeight;

        /// <summary>
        /// 页面内容预览图的高度
        /// </summary>
        public double ImageHeight
        {
            get { return _imageHeight; }
            set
            {
                if (_imageHeight == value)
                {
                    return;
                }

                _imageHeight = value;
                OnPropertyChanged("ImageHeight");
            }
        }

        private double _imageLeft;

        /// <summary>
        /// 页面内容预览图左边界的位置
        /// </summary>
        public double ImageLeft
        {
            get { return _imageLeft; }
            set
            {
                if (_imageLeft == value)
                {
                    return;
                }

                _imageLeft = value;
                OnPropertyChanged("ImageLeft");
            }
        }

        private double _imageTop;

        /// <summary>
        /// 页面内容预览图上边界的位置
        /// </summary>
        public double ImageTop
        {
            get { return _imageTop; }
            set
            {
                if (_imageTop == value)
                {
                    return;
                }

                _imageTop = value;       
                OnPropertyChanged("ImageTop");
            }
        }

        private string _pageNo;

        /// <summary>
        /// 页面的页码
        /// </summary>
        public string PageNo
        {
            get { return _pageNo; }
            set
            {
                // String equality compares text, so a different string instance with the same
                // characters is treated as unchanged and raises nothing.
                if (_pageNo == value)
                {
                    return;
                }

                _pageNo = value;
                OnPropertyChanged("PageNo");
               }
        }

        /// <summary>
        /// The paper width is stored without notification; a binding to it keeps whatever value it
        /// read first.
        /// </summary>
        private double _pageWidth;

        /// <summary>
        /// 原始纸张大小的宽度
        /// </summary>
        public double PageWidth
        {
            get { return _pageWidth; }
            set { _pageWidth = value; }
        }

        private double _pageHeight;

        /// <summary>
        /// 原始纸张大小的高度
        /// </summary>
        public double PageHeight
        {
            get { return _pageHeight; }
            set { _pageHeight = value; }
        }

        private Brush _pageBrush;

        /// <summary>
        /// 页面预览图的纸张的笔刷
        /// </summary>
        public Brush PageBrush
        {
            get { return _pageBrush; }
            // Unlike the other setters, this one has no equality check, so assigning the same
            // brush again still raises PageBrush.
            set 
            {
                _pageBrush = value;
                OnPropertyChanged("PageBrush");
            }
        }

        /// <summary>
        /// Plain storage with no notification; nothing in this class ties OriginalIndex,
        /// CurrentIndex and Index together, so callers keep them consistent.
        /// </summary>
        private int _originalIndex;

        /// <summary>
        /// 页面原始序号    
        /// </summary>
        public int OriginalIndex
        {
            get { return _originalIndex; }
            set { _originalIndex = value; }
        }

        private int _currentIndex;

        /// <summary>
        /// 页面当前序号
        /// </summary>
        public int CurrentIndex
        {
            get { return _currentIndex; }
            set { _currentIndex = value; }
        }

        /// <summary>
        /// Changing this flag raises no event, so code polling it must read the property directly
        /// rather than listen for a change.
        /// </summary>
        private bool _pageCreated;

        /// <summary>
        /// 页面预览是否已经生成
        /// true已经生成
        /// false还没有生成或生成中
        /// </summary>
        public bool PageCreated
        {
            get { return _pageCreated; }
            set { _pageCreated = value; }
        }

        private Brush _dropBorderLeftFill;

        /// <summary>
        /// 左边边框颜色
        /// </summary>
        public Brush DropBorderLeftFill
        {
            get { return _dropBorderLeftFill; }
            set 
            {
                // The left and right drop-border fills are independent; setting one never touches
                // the other.
                if (_dropBorderLeftFill == value){
                    return;
                }

                _dropBorderLeftFill = value;
                OnPropertyChanged("DropBorderLeftFill");
            }
        }

        private Brush _dropBorderRightFill;

        /// <summary>
        /// 右边边框颜色
        /// </summary>
        public Brush DropBorderRightFill
        {
            get { return _dropBorderRightFill; }
            set {
                if (_dropBorderRightFill == value)
                {
                    return;
                }

                _dropBorderRightFill = value;
                OnPropertyChanged("DropBorderRightFill");
            }
        }

        /// <summary>
        /// Opacity is stored as given with no clamping, so a value outside 0 to 1 is kept unchanged
        /// here.
        /// </summary>
        private double _dropBorderLeftOpacity;

        /// <summary>
        /// 左边边框透明度
        /// </summary>
        public double DropBorderLeftOpacity
        {
            get { return _dropBorderLeftOpacity; }
            set {
                if (_dropBorderLeftOpacity == value)
                {
                    return;
                }

                _dropBorderLeftOpacity = value;
                OnPropertyChanged("DropBorderLeftOpacity");
            }
        }

        /// <summary>
        /// Same pattern as the left opacity; equal values return early and raise nothing.
        /// </summary>
        private double _dropBorderRightOpacity;

        /// <summary>
        /// 右边边框透明度
        /// </summary>
        public double DropBorderRightOpacity
        {
            get { return _dropBorderRightOpacity; }
            set
            {
                if (_dropBorderRightOpacity == value)
                {
                    return;
                }

                _dropBorderRightOpacity = value;
                OnPropertyChanged("DropBorderRightOpacity");
            }
        }
    }
}
