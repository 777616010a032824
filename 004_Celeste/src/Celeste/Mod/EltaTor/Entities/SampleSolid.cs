/*
 * Map-placeable solid whose size comes from the placed width and height, with no added behaviour.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

[CustomEntity("EltaTor/SampleSolid")]
public class SampleSolid : Solid
{
    public SampleSolid(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true)
    {
    }
}
