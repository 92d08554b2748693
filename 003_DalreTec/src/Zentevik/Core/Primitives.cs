/*
 * Defines a line segment and a triangle in 3D, each with indexed access to its vertices, plus
 * triangle queries for ray hits and plane projection. Normals come from the cross product of two
 * edges, so the winding order V1, V2, V3 decides which side they face. ProjectPoint and the
 * segment test build on that normal. The second TestRay uses the Möller–Trumbore method with its
 * own determinant.
 */
namespace Zentevik.Core;

public partial struct Line
{
    public Float3 V1;
    public Float3 V2;

    public Line(Float3 V1, Float3 V2)
    {
        this.V1 = V1;
        this.V2 = V2;
    }

    public Float3 this[int Index]
    {
        readonly get => Index switch
        {
            0 => V1,
            1 => V2,
            _ => throw new IndexOutOfRangeException(),
        };
        set
        {
            switch (Index)
            {
                case 0:
                    V1 = value;
                    break;
                case 1:
                    V2 = value;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }

}

public partial struct Triangle
{
    public static Triangle Zero => new Triangle();

    public Float3 V1;
    public Float3 V2;
    public Float3 V3;

    public Triangle(Float3 V1, Float3 V2, Float3 V3)
    {
        this.V1 = V1;
        this.V2 = V2;
        this.V3 = V3;
    }

    public Float3 this[int Index]
    {
        readonly get => Index switch
        {
            0 => V1,
            1 => V2,
            2 => V3,
            _ => throw new IndexOutOfRangeException(),
        };
        set
        {
            switch (Index)
            {
                case 0:
                    V1 = value;
                    break;
                case 1:
                    V2 = value;
                    break;
                case 2:
                    V3 = value;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// The normal is (V2 - V1) × (V3 - V1), normalized. For V1 (0,0,0), V2 (1,0,0) and V3 (0,1,0)
    /// it is (0,0,1); swapping V2 and V3 reverses it.
    /// </summary>
    public static Float3 GetNormal(Float3 V1, Float3 V2, Float3 V3)
    {
        Float3 L1 = V2 - V1;
        L1 = L1.CrossProduct(V3 - V1);
        return L1.Normalize();
    }

    public readonly Float3 GetNormal()
    {
        return GetNormal(V1, V2, V3);
    }

    /// <summary>
    /// Moves Point along the normal by its signed distance to the triangle's plane. That gives the
    /// nearest point on the unbounded plane, which may lie outside the triangle.
    /// </summary>
    public readonly Float3 ProjectPoint(Float3 Point)
    {
        var N = this.GetNormal();
        return Point - (N * (Point - V1).DotProduct(N));
    }

    /// <summary>
    /// Tests the segment from Ray.V1 to Ray.V2, not an infinite ray. The ends must lie strictly on
    /// opposite sides of the plane, so a segment that only touches the plane or lies in it misses.
    /// </summary>
    public readonly bool TestRay(Line Ray, out Float3 WorldPos)
    {
        WorldPos = new Float3();

        var Normal = this.GetNormal();
        var DistOrg = (Ray.V1 - V1).DotProduct(Normal);
        var DistDest = (Ray.V2 - V1).DotProduct(Normal);
        // Båda finns på samma sida av trianglens plan
        if (DistOrg * DistDest >= 0)
            return false;
        if (DistOrg == DistDest)
            return false;

        // Interpolates to where the signed distance is zero; with DistOrg -1 and DistDest 3 the
        // factor is 1/4.
        var P = Ray.V1 + (Ray.V2 - Ray.V1) * (-DistOrg / (DistDest - DistOrg));
        // In each edge check, Normal × edge points toward the triangle's interior, so a negative
        // dot product puts P outside that edge. Points exactly on an edge count as hits.
        var CrossProduct = Normal.CrossProduct(V2 - V1);
        if (CrossProduct.DotProduct(P - V1) < 0)
            return false;
        CrossProduct = Normal.CrossProduct(V3 - V2);
        if (CrossProduct.DotProduct(P - V2) < 0)
            return false;
        CrossProduct = Normal.CrossProduct(V1 - V3);
        if (CrossProduct.DotProduct(P - V1) < 0)
            return false;

        WorldPos = P;
        return true;
    }

    // Möller–Trumbore
    public readonly bool TestRay(Float3 Origin, Float3 Direction, out Float2 Texcoord, out float Distance)
    {
        // Hits either winding: a negative determinant is made positive by flipping Tvec, which
        // leaves U, V and T the same after division. Texcoord returns the barycentric weights (U
        // for V2, V for V3). Distance is measured in units of Direction's length, so the hit point
        // is Origin + Direction * Distance.
        Texcoord = new Float2();
        Distance = 0f;

        var Edge1 = V2 - V1;
        var Edge2 = V3 - V1;

        Float3 Pvec = Direction.CrossProduct(Edge2);
        float DetA = Edge1.DotProduct(Pvec);
        Float3 Tvec;

        if (DetA > 0)
            Tvec = Origin - V1;
        else
        {
            Tvec = V1 - Origin;
            DetA = -DetA;
        }
        // A determinant below 0.0001 means the ray is nearly parallel to the plane or the triangle
        // is degenerate, and it counts as a miss.
        if (DetA < 0.0001f)
            return false;

        // U and V are compared with DetA before dividing, which is the same as checking 0 ≤ u ≤ 1
        // and u + v ≤ 1, without a division for early rejections.
        float U = Tvec.DotProduct(Pvec);
        if (U < 0 || U > DetA)
            return false;

        Float3 Qvec = Tvec.CrossProduct(Edge1);
        float V = Direction.DotProduct(Qvec);
        if (V < 0 || U + V > DetA)
            return false;

        float T = Edge2.DotProduct(Qvec);
        float InvDetA = 1.0f / DetA;
        T *= InvDetA;
        U *= InvDetA;
        V *= InvDetA;

        // A hit behind the origin is rejected; T = 0 counts as a hit.
        if (T < 0)
            return false;

        Texcoord = new Float2(U, V);
        Distance = T;
        return true;
    }
}
