/*
 * Holds a plain, mutable record of which item the mouse is over, its position on that item and
 * whether it is over one at all. Callers set and read every value; nothing here computes them.
 */
using System;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// 鼠标停留的项目信息
    /// </summary>
    class MouseOnItemInfo
    {
        /// <summary>
        /// Starts at -1, which no zero-based item index can equal, until a caller assigns a real
        /// index.
        /// </summary>
        private int _itemIndex = -1;

        /// <summary>
        /// 项目序号
        /// </summary>
        public int Index
        {
            get { return _itemIndex; }
            set { _itemIndex = value; }
        }

        private MouseOnPosition _positon;

        /// <summary>
        /// 鼠标停留的位置
        /// </summary>
        public MouseOnPosition Position
        {
            get { return _positon; }
            set { _positon = value; }
        }

        private bool _isMouseOn = true;

        /// <summary>
        /// 鼠标是否停留在项目上
        /// </summary>
        public bool IsMouseOn
        {
            get { return _isMouseOn; }
            set { _isMouseOn = value; }
        }
    }
}
