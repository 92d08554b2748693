/*
 * Spherical coordinates: Theta is the angle in the XZ plane measured from +X toward +Z, Phi is the
 * angle down from +Y, both in radians, and Radius is the length.
 */
using System;

namespace Zentevik.Core {
    public struct Spheric(float Theta, float Phi, float Radius) {
        public float Theta = Theta, Phi = Phi, Radius = Radius;

        /// <summary>
        /// Zero X and Z leave Theta at 0, and a zero vector leaves Phi at 0; e.g. (0,2,0) gives
        /// Theta 0, Phi 0, Radius 2.
        /// </summary>
        public Spheric(Float3 Vector) : this(0, 0, Vector.Magnitude()) {
            if (Vector.X != 0 || Vector.Z != 0) Theta = System.MathF.Atan2(Vector.Z, Vector.X);
            if (Radius != 0) Phi = System.MathF.Acos(Const.EnsureRange(Vector.Y / Radius, -1, 1));
        }

        public readonly Float3 ToVector() {
            var result = new Float3 {
                X = Radius * System.MathF.Cos(Theta) * System.MathF.Sin(Phi),
                Y = Radius * System.MathF.Cos(Phi),
                Z = Radius * System.MathF.Sin(Theta) * System.MathF.Sin(Phi)
            };
            return result;
        }
    }
}
