/*
 * Keeps an object's position, rotation quaternion and scale, and turns them into a world matrix
 * only when needed. Every mutator that changes something sets two flags. FDirty makes the next
 * GetMatrix or Forward call rebuild the cached matrices. FChanged stays set until GetMatrix
 * returns the matrix, so a consumer can poll Changed to decide whether to fetch it again. The
 * matrix applies scale first, then rotation, then translation, following Matrix's row-vector
 * order.
 */
namespace Zentevik.Core;

public class Transform
{
    /// <summary>
    /// Cleared only by GetMatrix; reading Forward rebuilds the matrix but leaves this flag set.
    /// </summary>
    public bool Changed => FChanged;

    public Float3 Position
    {
        get => FPosition;
        set => SetPosition(value);
    }

    public Quaternion Rotation
    {
        get => FRotation;
        set => SetRotation(value);
    }

    public Float3 Scaling
    {
        get => FScaling;
        set => SetScaling(value);
    }

    /// <summary>
    /// Local +Z rotated by the current rotation, refreshed only when the transform is dirty.
    /// </summary>
    public Float3 Forward
    {
        get
        {
            if (FDirty)
                UpdateMatrix();
            return FForward;
        }
    }

    private bool FChanged = false;
    private bool FDirty = false;

    private Float3 FForward = Float3.ZAxis;
    private Float3 FPosition = Float3.Zero;
    private Quaternion FRotation = Quaternion.Identity;
    private Float3 FScaling = Float3.One;
    private Matrix FRotationMatrix = Matrix.Identity;
    private Matrix FMatrix = Matrix.Identity;

    public Transform()
    {

    }

    /// <summary>
    /// Builds the matrix at once, so FDirty stays false. FChanged also stays false, so a new
    /// instance does not report a change.
    /// </summary>
    public Transform(Float3 Position, Quaternion Rotation, Float3 Scaling)
    {
        this.FPosition = Position;
        this.FRotation = Rotation;
        this.FScaling = Scaling;
        this.UpdateMatrix();
    }

    public Matrix GetMatrix()
    {
        if (FDirty)
            UpdateMatrix();

        // Fetching the matrix marks the change as consumed.
        FChanged = false;
        return FMatrix;
    }

    /// <summary>
    /// Returns early when everything is already at its default, so no change is reported.
    /// </summary>
    public void Reset()
    {
        if (FPosition == Float3.Zero && FRotation == Quaternion.Identity && FScaling == Float3.One)
            return;

        FPosition = Float3.Zero;
        FRotation = Quaternion.Identity;
        FScaling = Float3.One;
        FChanged = true;
        FDirty = true;
    }

    /// <summary>
    /// Always flags a change, even for a zero offset.
    /// </summary>
    public void Translate(float X, float Y, float Z)
    {
        FPosition += new Float3(X, Y, Z);
        
        FChanged = true;
        FDirty = true;
    }

    public void Rotate(float Yaw, float Pitch, float Roll, bool Global = false)
    {
        var R = Quaternion.YawPitchRoll(Yaw, Pitch, Roll);
        // Global decides whether R is multiplied onto the right or the left of the current
        // rotation.
        FRotation = Global ? FRotation * R : R * FRotation;

        FChanged = true;
        FDirty = true;
    }

    /// <summary>
    /// Alignar transformens framåtriktning (positiv Z) mot en position i världen.
    /// </summary>
    public void PointTo(Float3 Target)
    {
        // Invertera matrisen och omvandla till en kvartion för rotation.
        var MRotation = Matrix.LookAt(FPosition, Target, Float3.YAxis).Invert();
        // LookAt (left-hand, Y up) gives a view matrix from world space into this transform's
        // space. Its inverse maps local +Z onto the direction toward Target. ToQuaternion reads
        // only the upper 3x3, so the inverse's translation is dropped.
        FRotation = MRotation.ToQuaternion().Normalize();

        FChanged = true;
        FDirty = true;
    }

    /// <summary>
    /// Multiplies the current scale per axis, so calling Scale(2,1,1) twice gives an X scale of 4.
    /// </summary>
    public void Scale(float X, float Y, float Z)
    {
        FScaling *= new Float3(X, Y, Z);

        FChanged = true;
        FDirty = true;
    }

    /// <summary>
    /// Skalar transformen likformigt så att objektet får en viss storlek.
    /// 
    /// ObjectSize: objektets fulla dimensioner som en vektor (Float3).
    /// VisibleSize: den storlek objektet ska anpassas till.
    /// Fill: andel av storleken som objektet ska täcka, typiskt 0.5 till 0.8.
    /// </summary>
    public void ScaleToFit(Float3 ObjectSize, float VisibleSize, float Fill = 0.75f)
    {
        // Uses the diagonal length of ObjectSize: (3,4,0) gives 5, and with VisibleSize 10 and
        // Fill 0.75 the scale becomes 1.5. The scale is replaced, not multiplied. A zero or
        // negative size leaves it unchanged.
        float Size = ObjectSize.Magnitude();
        if (Size <= 0 || VisibleSize <= 0)
            return;

        float S = Fill * VisibleSize / Size;
        SetScaling(new Float3(S, S, S));
    }

    public void SetPosition(Float3 Position)
    {
        // An equal value returns early, so assigning an unchanged value does not flag a change.
        if (Position == FPosition)
            return;

        FPosition = Position;

        FChanged = true;
        FDirty = true;
    }

    public void SetRotation(Quaternion Rotation)
    {
        if (Rotation == FRotation)
            return;

        FRotation = Rotation;
        
        FChanged = true;
        FDirty = true;
    }

    public void SetScaling(Float3 Scaling)
    {
        if (Scaling == FScaling)
            return;

        FScaling = Scaling;
        
        FChanged = true;
        FDirty = true;
    }

    public void UpdateMatrix()
    {
        FForward = FRotation.Transform(Float3.ZAxis);
        FRotationMatrix = Matrix.FromQuaternion(FRotation);
        // Scaling, then rotation, then translation, because with row vectors the left operand is
        // applied first.
        FMatrix = Matrix.Scaling(FScaling) * FRotationMatrix * Matrix.Translation(FPosition);
        // Leaves FChanged as it is; only GetMatrix clears it.
        FDirty = false;
    }
}
