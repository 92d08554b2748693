/*
 * Four-component float vector that doubles as an RGBA color and can be built from a Float3 plus a
 * fourth value. Operators act per component, and equality compares each component within 0.0001.
 * Normalize scales all four components, while ToVector3 drops back to three.
 */
using System;

namespace Zentevik.Core {
    public struct Float4(float X, float Y, float Z, float W) {
        public float X = X, Y = Y, Z = Z, W = W;

        public Float4(Float3 Vector, float Value) : this(Vector.X, Vector.Y, Vector.Z, Value) { }
        /// <summary>
        /// Uses 1 for W, e.g. (2,3,4) becomes (2,3,4,1).
        /// </summary>
        public Float4(Float3 Vector) : this(Vector, 1f) { }

        public float R { readonly get => X; set => X = value; }
        public float G { readonly get => Y; set => Y = value; }
        public float B { readonly get => Z; set => Z = value; }
        public float A { readonly get => W; set => W = value; }

        /// <summary>
        /// Index 0..3 maps to X, Y, Z, W; any other value throws IndexOutOfRangeException.
        /// </summary>
        public float this[int Index] {
            readonly get => Index switch {
                        0 => X,
                        1 => Y,
                        2 => Z,
                        3 => W,
                        _ => throw new IndexOutOfRangeException()
                    };
            set {
                switch (Index) {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    case 3: W = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static Float4 operator +(Float4 A, Float4 B) {
            return new Float4(A.X + B.X, A.Y + B.Y, A.Z + B.Z, A.W + B.W);
        }

        public static Float4 operator -(Float4 A, Float4 B) {
            return new Float4(A.X - B.X, A.Y - B.Y, A.Z - B.Z, A.W - B.W);
        }

        public static bool operator ==(Float4 A, Float4 B) {
            return Const.SameValue(A.X, B.X, 0.0001f) && Const.SameValue(A.Y, B.Y, 0.0001f) && Const.SameValue(A.Z, B.Z, 0.0001f) && Const.SameValue(A.W, B.W, 0.0001f);
        }

        public static bool operator !=(Float4 A, Float4 B) {
            return !(A == B);
        }

        public override readonly bool Equals(object? Obj) {
            return Obj is Float4 f && this == f;
        }

        public override readonly int GetHashCode() {
            return HashCode.Combine(X, Y, Z, W);
        }

        /// <summary>
        /// Scales all four components, W included, to unit length; e.g. (0,3,0,4) has length 5 and
        /// becomes (0,0.6,0,0.8). A zero vector is returned unchanged.
        /// </summary>
        public readonly Float4 Normalize() {
            float magnitude = System.MathF.Sqrt(X * X + Y * Y + Z * Z + W * W);
            if (magnitude == 0) return this;
            float invMag = 1f / magnitude;
            return new Float4(X * invMag, Y * invMag, Z * invMag, W * invMag);
        }

        /// <summary>
        /// Drops W without dividing by it.
        /// </summary>
        public readonly Float3 ToVector3() {
            return new Float3(X, Y, Z);
        }

        public static Float4 Zero => new(0f, 0f, 0f, 0f);
        /// <summary>
        /// Unlike Zero, W is 1 here, matching the layout of Quaternion.Identity.
        /// </summary>
        public static Float4 Identity => new(0f, 0f, 0f, 1f);
        public static Float4 XAxis => new(1f, 0f, 0f, 0f);
        public static Float4 YAxis => new(0f, 1f, 0f, 0f);
        public static Float4 ZAxis => new(0f, 0f, 1f, 0f);
    }
}
