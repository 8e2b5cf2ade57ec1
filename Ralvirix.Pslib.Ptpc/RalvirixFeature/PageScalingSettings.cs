/*
 * Plain holder for a nullable PageScaling choice with optional integer Scale, ScaleWidth and
 * ScaleHeight values, each null until assigned.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    public class PageScalingSettings
    {
        public PageScaling? Scaling
        {
            get;
            set;
        }
        public int? Scale
        {
            get;
            set;
        }
        public int? ScaleWidth
        {
            get;
            set;
        }
        public int? ScaleHeight
        {
            get;
            set;
        }
    }
}
