/*
 * Holds the numeric codes for cutter modes and paper types. Other code, such as the orientation
 * switch in MediaType, compares these codes with values read from mapping files.
 */
using System;

namespace TorteNia.Classes.Printers.Definitions
{
    /// <summary>
    /// Unlike PaperTypes, these are static UInt32 fields rather than constants, and the class has
    /// no access modifier, so it is internal to its assembly.
    /// </summary>
    class CutterMode
    {
        public static UInt32 CUTTER_MODE_STANDARD = 0;
        public static UInt32 CUTTER_MODE_NONSCRAP = 1;
        public static UInt32 CUTTER_MODE_2INCHCUT = 120;
    }
    public class PaperTypes
    {
        public const int CSP_L = 1;
        public const int CSP_2L = 2;
        public const int CSP_PC = 3;
        public const int CSP_A5 = 4;
        public const int CSP_A5W = 5;
        public const int CSP_PCx2 = 6;
        public const int CSP_Lx2 = 7;
        public const int CSP_PC_REWIND = 8;
        public const int CSP_L_REWIND = 9;
        public const int CSP_8X10 = 31;
        public const int CSP_8X12 = 32;
        public const int CSP_8X4 = 33;
        public const int CSP_8X5 = 34;
        public const int CSP_8X6 = 35;
        public const int CSP_8X8 = 36;
        public const int CSP_8X4X2 = 37;
        public const int CSP_8X5X2 = 38;
        public const int CSP_8X6X2 = 39;
        public const int CSP_8X5_8X4 = 40;
        public const int CSP_8X6_8X4 = 41;
        public const int CSP_8X6_8X5 = 42;
        public const int CSP_8X8_8X4 = 43;
        public const int CSP_8X4_X3 = 44;

        /// <summary>
        /// The cut-paper variants here are their roll codes plus 100: 31 becomes 131, 32 becomes
        /// 132 and 39 becomes 139.
        /// </summary>
        public const int CSP_8x10_CutPaper = 131;
        public const int CSP_8x12_CutPaper = 132;
        public const int CSP_8x6x2_CutPaper = 139;

        /// <summary>
        /// These three have no roll code below 100; their duplex counterparts below add 100 and
        /// 200, as in 151, 251, 351.
        /// </summary>
        public const int CSP_8x10_50_CutPaper = 151;
        public const int CSP_8x10_75_CutPaper = 152;
        public const int CSP_8x4x3_CutPaper = 153;

        /// <summary>
        /// Front-side duplex codes add 200 to the roll code, and the rear-side block from 331 adds
        /// 300, so the 8x10 family is 31, 131, 231 and 331.
        /// </summary>
        public const int CSP_8x10_DuplexCutPaper_F = 231;
        public const int CSP_8x12_DuplexCutPaper_F = 232;
        public const int CSP_8x6x2_DuplexCutPaper_F = 239;

        public const int CSP_8x10_50_DuplexCutPaper_F = 251;
        public const int CSP_8x10_75_DuplexCutPaper_F = 252;
        public const int CSP_8x4x3_DuplexCutPaper_F = 253;

        public const int CSP_8x10_DuplexCutPape_R = 331;
        public const int CSP_8x12_DuplexCutPaper_R = 332;
        public const int CSP_8x6x2_DuplexCutPaper_R = 339;

        public const int CSP_8x10_50_DuplexCutPaper_R = 351;
        public const int CSP_8x10_75_DuplexCutPaper_R = 352;
        public const int CSP_8x4x3_DuplexCutPaper_R = 353;

        /// <summary>
        /// Listed out of order but following the same pattern: 154, 254 and 354.
        /// </summary>
        public const int CSP_4x4x2x3_CutPaper = 154;
        public const int CSP_4x4x2x3_DuplexCutPaper_F = 254;
        public const int CSP_4x4x2x3_DuplexCutPaper_R = 354;

        /// <summary>
        /// Greater than every paper code above; the highest is 354.
        /// </summary>
        public const int CSP_MAXPAPER = 360;
    }
}
