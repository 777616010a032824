/*
 * Map-placeable actor with no behaviour of its own, placed at data position plus room offset.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

[CustomEntity("EltaTor/SampleActor")]
public class SampleActor : Actor
{
    public SampleActor(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
    }
}
