/*
 * Shows a spinning 3D icosahedron inside a gear whose tint, tilt and spin follow how far it has
 * been activated, and restores that state from session flags when it awakes. A player who touches
 * the lower collider while carrying exactly four Key followers starts a KeyCutscene. Activate
 * records the activation in the session and runs a flash, lighting and colour-grade sequence.
 * Update shows an info display while the player overlaps the wider hitbox. Once four dash-switch
 * flags and "dash_dode" are all set, Update plays a sound, sets "its_all_done" and starts a
 * HeartCutscene one time.
 */
using Celeste.Mod.CommunalHelper.Components;
using Celeste.Mod.CommunalHelper;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Linq;
using Celeste.Mod.ObneLor.Utils;

namespace Celeste.Mod.ObneLor;

[Tracked]
[CustomEntity("ObneLor/SolArtifact")]
public class SolArtifact : Entity
{
    /// <summary>
    /// Sol is the icosahedron and Corona the gear, and both share the same offset; Awake and Update
    /// overwrite their positions with the shaker offset.
    /// </summary>
    public Shape3D Sol, Corona;
    /// <summary>
    /// Rotation accumulates RotationSpeed each second and drives the spin and the pitch of both
    /// shapes.
    /// </summary>
    public float Rotation;
    public float RotationSpeed;
    public bool Activated;
    /// <summary>
    /// Runs from 0 to 1; it blends the tint toward Goldenrod and scales the tilt of both shapes, so
    /// at 0 the tilts collapse to zero.
    /// </summary>
    public float ActivationPercent;
    /// <summary>
    /// Pushes the tint toward white; ActivateSequence raises it and then lowers it again.
    /// </summary>
    public float FlashPercent;

    public Shaker shaker;

    /// <summary>
    /// Set once the dash-switch puzzle is complete, either in Update or from "its_all_done" in
    /// Awake; it hides the display and settles the spin at 0.69.
    /// </summary>
    public bool dashdode;
    /// <summary>
    /// Multiplies the whole Tint, alpha included; it drops to 0.4 after completion.
    /// </summary>
    public float heartalpha = 1f;
    /// <summary>
    /// Eased at 2 per second, so a full fade in or out takes 0.5 s.
    /// </summary>
    public float displayPercent;

    public bool displaying;

    public int count;

    /// <summary>
    /// Blends the base colour toward Goldenrod by ActivationPercent, then toward white by
    /// FlashPercent, then scales by heartalpha; for example, activated and completed gives
    /// Goldenrod times 0.4.
    /// </summary>
    public Color Tint => Color.Lerp(
        Color.Lerp(Calc.HexToColor("4a3723"), Color.Goldenrod, ActivationPercent)
        , Color.White, FlashPercent) * heartalpha;

    public MTexture br, bit_a, bit_b;
    public SolArtifact(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        heartalpha = 1f;
        // With the default of 64, c is 32, the gear parameter d is 0.375, the icosahedron size is
        // 21.6 and the x offset is 0.
        float fakewidth = data.Float("fakewidth", 64);
        float c = fakewidth / 2f;
        float d = 12f / c;
        Add(Sol = new Shape3D(Shapes.Icosahedron(Color.White, 0.2f, fakewidth * 0.4f - 4f))
        {
            Position = new Vector3(-16f + c / 2, 0f, 0f),
            Texture = CommunalHelperGFX.Blank,
            HighlightStrength = 0.5f,
            Depth = 9100
        });
        Add(Corona = new Shape3D(Shapes.Gear(8f, d, 1f, 0.8f, 10f, c, Color.White))
        {
            Position = new Vector3(-16f + c / 2, 0f, 0f),
            Texture = CommunalHelperGFX.Blank,
            HighlightStrength = 0.5f,
            Depth = 9100
        });
        Corona.Matrix = Matrix.CreateFromYawPitchRoll(-0.5f, -0.5f, 0f);
        Sol.Matrix = Matrix.CreateFromYawPitchRoll(0f, 1.4f, 1.4f);

        // This smaller box triggers OnPlayer, while the 128x64 Collider below is what Update tests
        // to show the display.
        Add(new PlayerCollider(OnPlayer, new Hitbox(64f, 32f, -32f, 24f)));

        Collider = new Hitbox(128, 64, -64, -4);

        // Created inactive; its Value offsets both shapes every frame.
        Add(shaker = new Shaker(false));

        br = GFX.Game["objects/BreezeContest2024/calsanor/br"];
        bit_a = GFX.Game["objects/BreezeContest2024/calsanor/bit_a"];
        bit_b = GFX.Game["objects/BreezeContest2024/calsanor/bit_b"];
    }

