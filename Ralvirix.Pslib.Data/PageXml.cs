using System.Windows;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using PageOrientation = System.Printing.PageOrientation;

namespace Ralvirix.Pslib.Data
{
    /// <summary>
    /// A spooled page's XAML file with its media size, orientation and size in pixels.
    /// </summary>
    internal class PageXml
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pageXmlFile">(I)page XAML file name</param>
        /// <param name="pageMediaSize">(I)media size setting of the page's ticket</param>
        /// <param name="pageMediaSizeName">(I)media size name of the page</param>
        /// <param name="pageOrientation">(I)orientation of the page</param>
        /// <param name="pageSize">(I)size of the page in pixels (96dpi)</param>
        internal PageXml(string pageXmlFile, PageMediaSizeSettings pageMediaSize, PageMediaSizeName pageMediaSizeName,
            PageOrientation pageOrientation, Size pageSize)
        {
            PageXmlFile = pageXmlFile;
            // PageMediaSize is the ticket setting as given, while PageMediaSizeName may instead
            // come from matching the pixel size when the ticket names none.
            PageMediaSize = pageMediaSize;
            PageMediaSizeName = pageMediaSizeName;
            PageOrientation = pageOrientation;
            // Width and height are the FixedPage attributes in 96 dpi pixels; a ticket orientation
            // changes only PageOrientation, never these values.
            WidthPixel = pageSize.Width;
            HeightPixel = pageSize.Height;
        }

        internal string PageXmlFile { get; private set; }

        internal PageMediaSizeSettings PageMediaSize { get; private set; }

        internal PageMediaSizeName PageMediaSizeName { get; private set; }

        internal PageOrientation PageOrientation { get; private set; }

        internal double WidthPixel { get; private set; }

        internal double HeightPixel { get; private set; }
    }
}
