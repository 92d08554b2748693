/*
 * Rotation quaternion with X, Y, Z as the vector part and W as the scalar part. Values are built
 * with Rotation or YawPitchRoll, combined with the * operator, applied to vectors with Transform,
 * blended with Slerp or Average, and turned back into axis-angle or Euler angles. Several methods
 * assume unit length, which Normalize restores; equality treats q and -q as the same rotation.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.Core {
    public struct Quaternion(float X, float Y, float Z, float W) {
        public float X = X, Y = Y, Z = Z, W = W;

        /// <summary>
        /// Parameterless new Quaternion() yields identity, but default(Quaternion) and array
        /// elements stay all zero, because struct defaults bypass this constructor.
        /// </summary>
        public Quaternion() : this(0, 0, 0, 1) { }

        public Quaternion(Float3 Vector) : this(Vector.X, Vector.Y, Vector.Z, 0) { }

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

        public readonly float DotProduct(Quaternion Q) {
            return X * Q.X + Y * Q.Y + Z * Q.Z + W * Q.W;
        }

        /// <summary>
        /// Also true when every component matches the negated component of the other, since q and
        /// -q describe the same rotation.
        /// </summary>
        public static bool operator ==(Quaternion A, Quaternion B) {
            return (Const.SameValue(A.X, B.X, 0.0001f) && Const.SameValue(A.Y, B.Y, 0.0001f) && Const.SameValue(A.Z, B.Z, 0.0001f) && Const.SameValue(A.W, B.W, 0.0001f)) ||
                   (Const.SameValue(A.X, -B.X, 0.0001f) && Const.SameValue(A.Y, -B.Y, 0.0001f) && Const.SameValue(A.Z, -B.Z, 0.0001f) && Const.SameValue(A.W, -B.W, 0.0001f));
        }

        public static bool operator !=(Quaternion A, Quaternion B) {
            return !(A == B);
        }

        public override readonly bool Equals(object? Obj) {
            return Obj is Quaternion q && this == q;
        }

        public override readonly int GetHashCode() {
            return HashCode.Combine(X, Y, Z, W);
        }

        /// <summary>
        /// Returns the Hamilton product Q2·Q1, so with Transform, Q1 * Q2 applies Q1 first and then
        /// Q2. Example: Rotation(Z, a) * Rotation(X, b) rolls before pitching.
        /// </summary>
        public static Quaternion operator *(Quaternion Q1, Quaternion Q2) {
            return new Quaternion(
                        X: Q2.W * Q1.X + Q2.X * Q1.W + Q2.Y * Q1.Z - Q2.Z * Q1.Y,
                        Y: Q2.W * Q1.Y + Q2.Y * Q1.W + Q2.Z * Q1.X - Q2.X * Q1.Z,
                        Z: Q2.W * Q1.Z + Q2.Z * Q1.W + Q2.X * Q1.Y - Q2.Y * Q1.X,
                        W: Q2.W * Q1.W - Q2.X * Q1.X - Q2.Y * Q1.Y - Q2.Z * Q1.Z
                    );
        }

        /// <summary>
        /// Conjugate: this equals the true inverse only for unit-length quaternions.
        /// </summary>
        public readonly Quaternion Inverse() {
            return new Quaternion(-X, -Y, -Z, W);
        }

        public readonly float Magnitude() {
            return System.MathF.Sqrt(X * X + Y * Y + Z * Z + W * W);
        }

        public readonly Quaternion Normalize() {
            float magnitude = Magnitude();
            // A near-zero length cannot define a direction, so identity is returned instead of
            // dividing.
            if (magnitude < 1e-12f)
                return Identity;
            magnitude = 1f / magnitude;
            return new Quaternion(X * magnitude, Y * magnitude, Z * magnitude, W * magnitude);
        }

        /// <summary>
        /// Angle is in radians and is halved before sin/cos, as the axis-angle form requires; e.g.
        /// Angle π about Y gives about (0,1,0,0).
        /// </summary>
        public static Quaternion Rotation(Float3 Axis, float Angle) {
            Angle *= 0.5f;
            var sinHalfAngle = System.MathF.Sin(Angle);
            var normalizedAxis = Axis.Normalize();
            return new Quaternion(
                normalizedAxis.X * sinHalfAngle,
                normalizedAxis.Y * sinHalfAngle,
                normalizedAxis.Z * sinHalfAngle,
                System.MathF.Cos(Angle)
            );
        }

        public readonly Quaternion Slerp(Quaternion Target, float T) {
            var dot = (double)DotProduct(Target);
            // q and -q are the same rotation; flipping Target when the dot is negative makes the
            // blend take the shorter arc.
            if (dot < 0f) {
                Target = new Quaternion(-Target.X, -Target.Y, -Target.Z, -Target.W);
                dot = -dot;
            }

            // When the two are nearly parallel, sinTheta approaches zero, so a normalized linear
            // blend replaces the division.
            if (dot > 0.9995) {
                return new Quaternion(
                    X + T * (Target.X - X),
                    Y + T * (Target.Y - Y),
                    Z + T * (Target.Z - Z),
                    W + T * (Target.W - W)
                ).Normalize();
            }

            var theta = System.Math.Acos(dot);
            var sinTheta = System.Math.Sin(theta);
            var scale1 = System.Math.Sin((1f - T) * theta) / sinTheta;
            var scale2 = System.Math.Sin(T * theta) / sinTheta;
            return new Quaternion(
                (float)(scale1 * X + scale2 * Target.X),
                (float)(scale1 * Y + scale2 * Target.Y),
                (float)(scale1 * Z + scale2 * Target.Z),
                (float)(scale1 * W + scale2 * Target.W)
            );
        }

        /// <summary>
        /// Rotates Vector by this unit quaternion using v + 2w(q×v) + q×(2·q×v), which equals
        /// q·v·q* without building the full quaternion products.
        /// </summary>
        public readonly Float3 Transform(Float3 Vector) {
            var quatVec = new Float3(X, Y, Z);
            var t = quatVec.CrossProduct(Vector) * 2f;
            return Vector + t * W + quatVec.CrossProduct(t);
        }

        public readonly void ToAxisAngle(out Float3 Axis, out float Angle) {
            var length = System.MathF.Sqrt(X * X + Y * Y + Z * Z);
            // With no vector part, as for identity, the axis is arbitrary, so X is reported; Angle
            // comes from 2·acos(W) and lies in 0..2π radians.
            Axis = length > 1e-6f ? new Float3(X / length, Y / length, Z / length) : Float3.XAxis;
            Angle = System.MathF.Acos(Const.EnsureRange(W, -1f, 1f)) * 2f;
        }

        public readonly string ToString2() {
            return string.Format("X:{0} Y:{1} Z:{2} W:{3}", Const.Fixed(X, 2), Const.Fixed(Y, 2), Const.Fixed(Z, 2), Const.Fixed(W, 2));
        }

        public override readonly string ToString() {
            return ToString2();
        }

        public readonly Float3 ToYawPitchRoll() {
            var result = new Float3();

            // Pitch comes from 2(wx - yz), clamped so that rounding cannot push Asin outside its
            // domain.
            float sinpCos = 2f * (W * X - Y * Z);
            sinpCos = Const.EnsureRange(sinpCos, -1f, 1f);
            result.Pitch = System.MathF.Asin(sinpCos);

            // Near ±90° pitch, yaw and roll turn about the same axis (gimbal lock), so roll is set
            // to 0 and yaw carries the whole remaining turn.
            if (System.MathF.Abs(sinpCos) < 0.9999f) {
                result.Yaw = System.MathF.Atan2(2f * (X * Z + W * Y), 1f - 2f * (X * X + Y * Y));
                result.Roll = System.MathF.Atan2(2f * (X * Y + W * Z), 1f - 2f * (X * X + Z * Z));
            } else {
                result.Yaw = System.MathF.Atan2(2f * (W * Y - X * Z), 1f - 2f * (Y * Y + Z * Z));
                result.Roll = 0;
            }

            return result;
        }

        public static Quaternion YawPitchRoll(float Yaw, float Pitch, float Roll) {
            // Under this * order the product applies roll about Z first, then pitch about X, then
            // yaw about Y; all angles are in radians.
            return Rotation(Float3.ZAxis, Roll) * Rotation(Float3.XAxis, Pitch) * Rotation(Float3.YAxis, Yaw);
        }

        public static Quaternion YawPitchRoll(Float3 Values) {
            return YawPitchRoll(Values.Yaw, Values.Pitch, Values.Roll);
        }

        public readonly Float3 ToEuler() {
            var tmp = ToYawPitchRoll();
            var result = new Float3 {
                Pitch = (float)(tmp.Pitch * Const.RAD2DEG),
                Yaw = (float)(tmp.Yaw * Const.RAD2DEG),
                Roll = (float)(tmp.Roll * Const.RAD2DEG),
            };
            return result;
        }
        /// <summary>
        /// Sums the components, flipping any quaternion whose dot with the first is negative, then
        /// normalizes; e.g. q and -q sum to 2q, which normalizes back to q. Dividing by count does
        /// not change the normalized result, a sum of near-zero length becomes identity through
        /// Normalize, and an empty list returns identity at once.
        /// </summary>
        public static Quaternion Average(IReadOnlyList<Quaternion> Quats) {
            int count = Quats.Count;
            if (count == 0)
                return new Quaternion(0, 0, 0, 1);

            float x = 0, y = 0, z = 0, w = 0;

            for (int i = 0; i < count; i++) {
                // If this quaternion forms an acute angle with the first in the list, we can add it as is.
                // Otherwise, it should be negated to ensure the correct contribution.
                if (i > 0 && Quats[0].DotProduct(Quats[i]) < 0) {
                    x -= Quats[i].X;
                    y -= Quats[i].Y;
                    z -= Quats[i].Z;
                    w -= Quats[i].W;
                } else {
                    x += Quats[i].X;
                    y += Quats[i].Y;
                    z += Quats[i].Z;
                    w += Quats[i].W;
                }
            }

            // Normalize the resulting quaternion to ensure it's a unit quaternion
            return new Quaternion(x / count, y / count, z / count, w / count).Normalize();
        }

        public static Quaternion Identity => new(0, 0, 0, 1);
    }
}
