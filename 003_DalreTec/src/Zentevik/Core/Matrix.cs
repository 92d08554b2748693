/*
 * Implements a 4x4 single-precision matrix for 3D transforms using row vectors: a point is
 * multiplied as v * M. The translation therefore sits in the W row (WX, WY, WZ), and in a product
 * A * B the transform A is applied first. The sixteen fields are laid out row-major, and the
 * indexer reads them by offset from XX, so index = Row * 4 + Col. Factory methods build rotation,
 * scaling, translation, view and quaternion matrices. Transform and TransformNormal apply a matrix
 * to vectors, while the Extract* methods, ToQuaternion, TryInvert and NormalMatrix take a composed
 * matrix apart again.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace Zentevik.Core;

public partial struct Matrix
{
    /// <summary>
    /// Uses the explicit parameterless constructor below, so this is the identity; default(Matrix)
    /// would instead be all zeros.
    /// </summary>
    public static Matrix Identity => new Matrix();

    /// <summary>
    /// Field order matters: the indexer reads these sixteen floats as one row-major run starting at
    /// XX, so reordering or inserting fields changes what every index means.
    /// </summary>
    public float XX, XY, XZ, XW;
    public float YX, YY, YZ, YW;
    public float ZX, ZY, ZZ, ZW;
    public float WX, WY, WZ, WW;

    public Matrix() : this(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f)
    {
    }

    public Matrix(float m11, float m12, float m13, float m14,
                  float m21, float m22, float m23, float m24,
                  float m31, float m32, float m33, float m34,
                  float m41, float m42, float m43, float m44)
    {
        XX = m11; XY = m12; XZ = m13; XW = m14;
        YX = m21; YY = m22; YZ = m23; YW = m24;
        ZX = m31; ZY = m32; ZZ = m33; ZW = m34;
        WX = m41; WY = m42; WZ = m43; WW = m44;
    }

    /// <summary>
    /// Row-by-column product: MR[i,j] is the sum over k of M1[i,k] * M2[k,j]. With row vectors, v *
    /// (M1 * M2) applies M1 first, so Scaling * Rotation * Translation scales, then rotates, then
    /// moves.
    /// </summary>
    public static Matrix operator *(Matrix M1, Matrix M2)
    {
        Matrix MR = new Matrix();

        MR.XX = M1.XX * M2.XX + M1.XY * M2.YX + M1.XZ * M2.ZX + M1.XW * M2.WX;
        MR.XY = M1.XX * M2.XY + M1.XY * M2.YY + M1.XZ * M2.ZY + M1.XW * M2.WY;
        MR.XZ = M1.XX * M2.XZ + M1.XY * M2.YZ + M1.XZ * M2.ZZ + M1.XW * M2.WZ;
        MR.XW = M1.XX * M2.XW + M1.XY * M2.YW + M1.XZ * M2.ZW + M1.XW * M2.WW;

        MR.YX = M1.YX * M2.XX + M1.YY * M2.YX + M1.YZ * M2.ZX + M1.YW * M2.WX;
        MR.YY = M1.YX * M2.XY + M1.YY * M2.YY + M1.YZ * M2.ZY + M1.YW * M2.WY;
        MR.YZ = M1.YX * M2.XZ + M1.YY * M2.YZ + M1.YZ * M2.ZZ + M1.YW * M2.WZ;
        MR.YW = M1.YX * M2.XW + M1.YY * M2.YW + M1.YZ * M2.ZW + M1.YW * M2.WW;

        MR.ZX = M1.ZX * M2.XX + M1.ZY * M2.YX + M1.ZZ * M2.ZX + M1.ZW * M2.WX;
        MR.ZY = M1.ZX * M2.XY + M1.ZY * M2.YY + M1.ZZ * M2.ZY + M1.ZW * M2.WY;
        MR.ZZ = M1.ZX * M2.XZ + M1.ZY * M2.YZ + M1.ZZ * M2.ZZ + M1.ZW * M2.WZ;
        MR.ZW = M1.ZX * M2.XW + M1.ZY * M2.YW + M1.ZZ * M2.ZW + M1.ZW * M2.WW;

        MR.WX = M1.WX * M2.XX + M1.WY * M2.YX + M1.WZ * M2.ZX + M1.WW * M2.WX;
        MR.WY = M1.WX * M2.XY + M1.WY * M2.YY + M1.WZ * M2.ZY + M1.WW * M2.WY;
        MR.WZ = M1.WX * M2.XZ + M1.WY * M2.YZ + M1.WZ * M2.ZZ + M1.WW * M2.WZ;
        MR.WW = M1.WX * M2.XW + M1.WY * M2.YW + M1.WZ * M2.ZW + M1.WW * M2.WW;

        return MR;
    }

    public float M11
    {
        get => XX;
        set => XX = value;
    }

    public float M12
    {
        get => XY;
        set => XY = value;
    }

    public float M13
    {
        get => XZ;
        set => XZ = value;
    }

    public float M14
    {
        get => XW;
        set => XW = value;
    }

    public float M21
    {
        get => YX;
        set => YX = value;
    }

    public float M22
    {
        get => YY;
        set => YY = value;
    }

    public float M23
    {
        get => YZ;
        set => YZ = value;
    }

    public float M24
    {
        get => YW;
        set => YW = value;
    }

    public float M31
    {
        get => ZX;
        set => ZX = value;
    }

    public float M32
    {
        get => ZY;
        set => ZY = value;
    }

    public float M33
    {
        get => ZZ;
        set => ZZ = value;
    }

    public float M34
    {
        get => ZW;
        set => ZW = value;
    }

    public float M41
    {
        get => WX;
        set => WX = value;
    }

    public float M42
    {
        get => WY;
        set => WY = value;
    }

    public float M43
    {
        get => WZ;
        set => WZ = value;
    }

    public float M44
    {
        get => WW;
        set => WW = value;
    }

    public float this[int Index]
    {
        get
        {
            // The unsigned cast turns negative indices into large values, so one comparison
            // rejects both -1 and 16.
            if ((uint)Index > 15U) throw new IndexOutOfRangeException();
            // Steps Index floats past XX by reference; index 13 is WY (row 3, column 1).
            return Unsafe.Add(ref Unsafe.AsRef(in XX), Index);
        }
        set
        {
            if ((uint)Index > 15U) throw new IndexOutOfRangeException();
            Unsafe.Add(ref XX, Index) = value;
        }
    }

    public float GetItem(int Row, int Col)
    {
        return this[Row * 4 + Col];
    }

    public void SetItem(int Row, int Col, float Value)
    {
        this[Row * 4 + Col] = Value;
    }

    /// <summary>
    /// Axis-angle (Rodrigues) rotation laid out for row vectors, with Angle in radians. The axis is
    /// normalized first, so its length does not matter. Example: axis Z and angle π/2 give XX = 0
    /// and XY = 1, so (1,0,0) transforms to (0,1,0).
    /// </summary>
    public static Matrix Rotation(Float3 Axis, float Angle)
    {
        var sin = Math.Sin(Angle);
        var cos = Math.Cos(Angle);
        var inv = 1f - cos;
        Axis = Axis.Normalize();

        Matrix MR = new Matrix();

        MR.XX = (float)(inv * Axis.X * Axis.X + cos);
        MR.XY = (float)(inv * Axis.X * Axis.Y + Axis.Z * sin);
        MR.XZ = (float)(inv * Axis.X * Axis.Z - Axis.Y * sin);

        MR.YX = (float)(inv * Axis.X * Axis.Y - Axis.Z * sin);
        MR.YY = (float)(inv * Axis.Y * Axis.Y + cos);
        MR.YZ = (float)(inv * Axis.Y * Axis.Z + Axis.X * sin);

        MR.ZX = (float)(inv * Axis.X * Axis.Z + Axis.Y * sin);
        MR.ZY = (float)(inv * Axis.Y * Axis.Z - Axis.X * sin);
        MR.ZZ = (float)(inv * Axis.Z * Axis.Z + cos);

        MR.WW = 1f;

        return MR;
    }

    public static Matrix Scaling(Float3 Factor)
    {
        Matrix MR = Identity;

        MR.XX = Factor.X;
        MR.YY = Factor.Y;
        MR.ZZ = Factor.Z;
        MR.WW = 1f;

        return MR;
    }

    public static Matrix Translation(Float3 Vector)
    {
        Matrix MR = Identity;

        // The translation goes in the W row because points are multiplied as row vectors with w =
        // 1.
        MR.WX = Vector.X;
        MR.WY = Vector.Y;
        MR.WZ = Vector.Z;

        return MR;
    }

    /// <summary>
    /// Builds a view matrix. Right, TrueUp and Forward become the columns of the upper 3x3, and the
    /// W row holds minus their dot products with Eye, so Eye itself transforms to the origin.
    /// Example (left-hand): Eye (0,0,-5), At at the origin and Up = Y give Forward (0,0,1), Right
    /// (1,0,0), TrueUp (0,1,0) and WZ = 5, so the origin transforms to (0,0,5).
    /// </summary>
    public static Matrix LookAt(Float3 Eye, Float3 At, Float3 Up, AxisConvention Convention = AxisConvention.acLeftHand)
    {
        // Left-hand makes Forward point from Eye toward At; right-hand makes it point from At back
        // toward Eye.
        Float3 Forward = Convention == AxisConvention.acRightHand ? (Eye - At).Normalize() : (At - Eye).Normalize();
        // A forward vector shorter than 1e-6 is replaced by the Z axis so that a basis can still
        // be built.
        if (Forward.Magnitude() < 1e-6f)
            Forward = Float3.ZAxis;

        Float3 Right = Up.CrossProduct(Forward);

        if (Right.Magnitude() < 1e-6f)
        {
            // Forward och Up är nästan parallella (t.ex. kollar rakt upp/ned).
            // Välj en alternativ Up som inte är parallell med Forward.
            Float3 AltUp = Math.Abs(Up.Normalize().DotProduct(Float3.ZAxis)) < 0.9f
                ? Float3.ZAxis
                : Float3.YAxis;
            // The sign of the substitute up depends on whether Forward leans toward Up, and it
            // decides the sign of Right in this degenerate case.
            if (Forward.DotProduct(Up) > 0f)
                AltUp = AltUp.Invert();
            Right = AltUp.CrossProduct(Forward);
        }

        // Right is normalized before TrueUp is computed, so TrueUp is also unit length, since
        // Forward and Right are then perpendicular unit vectors.
        Right = Right.Normalize();

        Float3 TrueUp = Forward.CrossProduct(Right);

        Matrix MR = Identity;

        MR.XX = Right.X;
        MR.YX = Right.Y;
        MR.ZX = Right.Z;
        MR.XW = 0f;

        MR.XY = TrueUp.X;
        MR.YY = TrueUp.Y;
        MR.ZY = TrueUp.Z;
        MR.YW = 0f;

        MR.XZ = Forward.X;
        MR.YZ = Forward.Y;
        MR.ZZ = Forward.Z;
        MR.ZW = 0f;

        MR.WX = -Right.DotProduct(Eye);
        MR.WY = -TrueUp.DotProduct(Eye);
        MR.WZ = -Forward.DotProduct(Eye);
        MR.WW = 1f;

        return MR;
    }

    /// <summary>
    /// Angles are in radians. Roll is applied first, then pitch, then yaw, because the matrices are
    /// multiplied in that order with row vectors. A zero angle skips its multiplication.
    /// </summary>
    public static Matrix YawPitchRoll(float Yaw, float Pitch, float Roll)
    {
        Matrix MR = Identity;

        if (Roll != 0)
            MR *= Rotation(Float3.ZAxis, Roll);

        if (Pitch != 0)
            MR *= Rotation(Float3.XAxis, Pitch);

        if (Yaw != 0)
            MR *= Rotation(Float3.YAxis, Yaw);

        return MR;
    }

    /// <summary>
    /// Gives a pure rotation only for a unit quaternion; a non-unit Q also scales the result. The
    /// layout is the row-vector form used by Rotation, and the W row and column stay as in the
    /// identity.
    /// </summary>
    public static Matrix FromQuaternion(Quaternion Q)
    {
        Matrix MR = Identity;

        float XX = Q.X * Q.X;
        float YY = Q.Y * Q.Y;
        float ZZ = Q.Z * Q.Z;
        float XY = Q.X * Q.Y;
        float XZ = Q.X * Q.Z;
        float YZ = Q.Y * Q.Z;
        float WX = Q.W * Q.X;
        float WY = Q.W * Q.Y;
        float WZ = Q.W * Q.Z;

        MR.XX = 1f - 2f * (YY + ZZ);
        MR.XY = 2f * (XY + WZ);
        MR.XZ = 2f * (XZ - WY);
        MR.XW = 0f;
        MR.YX = 2f * (XY - WZ);
        MR.YY = 1f - 2f * (XX + ZZ);
        MR.YZ = 2f * (YZ + WX);
        MR.YW = 0f;
        MR.ZX = 2f * (XZ + WY);
        MR.ZY = 2f * (YZ - WX);
        MR.ZZ = 1f - 2f * (XX + YY);
        MR.ZW = 0f;
        MR.WX = 0f;
        MR.WY = 0f;
        MR.WZ = 0f;
        MR.WW = 1f;

        return MR;
    }

    /// <summary>
    /// Treats the vector as a point with w = 1, so the W-row translation is added. The W column is
    /// ignored and no perspective divide is done.
    /// </summary>
    public Float3 Transform(Float3 Vector)
    {
        // (v.x, v.y, v.z, 1) * this  →  rad-vektor: v[i] * M[i,j]. Spalterna: X= (X,Y,Z,W), Y, Z; W inkluderad.
        return new Float3(Vector.X * XX + Vector.Y * YX + Vector.Z * ZX + 1f * WX,
                          Vector.X * XY + Vector.Y * YY + Vector.Z * ZY + 1f * WY,
                          Vector.X * XZ + Vector.Y * YZ + Vector.Z * ZZ + 1f * WZ);
    }

    /// <summary>
    /// Full four-component product: w = 0 drops the translation and w = 1 includes it.
    /// </summary>
    public Float4 Transform(Float4 Vector)
    {
        // (V.x, V.y, V.z, V.w) * this  →  rad-vektor: V[i] * M[i,j]. Spalterna: X= (X,Y,Z,W), Y, Z, W.
        return new Float4(Vector.X * XX + Vector.Y * YX + Vector.Z * ZX + Vector.W * WX,
                          Vector.X * XY + Vector.Y * YY + Vector.Z * ZY + Vector.W * WY,
                          Vector.X * XZ + Vector.Y * YZ + Vector.Z * ZZ + Vector.W * WZ,
                          Vector.X * XW + Vector.Y * YW + Vector.Z * ZW + Vector.W * WW);
    }

    // Extrahera rotationen (övre vänstra 3x3-delen) som quaternion.
    public Quaternion ToQuaternion()
    {
        // this[row, col]: M11 = M[0,0] = XX, M12 = M[0,1] = XY, M13 = M[0,2] = XZ, M21 = M[1,0] = YX, M22 = M[1,1] = YY, M23 = M[1,2] = YZ,
        // M31 = M[2,0] = ZX, M32 = M[2,1] = ZY, M33 = M[2,2] = ZZ.
        float X, Y, Z, W, S;

        // Branches on the largest of the trace and the diagonal entries so that S, the divisor,
        // stays large; a small S would magnify rounding. Assumes the upper 3x3 has no scaling.
        // Example: the identity gives Trace 3, S = 4, W = 1 and X = Y = Z = 0.
        float Trace = M11 + M22 + M33;
        if (Trace > 0)
        {
            // Positiv trace: använd diagonala elementen
            S = MathF.Sqrt(Trace + 1.0f) * 2; // S = 4 * W
            W = 0.25f * S;
            X = (M23 - M32) / S;
            Y = (M31 - M13) / S;
            Z = (M12 - M21) / S;
        }
        else if (M11 > M22 && M11 > M33)
        {
            S = MathF.Sqrt(1.0f + M11 - M22 - M33) * 2; // S = 4 * X
            W = (M23 - M32) / S;
            X = 0.25f * S;
            Y = (M12 + M21) / S;
            Z = (M13 + M31) / S;
        }
        else if (M22 > M33)
        {
            S = MathF.Sqrt(1.0f + M22 - M11 - M33) * 2; // S = 4 * Y
            W = (M31 - M13) / S;
            X = (M12 + M21) / S;
            Y = 0.25f * S;
            Z = (M23 + M32) / S;
        }
        else
        {
            S = MathF.Sqrt(1.0f + M33 - M11 - M22) * 2; // S = 4 * Z
            W = (M12 - M21) / S;
            X = (M13 + M31) / S;
            Y = (M23 + M32) / S;
            Z = 0.25f * S;
        }

        return new Quaternion(X, Y, Z, W);
    }

    
    /// <summary>
    /// Each row's length is its scale factor, because with Scaling * Rotation row i is the rotated
    /// axis times factor i; Scaling(2,3,4) composed with any rotation gives back (2,3,4). Signs are
    /// lost, so a negative factor comes back positive.
    /// </summary>
    public Float3 ExtractScaling()
    {
        // Beräkna skalfaktorer genom att mäta längden på varje rad
        Float3 Scaling = new Float3(
            MathF.Sqrt(XX * XX + XY * XY + XZ * XZ), // Xscale (X-axis)
            MathF.Sqrt(YX * YX + YY * YY + YZ * YZ), // Yscale (Y-axis)
            MathF.Sqrt(ZX * ZX + ZY * ZY + ZZ * ZZ)  // Zscale (Z-axis)
        );

        return Scaling;
    }

    /// <summary>
    /// Returns Euler angles in radians in the Pitch, Yaw and Roll components, after dividing each
    /// row by its scale. A zero scale factor returns Float3.Zero because that row cannot be
    /// normalized.
    /// </summary>
    public Float3 ExtractRotation()
    {
        // Först, extrahera skalan
        Float3 Scaling = ExtractScaling();

        // Justera matrisens element med skalfaktorerna för att normalisera rotationskomponenterna
        if (Scaling.X == 0 || Scaling.Y == 0 || Scaling.Z == 0)
            return Float3.Zero;

        float M11 = XX / Scaling.X;
        float M12 = XY / Scaling.X;
        float M13 = XZ / Scaling.X;

        float M22 = YY / Scaling.Y;

        float M31 = ZX / Scaling.Z;
        float M32 = ZY / Scaling.Z;
        float M33 = ZZ / Scaling.Z;

        // Rotation i Euler-vinklar
        Float3 Euler = new Float3();

        // Asin returns NaN outside [-1, 1], so -M32 is passed through Const.EnsureRange with
        // bounds -1 and 1 first, since rounding can push it slightly past ±1.
        float SinPitch = Const.EnsureRange(-M32, -1f, 1f);

        // Pitch (X-axis rotation)
        Euler.Pitch = MathF.Asin(SinPitch);

        // Kontrollera om vi är nära gimbal lock
        if (MathF.Abs(SinPitch) < 0.9999f)
        {
            // Yaw (Y-axis rotation)
            Euler.Yaw = MathF.Atan2(M31, M33);

            // Roll (Z-axis rotation)
            Euler.Roll = MathF.Atan2(M12, M22);
        }
        else
        {
            // Yaw (Y-axis rotation)
            Euler.Yaw = MathF.Atan2(-M13, M11);

            // Roll (Z-axis rotation)
            Euler.Roll = 0;
        }

        return Euler;
    }

    public Float3 ExtractTranslation()
    {
        return new Float3(WX, WY, WZ);
    }

    /// <summary>
    /// Produces one line per row; each entry is labelled with its row and column letters (for
    /// example "WX:" for the X translation) and formatted by Const.Fixed with 3, and each row ends
    /// with CRLF.
    /// </summary>
    public string ToString2()
    {
        var SB = new StringBuilder();
        for (int Y = 0; Y < 4; Y++)
        {
            for (int X = 0; X < 4; X++)
                SB.Append("XYZW"[Y]).Append("XYZW"[X]).Append(':').Append(Const.Fixed(GetItem(Y, X), 3)).Append(' ');
            SB.Append("\r\n");
        }
        return SB.ToString();
    }

    public override string ToString()
    {
        return ToString2();
    }

    public Matrix Transpose()
    {
        // Transponera matrisen (rader blir kolumner)
        return new Matrix(
            XX, YX, ZX, WX,
            XY, YY, ZY, WY,
            XZ, YZ, ZZ, WZ,
            XW, YW, ZW, WW
        );
    }

    /// <summary>
    /// Returns the identity for a singular matrix; callers that must detect that case use
    /// TryInvert.
    /// </summary>
    public Matrix Invert() => TryInvert(out var Inv) ? Inv : Identity;

    /// <summary>
    /// Computes the adjugate by cofactor expansion over a row-major copy. The determinant is row 0
    /// of the matrix times column 0 of the adjugate, and the adjugate is then scaled by 1/Det.
    /// </summary>
    public bool TryInvert(out Matrix Inverse)
    {
        Span<float> Mat = stackalloc float[16];
        Span<float> Inv = stackalloc float[16];

        // The copy lets the formulas address element (Row, Col) as Mat[Row * 4 + Col].
        for (int Index = 0; Index < 16; Index++)
            Mat[Index] = this[Index];

        // Beräkna matrisens inverse manuellt
        Inv[0] = Mat[5] * Mat[10] * Mat[15] - Mat[5] * Mat[11] * Mat[14] - Mat[9] * Mat[6] * Mat[15] + Mat[9] * Mat[7] * Mat[14] + Mat[13] * Mat[6] * Mat[11] - Mat[13] * Mat[7] * Mat[10];
        Inv[4] = -Mat[4] * Mat[10] * Mat[15] + Mat[4] * Mat[11] * Mat[14] + Mat[8] * Mat[6] * Mat[15] - Mat[8] * Mat[7] * Mat[14] - Mat[12] * Mat[6] * Mat[11] + Mat[12] * Mat[7] * Mat[10];
        Inv[8] = Mat[4] * Mat[9] * Mat[15] - Mat[4] * Mat[11] * Mat[13] - Mat[8] * Mat[5] * Mat[15] + Mat[8] * Mat[7] * Mat[13] + Mat[12] * Mat[5] * Mat[11] - Mat[12] * Mat[7] * Mat[9];
        Inv[12] = -Mat[4] * Mat[9] * Mat[14] + Mat[4] * Mat[10] * Mat[13] + Mat[8] * Mat[5] * Mat[14] - Mat[8] * Mat[6] * Mat[13] - Mat[12] * Mat[5] * Mat[10] + Mat[12] * Mat[6] * Mat[9];

        Inv[1] = -Mat[1] * Mat[10] * Mat[15] + Mat[1] * Mat[11] * Mat[14] + Mat[9] * Mat[2] * Mat[15] - Mat[9] * Mat[3] * Mat[14] - Mat[13] * Mat[2] * Mat[11] + Mat[13] * Mat[3] * Mat[10];
        Inv[5] = Mat[0] * Mat[10] * Mat[15] - Mat[0] * Mat[11] * Mat[14] - Mat[8] * Mat[2] * Mat[15] + Mat[8] * Mat[3] * Mat[14] + Mat[12] * Mat[2] * Mat[11] - Mat[12] * Mat[3] * Mat[10];
        Inv[9] = -Mat[0] * Mat[9] * Mat[15] + Mat[0] * Mat[11] * Mat[13] + Mat[8] * Mat[1] * Mat[15] - Mat[8] * Mat[3] * Mat[13] - Mat[12] * Mat[1] * Mat[11] + Mat[12] * Mat[3] * Mat[9];
        Inv[13] = Mat[0] * Mat[9] * Mat[14] - Mat[0] * Mat[10] * Mat[13] - Mat[8] * Mat[1] * Mat[14] + Mat[8] * Mat[2] * Mat[13] + Mat[12] * Mat[1] * Mat[10] - Mat[12] * Mat[2] * Mat[9];

        Inv[2] = Mat[1] * Mat[6] * Mat[15] - Mat[1] * Mat[7] * Mat[14] - Mat[5] * Mat[2] * Mat[15] + Mat[5] * Mat[3] * Mat[14] + Mat[13] * Mat[2] * Mat[7] - Mat[13] * Mat[3] * Mat[6];
        Inv[6] = -Mat[0] * Mat[6] * Mat[15] + Mat[0] * Mat[7] * Mat[14] + Mat[4] * Mat[2] * Mat[15] - Mat[4] * Mat[3] * Mat[14] - Mat[12] * Mat[2] * Mat[7] + Mat[12] * Mat[3] * Mat[6];
        Inv[10] = Mat[0] * Mat[5] * Mat[15] - Mat[0] * Mat[7] * Mat[13] - Mat[4] * Mat[1] * Mat[15] + Mat[4] * Mat[3] * Mat[13] + Mat[12] * Mat[1] * Mat[7] - Mat[12] * Mat[3] * Mat[5];
        Inv[14] = -Mat[0] * Mat[5] * Mat[14] + Mat[0] * Mat[6] * Mat[13] + Mat[4] * Mat[1] * Mat[14] - Mat[4] * Mat[2] * Mat[13] - Mat[12] * Mat[1] * Mat[6] + Mat[12] * Mat[2] * Mat[5];

        Inv[3] = -Mat[1] * Mat[6] * Mat[11] + Mat[1] * Mat[7] * Mat[10] + Mat[5] * Mat[2] * Mat[11] - Mat[5] * Mat[3] * Mat[10] - Mat[9] * Mat[2] * Mat[7] + Mat[9] * Mat[3] * Mat[6];
        Inv[7] = Mat[0] * Mat[6] * Mat[11] - Mat[0] * Mat[7] * Mat[10] - Mat[4] * Mat[2] * Mat[11] + Mat[4] * Mat[3] * Mat[10] + Mat[8] * Mat[2] * Mat[7] - Mat[8] * Mat[3] * Mat[6];
        Inv[11] = -Mat[0] * Mat[5] * Mat[11] + Mat[0] * Mat[7] * Mat[9] + Mat[4] * Mat[1] * Mat[11] - Mat[4] * Mat[3] * Mat[9] - Mat[8] * Mat[1] * Mat[7] + Mat[8] * Mat[3] * Mat[5];
        Inv[15] = Mat[0] * Mat[5] * Mat[10] - Mat[0] * Mat[6] * Mat[9] - Mat[4] * Mat[1] * Mat[10] + Mat[4] * Mat[2] * Mat[9] + Mat[8] * Mat[1] * Mat[6] - Mat[8] * Mat[2] * Mat[5];

        // Beräkna determinanten
        float Det = Mat[0] * Inv[0] + Mat[1] * Inv[4] + Mat[2] * Inv[8] + Mat[3] * Inv[12];

        // A determinant below 1e-12 in magnitude counts as singular; Scaling(1e-5, 1e-5, 1e-5) has
        // determinant 1e-15 and fails. Inverse is set to the identity so the out parameter is
        // always assigned.
        if (MathF.Abs(Det) < 1E-12f)
        {
            Inverse = Identity; // Kan inte invertera
            return false;
        }

        // Normalisera inversen med determinanten
        Det = 1.0f / Det;
        // Starts from the identity, but all sixteen entries are overwritten below.
        Inverse = new Matrix();
        for (int Index = 0; Index < 16; Index++)
            Inverse[Index] = Inv[Index] * Det;

        return true;
    }

    /// <summary>
    /// Determinant of the upper 3x3 only, ignoring translation and the W column.
    /// </summary>
    public float Determinant3()
    {
        return XX * (YY * ZZ - YZ * ZY) - XY * (YX * ZZ - YZ * ZX) + XZ * (YX * ZY - YY * ZX);
    }

    /// <summary>
    /// Fills the upper 3x3 with the cofactors of the upper 3x3. These equal Determinant3 times the
    /// inverse transpose, the matrix that keeps normals perpendicular to surfaces under row-vector
    /// transforms. The result is not unit scale: Scaling(2,2,2) gives a diagonal of 4, i.e. 8 times
    /// 1/2, so normals need normalizing afterwards, which TransformNormal does.
    /// </summary>
    public Matrix NormalMatrix()
    {
        // Beräkna normalmatrisen ur kofaktorerna för den övre vänstra 3x3 delen
        Matrix NormalMatrix = Identity;

        NormalMatrix.XX = YY * ZZ - YZ * ZY;
        NormalMatrix.XY = YZ * ZX - YX * ZZ;
        NormalMatrix.XZ = YX * ZY - YY * ZX;

        NormalMatrix.YX = XZ * ZY - XY * ZZ;
        NormalMatrix.YY = XX * ZZ - XZ * ZX;
        NormalMatrix.YZ = XY * ZX - XX * ZY;

        NormalMatrix.ZX = XY * YZ - XZ * YY;
        NormalMatrix.ZY = XZ * YX - XX * YZ;
        NormalMatrix.ZZ = XX * YY - XY * YX;

        // Om negativ determinant, byt tecken
        if (Determinant3() < 0)
        {
            // Byt tecken på alla element i 3x3-delen
            for (int Index = 0; Index < 12; Index++)
                if ((Index + 1) % 4 != 0)
                    NormalMatrix[Index] = -NormalMatrix[Index];
        }

        return NormalMatrix;
    }

    /// <summary>
    /// Applies only the upper 3x3, so translation never affects a normal, then normalizes the
    /// result.
    /// </summary>
    public Float3 TransformNormal(Float3 Normal)
    {
        // Transformera normalen med matrisens övre vänstra 3x3 del
        Float3 TransformedNormal = new Float3(
            Normal.X * XX + Normal.Y * YX + Normal.Z * ZX,
            Normal.X * XY + Normal.Y * YY + Normal.Z * ZY,
            Normal.X * XZ + Normal.Y * YZ + Normal.Z * ZZ
        );

        // Normalisera den transformerade normalen med längden
        float Length = MathF.Sqrt(TransformedNormal.X * TransformedNormal.X + TransformedNormal.Y * TransformedNormal.Y + TransformedNormal.Z * TransformedNormal.Z);
        // A zero length, for example from a zero scale factor, falls back to (0,1,0) instead of
        // dividing by zero.
        if (Length > 0)
            return new Float3(TransformedNormal.X / Length, TransformedNormal.Y / Length, TransformedNormal.Z / Length);
        else
            return new Float3(0, 1, 0); // Om längden är noll, använd upp-vektorn
    }
}
