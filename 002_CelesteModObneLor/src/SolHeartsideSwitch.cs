/*
 * A dash switch whose hit activates the whole sun area. It sets the session flag sol_activated,
 * which the other Sol entities check in Awake, starts a color grade change and a lighting fade,
 * and triggers each tracked crumbler, energizer, torch and wall. The delays grow with distance
 * from the switch, so the activation spreads outward.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;

namespace Celeste.Mod.ObneLor;

[CustomEntity("ObneLor/SolHeartsideSwitch")]
public class SolHeartsideSwitch : DashSwitch
{
    public SolHeartsideSwitch(EntityData data, Vector2 offset, EntityID id)
        : base(data.Position + offset, data.Bool("leftSide") ? Sides.Left : Sides.Right, data.Bool("persistent"), data.Bool("allGates"), id, data.Attr("sprite", "default"))
    {
        // Replaces the base dash handler with Dashed.
        OnDashCollide = Dashed;
    }

    public DashCollisionResults Dashed(Player player, Vector2 direction)
    {
        // Only the first dash from the pressing direction counts; every dash, counted or not,
        // returns Rebound.
        if (!pressed && direction == pressDirection)
        {
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);

            Audio.Play("event:/game/05_mirror_temple/button_activate", Position);
            sprite.Play("push");

            pressed = true;
            MoveTo(pressedTarget);

            Collidable = false;
            Position -= pressDirection * 2f;

            SceneAs<Level>().ParticlesFG.Emit(mirrorMode ? P_PressAMirror : P_PressA, 10, Position + sprite.Position, Calc.Perpendicular(direction) * 6f, sprite.Rotation - (float)Math.PI);
            SceneAs<Level>().ParticlesFG.Emit(mirrorMode ? P_PressBMirror : P_PressB, 4, Position + sprite.Position, Calc.Perpendicular(direction) * 6f, sprite.Rotation - (float)Math.PI);

            // Stored in the session, so entities loaded later see the activated state in their
            // Awake.
            SceneAs<Level>().Session.SetFlag("sol_activated", true);
            SceneAs<Level>().NextColorGrade("BreezeContest2024/calsanor/suntemple", 2);

            Add(new Coroutine(DoLights(SceneAs<Level>())));

            // Crumblers and energizers use horizontal distance only, and torches use straight-line
            // distance, both at 160 px per second of delay; walls switch on at once.
            foreach (SolCrumbler crumbler in Scene.Tracker.GetEntities<SolCrumbler>())
            {
                crumbler.Activate(Math.Abs(Center.X - crumbler.Center.X) / 160f);
            }

            foreach (SolEnergizer energizer in Scene.Tracker.GetEntities<SolEnergizer>())
            {
                energizer.Activate(Math.Abs(Center.X - energizer.Center.X) / 160f);
            }

            foreach (SolTorch torch in Scene.Tracker.GetEntities<SolTorch>())
            {
                torch.Add(new Coroutine(torch.ActivateWithDistance(Vector2.Distance(torch.Center, Center) / 160f)));
            }

            foreach (SolWall wall in Scene.Tracker.GetEntities<SolWall>())
            {
                wall.Activate();
            }
        }
        return DashCollisionResults.Rebound;
    }

    public IEnumerator DoLights(Level level)
    {
        // Runs for about 2 s; the added lighting alpha eases from 0.61 down to 0.2 and is also
        // written to Session.LightingAlphaAdd.
        for (float p = 0; p <= 1; p += Engine.DeltaTime / 2f)
        {
            level.Lighting.Alpha = level.BaseLightingAlpha + Calc.LerpClamp(0.61f, 0.2f, Ease.SineInOut(p));
            level.Session.LightingAlphaAdd = Calc.LerpClamp(0.61f, 0.2f, Ease.SineInOut(p));

            yield return null;
        }
    }
}
