/*
 * A map trigger registered as EltaTor/GolfHoleTrigger that adds nothing to the base Trigger
 * behaviour.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.EltaTor.Triggers;

[CustomEntity("EltaTor/GolfHoleTrigger")]
[Tracked(false)]
public class GolfHoleTrigger : Trigger
{

    public GolfHoleTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        
    }

}
