/*
 * Sand-trap strip whose width comes from the map. It is drawn as 8-px tiles and has a thin 3-px
 * hitbox six pixels below its top. A StaticMover ties it to the solid or jump-through it rests on,
 * so it follows that platform, shakes with it and switches on or off with it.
 */
using System.Collections.Generic;
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;


namespace Celeste.Mod.EltaTor.Entities;

[CustomEntity("EltaTor/GolfBunker"), Tracked(false)]
public class GolfBunker : Entity
{
    private readonly List<Image> tiles;

    private Vector2 imageOffset = new Vector2();

    public GolfBunker(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Depth = -10499;

        Collider = new Hitbox(data.Width, 3f, 0, 6f);
        tiles = BuildSprite();

        Add(new StaticMover
        {
            OnShake = OnShake,
            SolidChecker = IsRiding,
            JumpThruChecker = IsRiding,
            OnEnable = OnEnable,
            OnDisable = OnDisable
        });
    }

    private List<Image> BuildSprite()
    {
        List<Image> result = new List<Image>();

        for (int i = 0; i < Width; i += 8)
        {
            // A tile is Mid only while another full tile still fits after it, so a width of 32
            // gives Left, Mid, Mid, Right and a width of 16 gives Left, Right.
            string textureString = i == 0 ? "Left" : (i + 16 <= Width ? "Mid" : "Right");
            Image image = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/Bunker" + textureString]);
            image.Position = new Vector2(i, 0f);

            result.Add(image);
            Add(image);
        }
        return result;
    }
    private void OnShake(Vector2 amount) => imageOffset += amount;

    private bool IsRiding(Solid solid)
    {
        // Riding means the hitbox, moved one pixel down, overlaps the platform.
        if (CollideCheck(solid, Position + Vector2.UnitY))
        {
            return true;
        }

        return false;
    }

    private bool IsRiding(JumpThru jumpThru)
    {
        if (CollideCheck(jumpThru, Position + Vector2.UnitY))
        {
            return true;
        }

        return false;
    }

    private void OnEnable() => Visible = Collidable = Active = true;

    private void OnDisable() => Visible = Collidable = Active = false;

    public override void Render()
    {
        Vector2 position = Position;
        // The shake offset is applied only while drawing and then undone, so the hitbox itself
        // never moves.
        Position += imageOffset;
        base.Render();
        Position = position;
    }
}
