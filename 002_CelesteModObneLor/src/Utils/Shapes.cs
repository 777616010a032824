using System;
using System.Collections.Generic;
using Celeste.Mod.CommunalHelper;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.ObneLor.Utils;

/// <summary>
/// Builds the Sol artifact's meshes: an icosahedron and a toothed gear ring, centred on the origin.
/// </summary>
public static class Shapes
{
    // Model-space direction the icosahedron's shading is baked against.
    private static readonly Vector3 Light = Vector3.Normalize(new Vector3(-1f, -1f, 1f));

    /// <summary>
    /// A regular icosahedron, 12 vertices at size px from the centre and 20 triangles. shade is how
    /// much darker a vertex facing straight away from Light gets (0 = flat colour, 1 = black).
    /// </summary>
    public static Mesh Icosahedron(Color color, float shade, float size)
    {
        float g = (1f + MathF.Sqrt(5f)) / 2f;
        var verts = new MeshVertex[12];
        for (int i = 0; i < 4; i++)
        {
            float a = i % 2 == 0 ? -1f : 1f, b = i < 2 ? g : -g;
            Vector3[] dirs = [new(a, b, 0f), new(0f, a, b), new(b, 0f, a)];
            for (int j = 0; j < 3; j++)
            {
                Vector3 n = Vector3.Normalize(dirs[j]);
                float lit = 1f - shade * (1f - Vector3.Dot(n, Light)) / 2f;
                verts[4 * j + i] = new MeshVertex(n * size, new Color(color.ToVector3() * lit) { A = color.A }, n);
            }
        }

        // The faces are the triples of vertices that are pairwise one edge apart, wound outward.
        float edge = Vector3.DistanceSquared(verts[0].Normal, verts[1].Normal);
        bool Edge(int p, int q) => Vector3.DistanceSquared(verts[p].Normal, verts[q].Normal) < edge * 1.1f;
        var tris = new List<int>();
        for (int a = 0; a < 12; a++)
            for (int b = a + 1; b < 12; b++)
                for (int c = b + 1; c < 12; c++)
                {
                    if (!Edge(a, b) || !Edge(b, c) || !Edge(a, c))
                        continue;
                    Vector3 p = verts[a].Normal;
                    bool outward = Vector3.Dot(Vector3.Cross(verts[b].Normal - p, verts[c].Normal - p), p) > 0f;
                    tris.AddRange(outward ? new[] { a, b, c } : new[] { a, c, b });
                }
        return new Mesh(verts, tris.ToArray());
    }

    /// <summary>
    /// A gear ring in the XY plane, thickness px deep along Z. The ring spans innerRadius * scale to
    /// scale px; (int)teeth teeth, each as wide at its base as the gap after it, stand depth * scale
    /// px beyond it. The flanks take slope of a tooth's base (0 = square teeth, 1 = pointed). All
    /// faces are flat-shaded.
    /// </summary>
    public static Mesh Gear(float teeth, float depth, float slope, float innerRadius, float thickness, float scale, Color color)
    {
        var verts = new List<MeshVertex>();
        var tris = new List<int>();
        int n = 2 * (int)teeth;
        float h = thickness / 2f, step = MathHelper.TwoPi / n, rIn = innerRadius * scale, rTip = scale * (1f + depth);
        float flank = step * MathHelper.Clamp(slope, 0f, 1f) / 2f;

        Vector2 Polar(float r, float angle) => new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * r;
        void Face(params Vector3[] p)
        {
            Vector3 normal = Vector3.Normalize(Vector3.Cross(p[1] - p[0], p[2] - p[0]));
            int s = verts.Count;
            for (int i = 2; i < p.Length; i++)
                tris.AddRange([s, s + i - 1, s + i]);
            foreach (Vector3 q in p)
                verts.Add(new MeshVertex(q, color, normal));
        }
        // A convex outline, counter-clockwise seen from the front, as a front and a back face.
        void Slab(params Vector2[] p)
        {
            Face(Array.ConvertAll(p, q => new Vector3(q, h)));
            Array.Reverse(p);
            Face(Array.ConvertAll(p, q => new Vector3(q, -h)));
        }
        // A side wall along the edge a to b, with the solid on its left.
        void Wall(Vector2 a, Vector2 b) => Face(new(a, h), new(a, -h), new(b, -h), new(b, h));

        // Even segments carry a tooth, odd ones are the gaps between teeth.
        for (int k = 0; k < n; k++)
        {
            float a = k * step;
            Vector2 i0 = Polar(rIn, a), i1 = Polar(rIn, a + step), o0 = Polar(scale, a), o1 = Polar(scale, a + step);
            Slab(i0, o0, o1, i1);
            Wall(i1, i0);
            if (k % 2 == 1)
            {
                Wall(o0, o1);
                continue;
            }
            Vector2 t0 = Polar(rTip, a + flank), t1 = Polar(rTip, a + step - flank);
            Wall(o0, t0);
            Wall(t1, o1);
            if (slope >= 1f)
            {
                Slab(o0, t0, o1);
                continue;
            }
            Slab(o0, t0, t1, o1);
            Wall(t0, t1);
        }
        return new Mesh(verts.ToArray(), tris.ToArray());
    }
}
