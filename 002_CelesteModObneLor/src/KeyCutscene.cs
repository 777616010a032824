/*
 * Plays the relic activation. The keys the player carries fly into an orbit around the artifact
 * and burst into absorb orbs and lights. Then the relic, the torches, the crumblers and the
 * energizers activate in timed stages, while session flags move the camera between targets.
 * Cutscene drives the sequence and starts one THEKEYS coroutine per key plus a FadeLights
 * coroutine. OnEnd returns control to the player; when the cutscene was skipped, it also applies
 * every end state directly. killedKeys, shared by both, ensures the keys are used and removed only
 * once.
 */
namespace Celeste.Mod.ObneLor;

using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class KeyCutscene : CutsceneEntity {

    public Player player;
    public SolArtifact Sol;

    /// <summary>
    /// Set once the keys have been used and removed, so the skip path in OnEnd does not consume
    /// them again.
    /// </summary>
    public bool killedKeys;
    public List<Key> keys;
    public SoundSource sound;

    public KeyCutscene(Player player, SolArtifact artifact) : base(blockControl:true,pauseableForCutscene:false) {
        // Placing this entity at the relic makes component offsets relative to the relic; the glow
        // ends up at offset zero.
        Position = artifact.Position;
        this.player = player;
        Sol = artifact;
        Add(sound = new());
    }

    public override void OnBegin(Level level) {
        Add(new Coroutine(Cutscene()));
    }

    public override void Awake(Scene scene) {
        base.Awake(scene);
    }

    public override void OnEnd(Level level) {
        player.StateMachine.State = Player.StNormal;
        player.ForceCameraUpdate = false;
        Level.Session.SetFlag("sol_camera_target", false);
        Level.Session.SetFlag("sol_camera_target_crumb", false);
        Level.Session.SetFlag("sol_camera_target_energy", false);
        player.DummyAutoAnimate = true;
        // Turns the player to face the relic.
        player.Facing = (player.X > Sol.Position.X) ? Facings.Left : Facings.Right;
        if (WasSkipped) {
            if (!killedKeys) {
                killedKeys = true;
                // The skip path indexes keys 0 to 3, so at least four keys must be following the
                // player when the cutscene is skipped.
                List<Key> keys = player.Leader.Followers.Where(f => f.Entity is Key).Select(f => f.Entity as Key).ToList();
                for (int i = 0; i < 4; i++) {
                    keys[i].RegisterUsed();
                    keys[i].RemoveSelf();
                }
            }
            // Snapping the camera avoids a pan after a skip.
            Level.Camera.position = player.CameraTarget;
            Sol.Activated = true;
            Sol.ActivationPercent = 1f;
            Sol.RotationSpeed = 1.5f;
            foreach (Entity orb in Scene.Entities.Where(e => e is AbsorbOrb)) {
                orb.RemoveSelf();
            }
            level.Session.SetFlag("sol_activated",true);
            sound.Stop(true);
            foreach (SolTorch torch in Scene.Tracker.GetEntities<SolTorch>()) {
                torch.LightOn();
            }
            foreach (SolCrumbler c in Scene.Tracker.GetEntities<SolCrumbler>()) {
                c.Insta();
            }
            foreach (SolEnergizer e in Scene.Tracker.GetEntities<SolEnergizer>()) {
                e.Insta();
            }
            // With ActivationPercent at 1, the rainbow mix is 0.05 for the corona and 0.1 for the
            // sol, and the corona's yaw and pitch are each −0.5.
            Sol.Corona.RainbowMix = 0.05f * Sol.ActivationPercent;
            Sol.Sol.RainbowMix = 0.1f * Sol.ActivationPercent;

            Sol.Corona.SetTint(Sol.Tint);
            Sol.Sol.SetTint(Sol.Tint);
            Sol.Corona.Matrix = Matrix.CreateFromYawPitchRoll(-.5f * Sol.ActivationPercent, -.5f * Sol.ActivationPercent, Sol.Rotation);
            Sol.Sol.Matrix = Matrix.CreateFromYawPitchRoll(Sol.Rotation * 2.2063f, (1.4f + 0.2f * Sol.Rotation) * Sol.ActivationPercent, 1.4f * Sol.ActivationPercent);
            Sol.Sol.Position = new Vector3(Sol.shaker.Value, 0f);
            Sol.Corona.Position = new Vector3(Sol.shaker.Value, 0f);

            level.Session.Audio.Ambience.Event = "event:/modded/sunset_breeze/amb_temple";
            level.Session.Audio.Music.Event = "event:/modded/sunset_breeze/postsong";
            level.Session.Audio.Apply(forceSixteenthNoteHack: false);
        }
        // The steps from here on run whether or not the cutscene was skipped. Lighting is raised
        // 0.2 above the base, and the same 0.2 is stored in the session.
        level.SnapColorGrade("BreezeContest2024/calsanor/suntemple");
        level.Lighting.Alpha = level.BaseLightingAlpha + 0.2f;
        level.Session.LightingAlphaAdd = 0.2f;
        level.Camera.Position = player.CameraTarget;
        Sol.CalculateCount();
        Sol.cutscene = false;
    }

    /// <summary>
    /// Moves one key into an orbit of radius 24 around the relic over 1.25 seconds. Each key sweeps
    /// 3π, one and a half turns; index·π/2 spaces four keys a quarter turn apart.
    /// </summary>
    public IEnumerator THEKEYS(int index) {
        Vector2 start = keys[index].Position;
        // Stops the follower from pulling the key toward the player, so this loop alone sets its
        // position.
        keys[index].follower.MoveTowardsLeader = false;
        for (float i = 0f; i < 1f; i += Engine.DeltaTime / 1.25f) {
            Vector2 dest = Sol.Position + new Vector2(MathF.Cos(3 * MathF.PI * Ease.CubeInOut(i) + MathF.PI / 2 * index) * 24, MathF.Sin(3 * MathF.PI * Ease.CubeInOut(i) + MathF.PI / 2 * index) * 24);

            // The same eased factor blends the key from its start point to a moving orbit point,
            // so at the end it sits exactly on the orbit. For index 1, that end angle is 3π + π/2.
            keys[index].Position = Vector2.Lerp(start,dest,Ease.CubeInOut(i));
            // Animation speed rises from 1 to 3 as the key spins in.
            keys[index].sprite.Rate = 1f + Ease.CubeInOut(i) * 2f;
            yield return null;
        }
        yield break;
    }

    public IEnumerator FadeLights(List<VertexLight> lights) {
        // Fades every light linearly from alpha 1 to 0 over one second.
        for (float i = 0f; i < 1f; i += Engine.DeltaTime) {
            for (int r = 0; r < lights.Count; r++) {
                VertexLight light = lights[r];
                light.Alpha = 1 - i;
                light.HandleGraphicsReset();
            }
            yield return null;
        }
    }

    public IEnumerator Cutscene() {
        player.StateMachine.State = Player.StDummy;
        player.ForceCameraUpdate = true;
        Level.Session.SetFlag("sol_camera_target", true);
        Audio.SetMusicParam("fade", 0);
        yield return 0.3f;
        player.Facing = (player.X > Sol.Position.X) ? Facings.Left : Facings.Right;
        yield return 0.7f;
        // The key list is built after the one-second pause; the number of keys found here drives
        // every loop below.
        keys = player.Leader.Followers.Where(f => f.Entity is Key).Select(f => f.Entity as Key).ToList();
        int count = keys.Count;
        sound.Play("event:/game/03_resort/key_unlock");
        // All key coroutines run in parallel. The index·π/2 offset spaces the keys evenly only
        // when there are four.
        for(int r = 0; r < count; r++) {
            Add(new Coroutine(THEKEYS(r)));
        }

        player.DummyAutoAnimate = false;
        player.Sprite.Play("lookUp");

        // This wait matches the 1.25-second duration of THEKEYS.
        yield return 1.25f;

        List<VertexLight> lights = new List<VertexLight>();
        sound.Play("event:/game/07_summit/gem_get");
        // A fixed entity at the relic serves as the orbs' destination; it is removed just before
        // the cutscene ends.
        Entity orbTarget = new Entity(Sol.Position);
        Scene.Add(orbTarget);
        for (int r = 0; r < count; r++) {
            // Each key spawns three orbs and three lights. The lights are offset from this entity,
            // which sits at the relic, so they appear at the key.
            for (int j = 0; j < 3; j++) {
                VertexLight l;
                Add(l = new VertexLight(Color.White, 1f, 32, 48)
                {
                    Position = keys[r].Position - Sol.Position
                });
                lights.Add(l);
                Level.Add(new AbsorbOrb(keys[r].Position, orbTarget));
            }
            keys[r].RegisterUsed();
            keys[r].RemoveSelf();
        }
        killedKeys = true;
        Level.NextColorGrade("BreezeContest2024/calsanor/activating", 0.1f);
        Add(new Coroutine(FadeLights(lights)));
        BloomPoint glow = new(0f, 32f)
        {
            Position = -Position + Sol.Position
        };
        Add(glow);
        // The glow rises exponentially to 0.9 over 0.8 seconds.
        for (float i = 0f; i < 1f; i += Engine.DeltaTime / 0.8f) {
            glow.Alpha = Ease.ExpoIn(i) * 0.9f;
            yield return null;
        }
        Audio.Play("event:/modded/sunset_breeze/startit");
        Sol.shaker.ShakeFor(1f);
        yield return 0.7f;

        Session session = SceneAs<Level>().Session;
        Sol.Activate();
        foreach (SolTorch torch in Scene.Tracker.GetEntities<SolTorch>()) {
            // Each torch receives its distance divided by 80; for example, a torch 160 pixels away
            // gets 2, so farther torches get larger values.
            torch.Add(new Coroutine(torch.ActivateWithDistance(Vector2.Distance(torch.Center, Sol.Position) / 80f)));
        }

        // The glow fades out over three seconds.
        for (float i = 0f; i < 1f; i += Engine.DeltaTime / 3f) {
            glow.Alpha = Ease.CubeInOut(1f - i) * 0.9f;
            yield return null;
        }
        // Writes the new ambience and music into the session, then applies them.
        session.Audio.Ambience.Event = "event:/modded/sunset_breeze/amb_temple";
        session.Audio.Music.Event = "event:/modded/sunset_breeze/postsong";
        session.Audio.Apply(forceSixteenthNoteHack: false);
        Level.Session.SetFlag("sol_camera_target", false);
        // Moves the camera target from the relic to the crumblers.
        Level.Session.SetFlag("sol_camera_target_crumb", true);
        yield return 0.5f;
        List<SolCrumbler> crumbler = Scene.Tracker.GetEntities<SolCrumbler>().Cast<SolCrumbler>().ToList();
        for (int r = 0; r < crumbler.Count; r++) {
            // Staggers the crumblers by 0.25 each: 0, 0.25, 0.5 and so on.
            crumbler[r].Activate(r * 0.25f);
        }

        yield return 1.5f;
        Level.Session.SetFlag("sol_camera_target_crumb", false);
        // Moves the camera target on to the energizers, which use the same 0.25 stagger.
        Level.Session.SetFlag("sol_camera_target_energy", true);
        yield return 0.5f;
        List<SolEnergizer> energizers = Scene.Tracker.GetEntities<SolEnergizer>().Cast<SolEnergizer>().ToList();
        for (int r = 0; r < energizers.Count; r++) {
            energizers[r].Activate(r * 0.25f);
        }

        yield return 1.5f;
        Level.Session.SetFlag("sol_camera_target_energy", false);
        // Removes the orb target before EndCutscene calls OnEnd.
        orbTarget.RemoveSelf();
        EndCutscene(Level);
    }
}
