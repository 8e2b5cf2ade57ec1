/*
 * Holds a snapshot of a scroll viewer's offsets and viewport size. All four values start at 0, and
 * nothing here reads them from a control, so callers must copy them in.
 */
namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// 滚动框中显示的可视区域的信息
    /// </summary>
    class ScrollViewerInfo
    {
        private double _verticalOffset = 0;

        /// <summary>
        /// 滚动视图控件垂直位置
        /// </summary>
        public double VerticalOffset
        {
            get { return _verticalOffset; }
            set { _verticalOffset = value; }
        }

        private double _horizontalOffset = 0;

        /// <summary>
        /// 滚动视图控件水平位置
        /// </summary>
        public double HorizontalOffset
        {
            get { return _horizontalOffset; }
            set { _horizontalOffset = value; }
        }

        /// <summary>
        /// Stays 0 until a caller assigns it, so any ratio computed against it must handle zero.
        /// </summary>
        private double _viewportHeight = 0;

        /// <summary>
        /// 当前滚动视图控件高度
        /// </summary>
        public double ViewportHeight
        {
            get { return _viewportHeight; }
            set { _viewportHeight = value; }
        }

        private double _viewportWidth = 0;

        /// <summary>
        /// 当前滚动视图控件宽度
        /// </summary>
        public double ViewportWidth
        {
            get { return _viewportWidth; }
            set { _viewportWidth = value; }
        }
    }
}
