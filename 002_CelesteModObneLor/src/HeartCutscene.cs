/*
 * Plays the cutscene in which the relic's heart activates. It waits for the player to land and
 * takes control, then raises session flags in a fixed order. It then flashes the relic and fades
 * the heart overlay down. OnEnd sets the final flags and heartalpha directly, so a skipped
 * cutscene ends in the same state the coroutine reaches.
 */
namespace Celeste.Mod.ObneLor;

using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

public class HeartCutscene : CutsceneEntity {

    public Player player;
    public SolArtifact sol;
    public Level level => SceneAs<Level>();

    public HeartCutscene(Player player, SolArtifact artifact) : base(blockControl:true,pauseableForCutscene:false) {
        this.player = player;
        sol = artifact;
    }

    public override void OnBegin(Level level) {
        Add(new Coroutine(Cutscene()));
    }

    public override void OnEnd(Level level) {
        level.Session.SetFlag("heartcutscene_cam",false);
        player.ForceCameraUpdate = false;
        player.StateMachine.State = Player.StNormal;
        // Setting the flag here as well covers a skip that happens before the coroutine sets it.
        level.Session.SetFlag("heartcutscene_actualheart",true);
        sol.heartalpha = 0.4f;
    }

    public IEnumerator Cutscene() {
        if (player == null) {
            yield break;
        }
        // Control is taken only once the player is grounded, so they are never frozen in mid-air.
        while (!player.onGround) {
            yield return null;
        }
        // The dummy state removes control for the cutscene.
        player.StateMachine.State = Player.StDummy;
        player.ForceCameraUpdate = true;
        yield return 1f;
        level.Session.SetFlag("heartcutscene_cam", true);

        yield return 1.5f;

        level.Session.SetFlag("heartcutscene_actualheart", true);
        SceneAs<Level>().Displacement.AddBurst(sol.Position, 1.25f, 0f, 64, 0.5f, Ease.ExpoInOut, Ease.SineOut);

        Audio.Play("event:/modded/sunset_breeze/heart_activate",sol.Position);

        // The flash rises over 0.4 seconds (rate 2.5) and falls over about 0.56 seconds (rate
        // 1.8).
        for (float i = 0f; i < 1f; i += Engine.DeltaTime * 2.5f) {
            sol.FlashPercent = Ease.CubeIn(i);
            yield return null;
        }
        for (float i = 0f; i < 1f; i += Engine.DeltaTime * 1.8f) {
            sol.FlashPercent = Ease.SineInOut(1f-i);
            // Maps the eased progress from 1 down to 0.4, matching the value OnEnd sets.
            sol.heartalpha = Calc.Map(Ease.SineInOut(i), 0f, 1f, 1f, 0.4f);
            yield return null;
        }
        yield return 1.5f;
        EndCutscene(Level);
    }
}
