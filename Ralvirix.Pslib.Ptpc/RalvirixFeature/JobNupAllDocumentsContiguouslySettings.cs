/*
 * Plain container for N-up layout settings: pages per sheet, presentation direction, border, frame
 * and mixed-direction layout, each nullable so any of them can be left unset.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature {
    public class JobNUpAllDocumentsContiguouslySettings {
        /// <summary>
        /// Leaves all five settings null.
        /// </summary>
        public JobNUpAllDocumentsContiguouslySettings() {
            this.PagesPerSheet = null;
            this.Direction = null;
            this.Border = null;
            this.Frame = null;
            this.NUpMixedDirectionLayout = null;
        }
        /// <summary>
        /// Stores each argument as given, without checks, so a zero or negative pagesPerSheet is
        /// kept as is.
        /// </summary>
        public JobNUpAllDocumentsContiguouslySettings(
            int? pagesPerSheet, PresentationDirection? direction,
            Border? border, Frame? frame,
            NUpMixedDirectionLayout? nUpMixedDirectionLayout) {
            this.PagesPerSheet = pagesPerSheet;
            this.Direction = direction;
            this.Border = border;
            this.Frame = frame;
            this.NUpMixedDirectionLayout = nUpMixedDirectionLayout;
        }
        public int? PagesPerSheet { get; set; }
        public PresentationDirection? Direction { get; set; }
        public Border? Border { get; set; }
        public Frame? Frame { get; set; }
        public NUpMixedDirectionLayout? NUpMixedDirectionLayout { get; set; }
    }
}
