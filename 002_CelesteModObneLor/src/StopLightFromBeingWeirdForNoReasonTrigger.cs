/*
 * While the player stands inside, sets the level's lighting alpha every frame to the base plus
 * 0.25 once sol_activated is set, or plus 0.61 before that. The added tags keep it updating during
 * room transitions, freeze frames and pause.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.ObneLor;

[CustomEntity("ObneLor/StopLightFromBeingWeirdForNoReasonTrigger")]
public class StopLightFromBeingWeirdForNoReasonTrigger : Trigger
{
    public StopLightFromBeingWeirdForNoReasonTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        Tag |= Tags.TransitionUpdate | Tags.FrozenUpdate | Tags.PauseUpdate;
    }

    public override void OnStay(Player player)
    {
        base.OnStay(player);

        if (SceneAs<Level>().Session.GetFlag("sol_activated"))
        {
            SceneAs<Level>().Lighting.Alpha = SceneAs<Level>().BaseLightingAlpha + 0.25f;
        }

        else
        {
            SceneAs<Level>().Lighting.Alpha = SceneAs<Level>().BaseLightingAlpha + 0.61f;
        }
    }
}
