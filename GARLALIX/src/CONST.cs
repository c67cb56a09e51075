namespace GARLALIX
{
    // Constants

    internal static class CONST
    {
        // X limits.
        public const int X_POS_MIN = 0;
        /// <summary>
        /// The horizontal range 0 to 399 gives 400 dot columns.
        /// </summary>
        public const int X_POS_MAX = 399;
        /// <summary>
        /// Nutrition content runs from 16 to 384, leaving 16 dots at each side of the 0 to 399
        /// range.
        /// </summary>
        public const int LF_MARG_NUTRI = 16;
        public const int RT_MARG_NUTRI = 384;
        public const int Y_START_PREP = 8;
        public const int Y_START_COMBO = 20;

        public const int X_LAND_NUTRI_LF_BORDER = 408;

        // Y limits.
        public const int Y_LAND_MIN = 1;
        public const int Y_LAND_MAX = 400;
        public const int Y_LAND_TOP_PRINTABLE_MARG = 7;     // Printable area is at dot-row 7 at the earliest, looking down the column.
        public const int Y_LAND_BOT_PRINTABLE_MARG = 394;       // Looking down the column dot-row 394 is the last printable row in landscape format.
        /// <summary>
        /// Equals 394 - 7 + 1, the rows from the top to the bottom printable margin inclusive.
        /// </summary>
        public const int Y_LAND_PRINTABLE_HEIGHT = 388;

        public const int NUTRI_PORT_LIN_BOX_WIDTH = 393;

        public const int NUTRI_LAND_LIN_MIN_BOX_WIDTH_REG = 243;
        /// <summary>
        /// Holds the same value as the regular width.
        /// </summary>
        public const int NUTRI_LAND_LIN_MIN_BOX_WIDTH_SM = 243;
        public const int NUTRI_LAND_LIN_MIN_BOX_WIDTH_SMALLEST = 172;

        public const int MIN_LAND_ABBREV_FOOT_WIDTH = 150;

        // Height in dots.
        public const int HEIGHT_AA = 16;
        public const int HEIGHT_AB = 22;
        public const int HEIGHT_AD = 31;
        /// <summary>
        /// The height names follow the font constants below; the ATD2529 height uses the second
        /// number of its "25,29" size.
        /// </summary>
        public const int HEIGHT_ATD60 = 60;
        public const int HEIGHT_ATB40B = 40;
        public const int HEIGHT_ATD2529 = 29;
        public const int HEIGHT_ATD27 = 27;
        public const int HEIGHT_ATC27 = 27;
        public const int HEIGHT_ATD22 = 22;
        public const int HEIGHT_ATC22 = 22;
        public const int HEIGHT_ATD20 = 20;
        public const int HEIGHT_ATC20 = 20;
        public const int HEIGHT_ATA18 = 18;
        public const int HEIGHT_ATB19 = 19;
        public const int HEIGHT_NEXT_PARA = 9;      // used to advance to the next paragraph.
        /// <summary>
        /// Not a whole number of dots, unlike the other heights.
        /// </summary>
        public const double HEIGHT_2X2 = 50.9;       // Used as the w and h of the "best by" date code box

        // FONTS //

        public static PrintFont FONT_ATA18 = new PrintFont("ATA", "18,18", "0");
        public static PrintFont FONT_ATB19 = new PrintFont("ATB", "19,19", "0");
        public static PrintFont FONT_ATC20 = new PrintFont("ATC", "20,20", "0");
        public static PrintFont FONT_ATD20 = new PrintFont("ATD", "20,20", "0");
        public static PrintFont FONT_ATC22 = new PrintFont("ATC", "22,22", "0");
        public static PrintFont FONT_ATD22 = new PrintFont("ATD", "22,22", "0");
        public static PrintFont FONT_ATC27 = new PrintFont("ATC", "27,27", "0");
        public static PrintFont FONT_ATD27 = new PrintFont("ATD", "27,27", "0");
        /// <summary>
        /// Unlike the other sized fonts, its two size numbers differ.
        /// </summary>
        public static PrintFont FONT_ATD2529 = new PrintFont("ATD", "25,29", "0");
        public static PrintFont FONT_ATB40B = new PrintFont("ATB", "40,40", "0B");
        public static PrintFont FONT_ATD60 = new PrintFont("ATD", "60,60", "0");
        /// <summary>
        /// These fonts are built with a name only, without the size and style arguments.
        /// </summary>
        public static PrintFont FONT_AA = new PrintFont("AA");
        public static PrintFont FONT_AB = new PrintFont("AB");
        public static PrintFont FONT_AD = new PrintFont("AD");

        // Header defaults.

        public static string EMPTY_HEADER_PORT = "\r\n\r\n\r\n.                                  .";     // Used to reserve space in the header area
        public static string EMPTY_HEADER_LAND = "\r\n\r\n.                                  .";      // Used to reserve space in the header area


        /// <summary>
        /// Initial StringBuilder capacity; it only avoids early regrowth and does not cap the
        /// length.
        /// </summary>
        public static int STR_BLDR_INI_CAP = 2048;

        // Nutrion label constants.

        public static int PERF_SEG_DOTS = 228;
        /// <summary>
        /// Dots and millimetres describe the same segment, e.g. 228 / 28.5 = 8 dots per mm.
        /// </summary>
        public static double PERF_SEG_MM = 28.5;                    // Segment spacing.
        public static double PERF_BLACK_MM = 2.3;
    }
}
