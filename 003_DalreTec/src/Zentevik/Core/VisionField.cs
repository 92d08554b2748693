/*
 * Four angular limits of a view (left, right, up, down), compared exactly rather than with the
 * 0.0001 tolerance the vector types use.
 */
using System;

namespace Zentevik.Core {
    public struct VisionField(float Left, float Right, float Up, float Down) {
        public float Left = Left, Right = Right, Up = Up, Down = Down;

        public static bool operator == (VisionField A, VisionField B) {
            return A.Left == B.Left && A.Right == B.Right && A.Up == B.Up && A.Down == B.Down;
        }

        public static bool operator != (VisionField A, VisionField B) {
            return !(A == B);
        }

        public override bool Equals(object? Obj) {
            return Obj is VisionField vf && this == vf;
        }

        public override int GetHashCode() {
            return HashCode.Combine(Left, Right, Up, Down);
        }

        /// <summary>
        /// Symmetric default: Left and Down are the negatives of Right and Up.
        /// </summary>
        public static VisionField Default => new(-0.7854f, 0.7854f, 0.5236f, -0.5236f);
    }
}
