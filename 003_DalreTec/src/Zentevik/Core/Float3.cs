/*
 * Three-component float vector used as a position, a direction, an RGB color or pitch/yaw/roll
 * angles, with all aliases sharing the X, Y, Z fields. Arithmetic operators work component by
 * component, including the vector-by-vector multiply, and equality compares each component within
 * 0.0001. Normalize underlies Project and DeltaRotationToTarget, and DeltaRotationToTarget turns
 * an offset into pitch and yaw in radians.
 */
using System;
using System.Text;

namespace Zentevik.Core {
    public struct Float3(float X, float Y, float Z) {
        public float X = X, Y = Y, Z = Z;

        public float R { readonly get => X; set => X = value; }
        public float G { readonly get => Y; set => Y = value; }
        public float B { readonly get => Z; set => Z = value; }

        public float Pitch { readonly get => X; set => X = value; }
        public float Yaw { readonly get => Y; set => Y = value; }
        public float Roll { readonly get => Z; set => Z = value; }

        public float this[int Index] {
            readonly get => Index switch {
                0 => X,
                1 => Y,
                2 => Z,
                _ => throw new IndexOutOfRangeException(),
            };

            set {
                switch (Index) {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static Float3 operator +(Float3 A, Float3 B) {
            return new Float3(A.X + B.X, A.Y + B.Y, A.Z + B.Z);
        }

        public static Float3 operator -(Float3 A, Float3 B) {
            return new Float3(A.X - B.X, A.Y - B.Y, A.Z - B.Z);
        }

        public static Float3 operator /(Float3 V, float Scalar) {
            return new Float3(V.X / Scalar, V.Y / Scalar, V.Z / Scalar);
        }

        public static Float3 operator *(Float3 V, float Factor) {
            return new Float3(V.X * Factor, V.Y * Factor, V.Z * Factor);
        }

        /// <summary>
        /// Component-wise product, not a dot or cross product; e.g. (1,2,3)*(2,2,2) = (2,4,6).
        /// </summary>
        public static Float3 operator *(Float3 A, Float3 B) {
            return new Float3(A.X * B.X, A.Y * B.Y, A.Z * B.Z);
        }

        /// <summary>
        /// Tolerant per component, so values differing by up to 0.0001 compare equal.
        /// </summary>
        public static bool operator ==(Float3 A, Float3 B) {
            return Const.SameValue(A.X, B.X, 0.0001f) && Const.SameValue(A.Y, B.Y, 0.0001f) && Const.SameValue(A.Z, B.Z, 0.0001f);
        }

        public static bool operator !=(Float3 A, Float3 B) {
            return !(A == B);
        }

        public override readonly bool Equals(object? Obj) {
            return Obj is Float3 f && this == f;
        }

        public override readonly int GetHashCode() {
            return HashCode.Combine(X, Y, Z);
        }

        /// <summary>
        /// Normalizes the offset to Target, then takes pitch as the negated arcsine of its Y and
        /// yaw as atan2(X, Z), measured from +Z, in radians. Example: a target straight along +Z
        /// gives (0,0,0), and one directly above gives pitch -π/2. Y is clamped so that rounding
        /// past ±1 cannot make Asin return NaN; if Target equals this point, the zero offset yields
        /// all-zero angles.
        /// </summary>
        public readonly Float3 DeltaRotationToTarget(Float3 Target) {
            var direction = (Target - this).Normalize();
            return new Float3 {
                Pitch = -System.MathF.Asin(Const.EnsureRange(direction.Y, -1f, 1f)),
                Yaw = System.MathF.Atan2(direction.X, direction.Z),
                Roll = 0f
            };
        }

        public readonly Float3 Invert() {
            return new Float3(-X, -Y, -Z);
        }

        /// <summary>
        /// Negates only the named axis; any other VectorAxis value returns an unchanged copy.
        /// </summary>
        public readonly Float3 Invert(VectorAxis Axis) {
            var result = this;
            switch (Axis) {
                case VectorAxis.vaX:
                    result.X = -result.X;
                    break;
                case VectorAxis.vaY:
                    result.Y = -result.Y;
                    break;
                case VectorAxis.vaZ:
                    result.Z = -result.Z;
                    break;
            }
            return result;
        }

        public readonly float Magnitude() {
            return System.MathF.Sqrt(X * X + Y * Y + Z * Z);
        }

        public readonly Float3 Normalize() {
            float magnitude = Magnitude();
            // A zero vector is returned as is rather than divided by zero.
            if (magnitude == 0) return this;
            float invMag = 1f / magnitude;
            return new Float3(X * invMag, Y * invMag, Z * invMag);
        }

        public readonly Float3 CrossProduct(Float3 Vector) {
            return new Float3(
                Y * Vector.Z - Z * Vector.Y,
                Z * Vector.X - X * Vector.Z,
                X * Vector.Y - Y * Vector.X);
        }

        public readonly float DotProduct(Float3 Vector) {
            return X * Vector.X + Y * Vector.Y + Z * Vector.Z;
        }

        /// <summary>
        /// Moves this point Distance units along Vector's direction; the length of Vector itself is
        /// ignored.
        /// </summary>
        public readonly Float3 Project(Float3 Vector, float Distance) {
            return this + Vector.Normalize() * Distance;
        }

        public readonly string ToString2() {
            return string.Format("X:{0} Y:{1} Z:{2}", Const.Fixed(X, 2), Const.Fixed(Y, 2), Const.Fixed(Z, 2));
        }

        /// <summary>
        /// Writes X, Y and Z as 12 bytes in BitConverter's machine byte order, then emits them last
        /// byte first, so the text is 24 hex digits with Z first; on little-endian machines each
        /// float reads as big-endian.
        /// </summary>
        public readonly string ToHex() {
            Span<byte> buffer = stackalloc byte[12];
            BitConverter.TryWriteBytes(buffer[..4], X);
            BitConverter.TryWriteBytes(buffer[4..8], Y);
            BitConverter.TryWriteBytes(buffer[8..], Z);

            var oledText = new StringBuilder();
            for (int j = buffer.Length - 1; j >= 0; j--)
                oledText.Append(Const.ByteToHex(buffer[j]));
            return oledText.ToString();
        }

        public override readonly string ToString() {
            return ToString2();
        }

        public static Float3 Zero => new(0f, 0f, 0f);
        public static Float3 One => new(1f, 1f, 1f);
        public static Float3 XAxis => new(1f, 0f, 0f);
        public static Float3 YAxis => new(0f, 1f, 0f);
        public static Float3 ZAxis => new(0f, 0f, 1f);
    }
}
