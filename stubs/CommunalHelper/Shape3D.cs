// Stand-in for CommunalHelper's Shape3D component: draws a mesh in 3D; here it only keeps its state.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CommunalHelper.Components;

public class Shape3D : Component
{
    public Mesh Mesh;
    /// <summary>Offset from the entity, in px.</summary>
    public Vector3 Position;
    public Matrix Matrix = Matrix.Identity;
    public MTexture Texture;
    public float HighlightStrength;
    public float RainbowMix;
    public int Depth;
    public Color Tint = Color.White;

    public Shape3D(Mesh mesh) : base(false, true)
    {
        Mesh = mesh;
    }

    public void SetTint(Color tint)
    {
        Tint = tint;
    }
}
