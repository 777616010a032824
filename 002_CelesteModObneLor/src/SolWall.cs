/*
 * A wall booster that the heartside switch turns on. Activate wakes the entity, whitens its tiles,
 * leaves ice mode, stops blocking climbing and starts the conveyor idle sound. TrackedAs lets
 * tracker lookups for WallBooster find it too.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.ObneLor;

[CustomEntity("ObneLor/SolWall")]
[Tracked(false)]
[TrackedAs(typeof(WallBooster))]
public class SolWall : WallBooster
{
    public SolWall(EntityData data, Vector2 offset) : base(data, offset) { }

    public void Activate()
    {
        Active = true;

        foreach (Sprite sprite in tiles)
        {
            sprite.Color = Color.White;
        }

        IceMode = false;
        climbBlocker.Blocking = false;

        idleSfx.Play("event:/env/local/09_core/conveyor_idle", null, 0f);
    }
}
