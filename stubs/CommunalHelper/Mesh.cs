// Stand-in for CommunalHelper's mesh type: the vertices and triangles a Shape3D draws.
using Microsoft.Xna.Framework;

namespace Celeste.Mod.CommunalHelper;

public struct MeshVertex
{
    public Vector3 Position;
    public Color Color;
    public Vector3 Normal;

    public MeshVertex(Vector3 position, Color color, Vector3 normal)
    {
        Position = position;
        Color = color;
        Normal = normal;
    }
}

public class Mesh
{
    public MeshVertex[] Vertices;
    /// <summary>Three vertex indices per triangle, counter-clockwise seen from outside.</summary>
    public int[] Indices;

    public Mesh(MeshVertex[] vertices, int[] indices)
    {
        Vertices = vertices;
        Indices = indices;
    }
}
