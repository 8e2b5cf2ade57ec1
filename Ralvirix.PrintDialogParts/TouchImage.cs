/*
 * Enumerates mouse positions, with Unknown as the zero default.
 */
using System.Windows;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// マウスの位置
    /// </summary>
    enum MouseOnPosition
    {
        Unknown = 0,
        Left,
        Right,
        Nan,
    }
}