    /// <summary>
    /// Fills count with the number of the four switch flags that are set if the artifact is
    /// activated, or otherwise with the number of Key followers the player carries; with no player,
    /// count stays unchanged.
    /// </summary>
    public void CalculateCount()
    {
        if ((Scene as Level).Session.GetFlag("sol_activated"))
        {
            count = 0;
            if (SceneAs<Level>().Session.GetFlag("dashSwitch_b-a02:210"))
                count++;
            if (SceneAs<Level>().Session.GetFlag("dashSwitch_b-b01:74"))
                count++;
            if (SceneAs<Level>().Session.GetFlag("dashSwitch_b-a04:123"))
                count++;
            if (SceneAs<Level>().Session.GetFlag("dashSwitch_b-a03:99"))
                count++;

            return;
        }

        var player = Scene.Tracker.GetEntity<Player>();
        if (player != null)
        {
            count = player.Leader.Followers.Where(f => f.Entity is Key).Count();
        }
    }

    public override void Awake(Scene scene)
    {
        Scene.Add(new SolDisplay(this));

        (scene as Level).Session.SetFlag("dash_dode", false);

        if ((scene as Level).Session.GetFlag("its_all_done"))
        {
            dashdode = true;
            heartalpha = 0.4f;
        }

        base.Awake(scene);

        if ((scene as Level).Session.GetFlag("sol_activated"))
        {
            // The lighting is deferred to the end of the frame and set to base plus 0.2, which
            // matches the final value of ActivateSequence.
            scene.OnEndOfFrame += () =>
            {
                (scene as Level).Lighting.Alpha = (scene as Level).BaseLightingAlpha + 0.2f;
                (scene as Level).Session.LightingAlphaAdd = 0.2f;
            };
            Activated = true;
            ActivationPercent = 1f;
            RotationSpeed = 1.5f;
        }

        // Applies the same visuals as Update so the first frame already matches the restored
        // state.
        Corona.RainbowMix = 0.05f * ActivationPercent;
        Sol.RainbowMix = 0.1f * ActivationPercent;
        Corona.SetTint(Tint);
        Sol.SetTint(Tint);
        Corona.Matrix = Matrix.CreateFromYawPitchRoll(-0.5f * ActivationPercent, -0.5f * ActivationPercent, Rotation);
        Sol.Matrix = Matrix.CreateFromYawPitchRoll(Rotation * 2.2063f, (1.4f + 0.2f * Rotation) * ActivationPercent, 1.4f * ActivationPercent);
        Sol.Position = new Vector3(shaker.Value, 0f);
        Corona.Position = new Vector3(shaker.Value, 0f);

        // Deferred so the count is taken after the current frame's updates rather than during
        // Awake.
        Scene.OnEndOfFrame += CalculateCount;
    }

    public bool cutscene;

    public void OnPlayer(Player player)
    {
        // Requires exactly four keys; the cutscene flag together with Activated stops the cutscene
        // from starting more than once.
        if (player.Leader.Followers.Where(f => f.Entity is Key).Count() == 4 && !cutscene && !Activated)
        {
            cutscene = true;
            (Scene as Level).Add(new KeyCutscene(player, this));
        }
    }

    /// <summary>
    /// The session flag lets a later Awake restore the activated look at once.
    /// </summary>
    public void Activate()
    {
        Activated = true;
        (Scene as Level).Session.SetFlag("sol_activated");
        Add(new Coroutine(ActivateSequence()));
    }

