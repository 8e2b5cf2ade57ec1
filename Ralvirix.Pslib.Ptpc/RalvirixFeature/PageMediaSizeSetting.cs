/*
 * Holds an optional media size name, width and height; outside this assembly, only the name can be
 * reassigned.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
	public class PageMediaSizeSettings
	{
		public PageMediaSizeSettings(PageMediaSizeName? mediaSizeName, double? width, double? height) 
		{
			PageMediaSizeName = mediaSizeName;
			Width = width;
			Height = height;
		}

		public PageMediaSizeName? PageMediaSizeName { get; set; }
		public double? Height { get; internal set; }
		public double? Width { get; internal set; }
	}
}
