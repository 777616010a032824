/*
 * Map-placeable entity showing the "sampleEntity" sprite, with a 16×16 hitbox centred on its
 * position.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

[CustomEntity("EltaTor/SampleEntity")]
public class SampleEntity : Entity
{
    public SampleEntity(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Add(GFX.SpriteBank.Create("sampleEntity"));
        Collider = new Hitbox(16f, 16f, -8f, -8f);
    }
}
