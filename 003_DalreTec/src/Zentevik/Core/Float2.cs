/*
 * Two-component float vector whose X and Y are also exposed as texture coordinates (U, Vt) and as
 * pitch/yaw angles; each alias reads and writes the same two fields, so they are not separate
 * storage.
 */
using System;

namespace Zentevik.Core {
    public struct Float2(float X, float Y) {
        public float X = X, Y = Y;

        public float U { readonly get => X; set => X = value; }
        public float Vt { readonly get => Y; set => Y = value; }

        public float Pitch { readonly get => X; set => X = value; }
        public float Yaw { readonly get => Y; set => Y = value; }

        public float this[int Index] {
            readonly get => Index switch {
                0 => X,
                1 => Y,
                _ => throw new IndexOutOfRangeException()
            };
            set {
                if (Index == 0) X = value;
                else if (Index == 1) Y = value;
                else throw new IndexOutOfRangeException();
            }
        }

        public static Float2 operator /(Float2 V, float Scalar) {
            return new Float2(V.X / Scalar, V.Y / Scalar);
        }

        /// <summary>
        /// Mirrors each flagged component inside the 0..1 range as 1 - value, e.g. U 0.25 becomes
        /// 0.75 when the X flag is set; unflagged components are copied unchanged.
        /// </summary>
        public readonly Float2 Flip(VectorAxes Axes) {
            var result = this;
            if ((Axes & VectorAxes.vaXBit) != 0) result.X = 1 - result.X;
            if ((Axes & VectorAxes.vaYBit) != 0) result.Y = 1 - result.Y;
            return result;
        }

        public static Float2 Zero => new(0f, 0f);
    }
}
