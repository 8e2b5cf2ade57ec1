using Ralvirix.Pslib.Ptpc.RalvirixFeature;

namespace Ralvirix.Pslib.Data
{
    /// <summary>
    /// A media size name with its width and height in micrometres.
    /// </summary>
    internal class PageSize
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pageMediaSizeName">(I)media size name</param>
        /// <param name="widthUm">(I)width in micrometres</param>
        /// <param name="heightUm">(I)height in micrometres</param>
        internal PageSize(PageMediaSizeName pageMediaSizeName, int widthUm, int heightUm)
        {
            // Values are kept as given. PreviewFixedDoc lists every size with width not above
            // height and matches pages only after turning them portrait.
            PageMediaSizeName = pageMediaSizeName;
            WidthUm = widthUm;
            HeightUm = heightUm;
        }

        internal PageMediaSizeName PageMediaSizeName { get; private set; }

        internal int WidthUm { get; private set; }

        internal int HeightUm { get; private set; }
    }
}
