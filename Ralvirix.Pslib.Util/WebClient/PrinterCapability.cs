using System;

namespace Ralvirix.Pslib.Util.WebClient
{
    /// <summary>
    /// Capability Class 
    /// </summary>
    public class PrinterCapability
    {
        /// <summary>
        /// The default for color until SetColor is called. Note that MONO, MONO_COLOR and COLOR are
        /// single bits (1, 2, 4), while the option codes below are plain numbers grouped by
        /// thousands.
        /// </summary>
        public static readonly int COLOR_UNKNOWN = -1;

        /// <summary>
        /// mono information
        /// </summary>
        public static readonly int MONO = 0x00000001;

        /// <summary>
        /// Mono and color information
        /// </summary>
        public static readonly int MONO_COLOR = 0x00000002;

        /// <summary>
        /// Color information
        /// </summary>
        public static readonly int COLOR = 0x00000004;

        /// <summary>
        /// Tray(MF) information
        /// </summary>
        public static readonly int MANUAL_FEED_INPUT = 1000;

        /// <summary>
        /// Tray(EN) information
        /// </summary>
        public static readonly int ENVELOPE_FEED_INPUT = 1003;

        /// <summary>
        /// Duplex Printing Information
        /// </summary>
        public static readonly int DUPLEX = 2000;

        /// <summary>
        /// Thick paper information
        /// </summary>
        public static readonly int THICK_PAPER = 2001;

        /// <summary>
        /// Electronic sort Information
        /// </summary>
        public static readonly int ELECTRIC_SORT = 2002;

        /// <summary>
        /// Retained printing information
        /// </summary>
        public static readonly int REPLOT_PRINTING = 2003;

        /// <summary>
        /// Protected print information
        /// </summary>
        public static readonly int SECURE_PRINTING = 2004;

        /// <summary>
        /// Spool print information
        /// </summary>
        public static readonly int JOB_SPOOLER_PRINTING = 2005;

        /// <summary>
        /// Sorter information
        /// </summary>
        public static readonly int SORT_OUTPUT = 3000;

        /// <summary>
        /// Stack information
        /// </summary>
        public static readonly int STACK_OUTPUT = 3001;

        /// <summary>
        /// Tray(ST) information
        /// </summary>
        public static readonly int STAPLE_OUTPUT = 3003;

        /// <summary>
        /// Tray(PU) information
        /// </summary>
        public static readonly int PUNCH_OUTPUT = 3004;

        /// <summary>
        /// Folder information
        /// </summary>
        public static readonly int FOLDING_OUTPUT = 3005;

        /// <summary>
        /// Shift Stacker Information
        /// </summary>
        public static readonly int DOGGY_TAIL_OUTPUT = 3006;

        /// <summary>
        /// center stapling information
        /// </summary>
        public static readonly int STAPLE_CENTER = 3008;

        /// <summary>
        /// INSERTER information
        /// </summary>
        public static readonly int PAPER_INSERTER_OUTPUT = 3009;

        /// <summary>
        /// Copy Server Information
        /// </summary>
        public static readonly int COPY_SERVER = 5000;

        /// <summary>
        /// Operation panel lock information
        /// </summary>
        public static readonly int OPERATION_PANEL_LOCK = 5006;

        /// <summary>
        /// Document Box Information
        /// </summary>
        public static readonly int DOCUMENT_BOX = 5007;

        /// <summary>
        /// A public field that the Get/Set methods also use, so both routes change the same value.
        /// Nothing restricts it to the color constants.
        /// </summary>
        public Int32 color = COLOR_UNKNOWN;

        /// <summary>
        /// null until SetOptions is called. Holds option codes such as DUPLEX (2000) or
        /// STAPLE_OUTPUT (3003).
        /// </summary>
        public Int32[] options;

        public Int32 GetColor()
        {
            return color;
        }

        public void SetColor(Int32 color)
        {
            this.color = color;
        }

        public Int32[] GetOptions()
        {
            // Returns the stored array itself, so a caller can change its contents.
            return options;
        }

        public void SetOptions(Int32[] options)
        {
            // Stores the caller's array reference, so later changes to that array show up here.
            this.options = options;
        }
    }
}
