/*
 * Holds shared numeric constants and small helpers used by the vector types: tolerant float
 * comparison, clamping, and number formatting that does not depend on the current culture.
 */
using System;
using System.Globalization;

namespace Zentevik.Core {
    public static class Const {
        public const double PI = 3.141592653589793;
        public const double PIDIV2 = 1.5707963267948966;
        public const double PI2 = 6.283185307179586;
        public const double DEG2RAD = 0.017453292519943295;
        public const double RAD2DEG = 57.29577951308232;
        /// <summary>
        /// Reciprocal of COL2RGB (1/255), turning a 0..255 channel value into the 0..1 range.
        /// </summary>
        public const double RGB2COL = 0.00392156862745098;
        public const double COL2RGB = 255d;

        /// <summary>
        /// Inclusive: a difference exactly equal to Epsilon counts as the same value.
        /// </summary>
        public static bool SameValue(float A, float B, float Epsilon) {
            return Math.Abs(A - B) <= Epsilon;
        }

        public static float EnsureRange(float Value, float Min, float Max) {
            return Value < Min ? Min : Value > Max ? Max : Value;
        }

        /// <summary>
        /// The invariant culture keeps a dot as the decimal separator; e.g. Fixed(1.5f, 2) gives
        /// "1.50".
        /// </summary>
        internal static string Fixed(float Value, int Digits) {
            return Value.ToString("F" + Digits, CultureInfo.InvariantCulture);
        }

        public static string ByteToHex(byte Value) {
            return Value.ToString("X2", CultureInfo.InvariantCulture);
        }
    }
}
