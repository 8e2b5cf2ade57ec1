/*
 * Supplies a ListView view whose ItemWidth reuses WrapPanel's ItemWidth property through AddOwner,
 * and so shares that property's metadata. The view and item styles are found through
 * ComponentResourceKeys for this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    public class PageListView : ViewBase
    {
        public static readonly DependencyProperty ItemWidthProperty
            = WrapPanel.ItemWidthProperty.AddOwner(typeof(PageListView));

        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        protected override object DefaultStyleKey
        {
            get { return new ComponentResourceKey(typeof(PageListView), "PageListViewStyle"); }
        }

        protected override object ItemContainerDefaultStyleKey
        {
            get { return new ComponentResourceKey(typeof(PageListView), "PageListViewItemStyle"); }
        }
    }
}
