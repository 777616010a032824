// Stand-in for the engine's colliders: axis-aligned hitboxes and the Collide checks over them.
using Microsoft.Xna.Framework;

namespace Monocle;

public abstract class Collider
{
    public Entity Entity;
    public Vector2 Position;
    public abstract float Width { get; }
    public abstract float Height { get; }
    public float Left => Position.X;
    public float Top => Position.Y;
    public float Right => Position.X + Width;
    public float Bottom => Position.Y + Height;
    public float CenterX => Position.X + Width / 2f;
    public float CenterY => Position.Y + Height / 2f;
}

public class Hitbox : Collider
{
    private readonly float width, height;

    public Hitbox(float width, float height, float x = 0f, float y = 0f)
    {
        this.width = width;
        this.height = height;
        Position = new Vector2(x, y);
    }

    public override float Width => width;
    public override float Height => height;
}

public static class Collide
{
    public static bool Check(Entity a, Entity b) => Check(a, b, a.Position);

    /// <summary>Overlap of a (placed at <paramref name="at"/>) and b; an entity without collider, or b not collidable, never overlaps.</summary>
    public static bool Check(Entity a, Entity b, Vector2 at)
    {
        if (a == b || a.Collider == null || b.Collider == null || !b.Collidable)
            return false;
        return Overlap(a.Collider, at, b.Collider, b.Position);
    }

    /// <summary>
    /// Every collider is compared as its bounding box here; Monocle dispatches by collider type, so
    /// circles, grids and collider lists collide by their own shapes.
    /// </summary>
    public static bool Overlap(Collider a, Vector2 aAt, Collider b, Vector2 bAt) =>
        aAt.X + a.Left < bAt.X + b.Right && bAt.X + b.Left < aAt.X + a.Right &&
        aAt.Y + a.Top < bAt.Y + b.Bottom && bAt.Y + b.Top < aAt.Y + a.Bottom;

    public static bool CheckRect(Entity a, Rectangle rect) =>
        a.Collider != null && a.Left < rect.Right && rect.Left < a.Right && a.Top < rect.Bottom && rect.Top < a.Bottom;
}
