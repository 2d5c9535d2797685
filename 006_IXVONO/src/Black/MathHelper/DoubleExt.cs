using System;

namespace IXVONO.Black.MathHelper
{
    public static class DoubleExt
    {
        /// <summary>
        /// True when the two values agree to three decimal places.
        /// </summary>
        public static bool Equals3DigitPrecision(this double value, double other)
        {
            return Math.Abs(value - other) < 0.001;
        }
    }
}