    /// <summary>
    /// Flashes to white over about 0.25 s, then over about 2 s lowers the extra lighting from 0.61
    /// to 0.2 while the flash fades and ActivationPercent rises; at i = 0.5, SineInOut gives 0.5,
    /// so the extra lighting is 0.405.
    /// </summary>
    public IEnumerator ActivateSequence()
    {
        (Scene as Level).Displacement.AddBurst(Position, 2.5f, 0f, 96f, 0.4f, Ease.CubeInOut, Ease.CubeInOut);
        (Scene as Level).SnapColorGrade("BreezeContest2024/calsanor/suntemple");
        (Scene as Level).SnapColorGrade("BreezeContest2024/calsanor/activating");
        (Scene as Level).NextColorGrade("BreezeContest2024/calsanor/suntemple", 1f);
        for (float i = 0; i <= 1f; i += Engine.DeltaTime * 4f)
        {
            FlashPercent = Ease.ExpoOut(i);
            yield return null; 
        }
        for (float i = 0; i <= 1f; i += Engine.DeltaTime / 2f)
        {
            (Scene as Level).Lighting.Alpha = (Scene as Level).BaseLightingAlpha + Calc.LerpClamp(0.61f, 0.2f, Ease.SineInOut(i));
            (Scene as Level).Session.LightingAlphaAdd = Calc.LerpClamp(0.61f, 0.2f, Ease.SineInOut(i));
            FlashPercent = Ease.ExpoOut(1f - i);
            ActivationPercent = Ease.SineInOut(i);
            yield return null;
        }
    }

    public override void Update()
    {
        // The sounds play only on a change between shown and hidden, and not on every frame.
        if (CollideCheck<Player>() && !cutscene && !dashdode)
        {
            if (!displaying)
                Audio.Play("event:/ui/game/memorial_text_in");
            displaying = true;
            displayPercent = Calc.Approach(displayPercent, 1f, Engine.DeltaTime * 2f);
        }
        else
        {
            if (displaying)
                Audio.Play("event:/ui/game/memorial_text_out");
            displaying = false;
            displayPercent = Calc.Approach(displayPercent, 0f, Engine.DeltaTime * 2f);
        }

        // The !dashdode guard makes the completion branch run only once; no HeartCutscene starts
        // if no player is tracked, but the flags are still set.
        if (SceneAs<Level>().Session.GetFlag("dashSwitch_b-a02:210")
            && SceneAs<Level>().Session.GetFlag("dashSwitch_b-b01:74")
            && SceneAs<Level>().Session.GetFlag("dashSwitch_b-a04:123")
            && SceneAs<Level>().Session.GetFlag("dashSwitch_b-a03:99")
            && SceneAs<Level>().Session.GetFlag("dash_dode") && !dashdode)
        {
            Audio.Play("event:/modded/sunset_breeze/dash_code_complete", Position);
            dashdode = true;
            (Scene as Level).Session.SetFlag("its_all_done");

            var player = Scene.Tracker.GetEntity<Player>();

            if (player != null)
            {
                Scene.Add(new HeartCutscene(player, this));
            }
        }

        Corona.RainbowMix = 0.05f * ActivationPercent;
        Sol.RainbowMix = 0.1f * ActivationPercent;
        Corona.SetTint(Tint);
        Sol.SetTint(Tint);
        base.Update();
        // At 0.4 per second squared, going from rest to 1.5 takes 3.75 s.
        RotationSpeed = Calc.Approach(RotationSpeed, dashdode ? 0.69f : (Activated ? 1.5f : 0f), Engine.DeltaTime * 0.4f);
        Rotation += RotationSpeed * Engine.DeltaTime;
        Corona.Matrix = Matrix.CreateFromYawPitchRoll(-0.5f * ActivationPercent, -0.5f * ActivationPercent, Rotation);
        // Sol yaws 2.2063 times faster than the Corona rolls, and its pitch keeps growing with
        // Rotation as long as ActivationPercent is above zero.
        Sol.Matrix = Matrix.CreateFromYawPitchRoll(Rotation * 2.2063f, (1.4f + 0.2f * Rotation) * ActivationPercent, 1.4f * ActivationPercent);
        Sol.Position = new Vector3(shaker.Value, 0f);
        Corona.Position = new Vector3(shaker.Value, 0f);
    }

    public override void Render()
    {
        base.Render();
    }
}
