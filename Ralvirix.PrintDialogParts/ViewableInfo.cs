namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// Both values start at 0 and are not checked against the item count.
    /// </summary>
    class ViewableInfo
    {
        /// <summary>
        /// 在可视区域的开始序号
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// 可视区域的包含的项目数量
        /// </summary>
        public int Count { get; set; }
    }
}
