/*
 * Tests the ObneLor temple entities: an oscillating light, the relic (SolArtifact) with its key
 * and heart cutscenes, the heartside switch that sets sol_activated, and entities that react to
 * that flag, such as the torch, crumbler, energizer, wall, ridge gate, reset controller and
 * lighting trigger. Maps are written as single-quoted JSON and turned into double quotes before
 * loading. Tests drive the player with frames, input, teleports and session flags, then find
 * sounds and flag changes by the frame number at the start of each logged line. Reload kills the
 * player so a test can check what the session keeps on freshly built entities.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod.ObneLor;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;
using Gate = Celeste.Mod.ObneLor.MyRidgeGateBecauseTheVanillaOnesAndTheOnesFromFancyTileEntitiesDontHaveLightOccludersGodFuckingDammit;

public class ObneLorTests
{
    /// <summary>
    /// Four keys 4 px apart beside the spawn at 40,168. After two frames the player carries all
    /// four. Tests that need three keys cut off the last entry at its final ",{".
    /// </summary>
    const string Keys4 = "{'name':'key','x':36,'y':160},{'name':'key','x':40,'y':160},{'name':'key','x':44,'y':160},{'name':'key','x':48,'y':160}";
    /// <summary>
    /// A switch at 100,152 with leftSide set. PressSwitch dashes into it leftward from x 120.
    /// </summary>
    const string Switch = "{'name':'ObneLor/SolHeartsideSwitch','x':100,'y':152,'values':{'leftSide':true}}";
    /// <summary>
    /// Preset dash-switch flags in session form. When sol_activated is set, the relic's count
    /// equals the number of these flags that are set: two in one test, giving a count of 2.
    /// </summary>
    const string Dashes = "'dashSwitch_b-a02:210','dashSwitch_b-b01:74','dashSwitch_b-a04:123','dashSwitch_b-a03:99'";

    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from the same random seed.
    /// </summary>
    public ObneLorTests() => Calc.Random = new Random(1);

    /// <summary>One room (floor at 168, player at 40,168) from JSON written with single quotes.</summary>
    static Game Map(string entities, string flags = "", string sid = "Test/Map") => new(("{'sid':'" + sid + "','flags':[" + flags +
        "],'rooms':[{'name':'b-00','x':0,'y':0,'width':320,'height':184,'solids':[[0,168,320,16]],'entities':[{'name':'player','x':40,'y':168}," +
        entities + "]}]}").Replace('\'', '"'));

    /// <summary>
    /// Each output line starts with its frame number and a colon. The result lists the frames of
    /// the lines containing text, so Length or Single counts how often an event happened.
    /// </summary>
    static int[] FramesOf(string text) => Host.Output.Where(l => l.Contains(text)).Select(l => int.Parse(l[..l.IndexOf(':')])).ToArray();

    /// <summary>
    /// Teleports the player without advancing any frames.
    /// </summary>
    static void At(Game g, int x, int y) => g.Step("{\"at\": [" + x + ", " + y + "], \"frames\": 0}");

    /// <summary>Puts the player right of the switch and dashes left into it; returns the frame of the dash.</summary>
    static int PressSwitch(Game g)
    {
        // Twelve frames after the dash the switch has logged button_activate. Single fails the
        // test if the press never registered or registered twice.
        At(g, 120, 168);
        g.Press("dash", "left");
        g.Frames(12);
        return FramesOf("button_activate").Single();
    }

    static void Reload(Game g)
    {
        // After death, 62 frames are waited so the room reloads. Callers must fetch entities again
        // with Get, because the old references belong to the previous load.
        g.Player.Die(Vector2.Zero, true);
        g.Frames(62);
    }

    [Fact]
    public void AuxLightRadiusAndAlphaOscillateTogether()
    {
        using Game g = Game.Room("{\"name\": \"ObneLor/AuxLight\", \"x\": 120, \"y\": 100}");
        // s and c scale the radius (90 ± 10) and alpha (0.95 ± 0.05) to the range −1..1. s² + c² ≈
        // 1 means the two move as one sine and cosine pair: at radius 100, s = 1, so alpha must be
        // 0.95.
        VertexLight light = g.Get<AuxLight>().light;
        float first = light.endRadius;
        for (int i = 0; i < 240; i++)
        {
            g.Frames(1);
            Assert.InRange(light.endRadius, 80f, 100f);
            Assert.InRange(light.Alpha, 0.9f, 1f);
            float s = (light.endRadius - 90f) / 10f, c = (light.Alpha - 0.95f) / 0.05f;
            Assert.Equal(1f, s * s + c * c, 2);
        }
        Assert.NotEqual(first, light.endRadius);
    }

    [Fact]
    public void RelicDisplayFadesInWithTheCarriedKeyCount()
    {
        using Game g = Map(Keys4.Substring(0, Keys4.LastIndexOf(",{")) + ",{'name':'ObneLor/SolArtifact','x':240,'y':100}");
        SolArtifact sol = g.Get<SolArtifact>();
        g.Frames(2);
        Assert.Equal(3, sol.count);
        Assert.Equal(0f, sol.displayPercent);
        g.Frames(120, "right");
        Assert.Single(FramesOf("memorial_text_in"));
        g.Frames(30);
        Assert.Equal(1f, sol.displayPercent);
        g.Frames(90, "left");
        Assert.Single(FramesOf("memorial_text_out"));
        g.Frames(60);
        Assert.Equal(0f, sol.displayPercent);
    }

    [Fact]
    public void OnceActivatedTheCountIsTheSetDashSwitchFlags()
    {
        using Game g = Map(Keys4 + ",{'name':'ObneLor/SolArtifact','x':240,'y':100}", "'sol_activated','dashSwitch_b-b01:74','dashSwitch_b-a03:99'");
        g.Frames(2);
        Assert.Equal(4, g.Player.Leader.Followers.Count);
        Assert.Equal(2, g.Get<SolArtifact>().count);
    }

    /// <summary>
    /// The relic layout: artifact at 200,110, a torch on the floor, two crumblers and an energizer,
    /// all changed by activation.
    /// </summary>
    const string Relic = ",{'name':'ObneLor/SolArtifact','x':200,'y':110},{'name':'ObneLor/SolTorch','x':120,'y':168}," +
        "{'name':'ObneLor/SolCrumbler','x':80,'y':120,'width':32,'height':16},{'name':'ObneLor/SolCrumbler','x':40,'y':100,'width':32,'height':16}," +
        "{'name':'ObneLor/SolEnergizer','x':240,'y':120,'width':32,'height':16}";

    /// <summary>
    /// Used after both the full and the skipped key cutscene, so the two paths must leave the same
    /// state: keys consumed and four DoNotLoad entries, no orbs or sol_camera flags left, player
    /// state 0 and lighting 0.2.
    /// </summary>
    static void AssertSolEndState(Game g)
    {
        Assert.Empty(g.Level.Entities.OfType<Key>());
        Assert.Equal(4, g.Level.Session.DoNotLoad.Count);
        Assert.True(g.Get<SolArtifact>().Activated);
        Assert.Equal(1f, g.Get<SolArtifact>().ActivationPercent);
        Assert.True(g.Level.Session.GetFlag("sol_activated"));
        Assert.Equal("BreezeContest2024/calsanor/suntemple", g.Level.ColorGrade);
        Assert.True(g.Printed("music event:/modded/sunset_breeze/postsong") && g.Printed("ambience event:/modded/sunset_breeze/amb_temple"));
        Assert.True(g.Get<SolTorch>().lit);
        Assert.All(g.Level.Entities.OfType<SolCrumbler>(), c => Assert.False(c.Collidable));
        Assert.True(g.Get<SolEnergizer>().Collidable);
        Assert.Empty(g.Level.Entities.OfType<AbsorbOrb>());
        Assert.DoesNotContain(g.Level.Session.Flags, f => f.StartsWith("sol_camera"));
        Assert.Equal(0, g.Player.StateMachine.State);
        Assert.Equal(0.2f, g.Level.Lighting.Alpha, 3);
    }

    [Fact]
    public void FourKeysAtTheRelicRunTheKeyCutscene()
    {
        using Game g = Map(Keys4 + Relic);
        // Walking right for 100 frames reaches the relic with four keys, and the player is held in
        // state 11 (Player.StDummy).
        g.Frames(100, "right");
        Assert.Equal(11, g.Player.StateMachine.State);
        Assert.NotNull(g.Get<KeyCutscene>());
        float[] orbit = null;
        // Samples each key's distance to the relic every frame until gem_get plays. The last
        // sample must show four keys 24 px away, and 12 absorb orbs exist at that moment.
        while (!g.Printed("gem_get"))
        {
            orbit = g.Level.Entities.OfType<Key>().Select(k => Vector2.Distance(k.Position, g.Get<SolArtifact>().Position)).ToArray();
            g.Frames(1);
        }
        Assert.All(orbit, d => Assert.Equal(24f, d, 0));
        Assert.Equal(4, orbit.Length);
        Assert.Equal(12, g.Level.Entities.OfType<AbsorbOrb>().Count());
        g.Frames(600);
        // sol_activated must be set exactly once. The first two arrowblock_break sounds come 15 ±
        // 1 frames apart.
        int activated = FramesOf("flag sol_activated set").Single();
        AssertSolEndState(g);
        Assert.True(g.Printed("flag sol_camera_target_crumb set") && g.Printed("flag sol_camera_target_energy set"));
        int[] breaks = FramesOf("arrowblock_break");
        Assert.Equal(15, breaks[1] - breaks[0], 1f);
        // The torch is 98.8 px from the relic: it lights 1.24 s after the activation.
        Assert.InRange(FramesOf("torch_lit").Single() - activated, 74, 78);
        Assert.Null(g.Get<KeyCutscene>());
    }

    [Theory]
    [InlineData(30)]
    [InlineData(200)]
    public void SkippingTheKeyCutsceneGivesItsEndStateAtOnce(int frames)
    {
        using Game g = Map(Keys4 + Relic);
        // 90 frames of walking start the cutscene. Skipping it after 30 or 200 more frames must
        // give the full end state immediately.
        g.Frames(90, "right");
        g.Frames(frames);
        g.Step("{\"skip\": true}");
        AssertSolEndState(g);
        Assert.Null(g.Get<KeyCutscene>());
    }

    [Fact]
    public void FewerThanFourKeysStartNothing()
    {
        using Game g = Map(Keys4.Substring(0, Keys4.LastIndexOf(",{")) + Relic);
        g.Frames(200, "right");
        Assert.Null(g.Get<KeyCutscene>());
        Assert.False(g.Get<SolArtifact>().Activated);
        Assert.Equal(Vector2.Zero, g.Get<SolArtifact>().shaker.Value);
        Assert.Equal(0, g.Player.StateMachine.State);
    }

    [Fact]
    public void DashCodeRunsTheHeartCutsceneOnceOnTheGround()
    {
        using Game g = Map("{'name':'ObneLor/SolArtifact','x':200,'y':100}", Dashes);
        SolArtifact sol = g.Get<SolArtifact>();
        // dash_dode is set while the player is in the air at y 120. The cutscene exists at once,
        // but the player stays in state 0 until after landing and is in state 11 by 30 frames.
        At(g, 40, 120);
        g.Step("{\"flag\": \"dash_dode\", \"frames\": 3}");
        Assert.True(g.Level.Session.GetFlag("its_all_done"));
        Assert.NotNull(g.Get<HeartCutscene>());
        Assert.Equal(0, g.Player.StateMachine.State);
        g.Frames(30);
        Assert.Equal(11, g.Player.StateMachine.State);
        // Mid-cutscene, the actualheart flag is set and the relic flashes. By the end heartalpha
        // is 0.4, heartcutscene_cam has been set and cleared again, and the player is released.
        g.Frames(160);
        Assert.True(g.Level.Session.GetFlag("heartcutscene_actualheart"));
        Assert.True(sol.FlashPercent > 0.05f);
        g.Frames(150);
        Assert.Equal(0.4f, sol.heartalpha, 2);
        Assert.False(g.Level.Session.GetFlag("heartcutscene_cam"));
        Assert.True(g.Printed("flag heartcutscene_cam set"));
        Assert.Equal(0, g.Player.StateMachine.State);
        Assert.Null(g.Get<HeartCutscene>());
        // After reload heartalpha is still 0.4. Across the whole run, including setting the flag
        // again, dash_code_complete is logged only once.
        Reload(g);
        Assert.Equal(0.4f, g.Get<SolArtifact>().heartalpha);
        g.Step("{\"flag\": \"dash_dode\", \"frames\": 60}");
        Assert.Single(FramesOf("dash_code_complete"));
    }

    [Fact]
    public void SkippingTheHeartCutsceneSetsItsEndFlagsAndAlpha()
    {
        using Game g = Map("{'name':'ObneLor/SolArtifact','x':200,'y':100}", Dashes);
        // Skipping 100 frames in must leave the same flags, alpha and player state as the full
        // run.
        g.Step("{\"flag\": \"dash_dode\", \"frames\": 100}");
        g.Step("{\"skip\": true}");
        Assert.True(g.Level.Session.GetFlag("heartcutscene_actualheart"));
        Assert.False(g.Level.Session.GetFlag("heartcutscene_cam"));
        Assert.Equal(0.4f, g.Get<SolArtifact>().heartalpha);
        Assert.Equal(0, g.Player.StateMachine.State);
    }

    [Fact]
    public void SwitchPressedByADashInItsDirectionWakesTheTemple()
    {
        using Game g = Map(Switch + ",{'name':'ObneLor/SolTorch','x':200,'y':168},{'name':'ObneLor/SolWall','x':312,'y':100,'height':24}");
        SolHeartsideSwitch button = g.Get<SolHeartsideSwitch>();
        SolWall wall = g.Get<SolWall>();
        Assert.True(wall.IceMode && wall.climbBlocker.Blocking);
        At(g, 120, 168);
        // A down-left dash leaves the button unpressed and the player airborne, so only a straight
        // dash toward the switch counts. The 40 frames let the player land before the real press.
        g.Press("dash", "left", "down");
        g.Frames(12);
        Assert.False(button.pressed);
        Assert.False(g.Player.onGround);
        Assert.False(g.Level.Session.GetFlag("sol_activated"));
        g.Frames(40);
        int pressed = PressSwitch(g);
        Assert.True(button.pressed && g.Level.Session.GetFlag("sol_activated"));
        Assert.Equal("push", button.sprite.CurrentAnimationID);
        // The press moves the switch 6 px left from x 100, lighting starts at about 0.61, and the
        // wall leaves ice mode with white tiles and a conveyor idle sound. Within 120 frames
        // lighting has eased to 0.2.
        Assert.Equal(94f, button.X);
        Assert.Equal("BreezeContest2024/calsanor/suntemple", g.Level.ColorGrade);
        Assert.Equal(0.61f, g.Level.Lighting.Alpha, 1);
        Assert.False(wall.IceMode || wall.climbBlocker.Blocking);
        Assert.All(wall.tiles, t => Assert.Equal(Color.White, t.Color));
        Assert.Equal("event:/env/local/09_core/conveyor_idle", wall.idleSfx.EventName);
        g.Frames(120);
        Assert.Equal(0.2f, g.Level.Lighting.Alpha, 3);
        Assert.Equal(0.2f, g.Level.Session.LightingAlphaAdd, 3);
        // The torch is 102 px from the switch: 0.64 s.
        Assert.InRange(FramesOf("torch_lit").Single() - pressed, 38, 42);
        Assert.Single(FramesOf("button_activate"));
    }

    [Fact]
    public void CrumblerBreaksWhenActivatedAndStaysBrokenOnReload()
    {
        using Game g = Map(Switch + ",{'name':'ObneLor/SolCrumbler','x':140,'y':152,'width':32,'height':16}");
        SolCrumbler crumbler = g.Get<SolCrumbler>();
        g.Frames(10);
        Assert.Equal(Vector2.Zero, crumbler.shaker.Value);
        PressSwitch(g);
        g.Frames(20);
        Assert.True(crumbler.shaker.Timer > 0f && crumbler.Collidable);
        g.Frames(60);
        Assert.Equal(1f, crumbler.activationPercent);
        Assert.Equal(4, FramesOf("debris_stone").Length);
        Assert.False(crumbler.Collidable);
        Assert.Equal(150, crumbler.Depth);
        // After reload it is already broken and no further debris sound is logged.
        Reload(g);
        crumbler = g.Get<SolCrumbler>();
        Assert.False(crumbler.Collidable);
        Assert.Equal(150, crumbler.Depth);
        Assert.Equal(4, FramesOf("debris_stone").Length);
    }

    [Fact]
    public void EnergizerBecomesSolidAndEnablesItsMovers()
    {
        using Game g = Map(Switch + ",{'name':'ObneLor/SolEnergizer','x':60,'y':152,'width':16,'height':16},{'name':'EltaTor/GolfBunker','x':60,'y':143,'width':16}");
        SolEnergizer energizer = g.Get<SolEnergizer>();
        Entity bunker = g.Level.Entities.Single(e => e.GetType().Name == "GolfBunker");
        Assert.False(energizer.Collidable || bunker.Visible);
        Assert.Equal(150, energizer.Depth);
        g.Frames(30, "right");
        Assert.True(g.Player.X > 80f);
        PressSwitch(g);
        // After the press the energizer sound plays once and 16 foreground particles of colour
        // FFEE88 are emitted. It turns solid at depth −150 and the bunker appears and turns solid.
        // Both the collision and the depth persist through reload.
        g.Frames(60);
        Assert.Single(FramesOf("modded/sunset_breeze/energizer"));
        Assert.Equal(16, g.Level.ParticlesFG.Emitted.Single(p => p.Key.Color == Calc.HexToColor("FFEE88")).Value);
        Assert.True(energizer.Collidable && bunker.Visible && bunker.Collidable);
        Assert.Equal(-150, energizer.Depth);
        Reload(g);
        Assert.True(g.Get<SolEnergizer>().Collidable);
        Assert.Equal(-150, g.Get<SolEnergizer>().Depth);
    }

    [Theory]
    [InlineData("BreezeContest2024/1-Submissions/calsanor", "sound event:/modded/sunset_breeze/landing")]
    [InlineData("Test/Map", "sound event:/char/madeline/surface_8/landing")]
    public void SurfaceSoundsInTheContestMap(string sid, string landing)
    {
        using Game g = Game.Room("", sid: sid);
        // Dropping from y 140 lands once. The contest sid must use the modded landing sound, and
        // any other sid uses the game's surface 8 sound.
        At(g, 40, 140);
        g.Frames(30);
        Assert.Single(FramesOf(landing));
    }

    [Fact]
    public void TorchLightsOnceThenFlickers()
    {
        using Game g = Map(Switch + ",{'name':'ObneLor/SolTorch','x':200,'y':168}", "'sol_activated'");
        SolTorch torch = g.Get<SolTorch>();
        Assert.True(torch.lit);
        Assert.Equal("lit", torch.Get<Sprite>().CurrentAnimationID);
        PressSwitch(g);
        g.Frames(60);
        Assert.Single(FramesOf("torch_lit"));
        Assert.Single(FramesOf("torch_loop"));
        Assert.Single(torch.Components.OfType<VertexLight>());
        Assert.Single(torch.Components.OfType<BloomPoint>());
        // Over 120 frames the radius stays between 44 and 52 and changes on between 8 and 40 of
        // the 119 frame pairs, so it flickers, but not every frame.
        var radii = Enumerable.Range(0, 120).Select(_ => { g.Frames(1); return torch.light.endRadius; }).ToList();
        Assert.All(radii, r => Assert.InRange(r, 44f, 52f));
        Assert.InRange(radii.Zip(radii.Skip(1)).Count(p => p.First != p.Second), 8, 40);
    }

    [Fact]
    public void RidgeGateAppearsThenSlidesToItsNodeOnce()
    {
        using Game g = Map("{'name':'ObneLor/MyRidgeGate','x':150,'y':100,'width':16,'height':32,'nodes':[[150,136]]}," +
            "{'name':'ObneLor/MyRidgeGate','x':36,'y':150,'width':16,'height':16,'nodes':[[36,100]]}");
        // Only one gate entity exists in the level. It is hidden and not solid until blockisslid
        // is set at frame 15, then appears by frame 18 with one stone_blockade sound. It is
        // between y 101 and 135 mid-slide and reaches its node at y 136 by frame 98.
        Gate gate = g.Get<Gate>();
        Assert.Single(g.Level.Entities.OfType<Gate>());
        Assert.False(gate.Visible || gate.Collidable);
        g.Frames(15);
        Assert.True(g.Level.Session.GetFlag("blockisslid"));
        Assert.False(gate.Visible);
        g.Frames(3);
        Assert.True(gate.Visible && gate.Collidable);
        Assert.Single(FramesOf("stone_blockade"));
        g.Frames(30);
        Assert.InRange(gate.Y, 101f, 135f);
        g.Frames(50);
        Assert.Equal(136f, gate.Y);
        // After reload the gate starts at its node and is solid, without playing the sound again.
        Reload(g);
        Assert.Equal(136f, g.Get<Gate>().Y);
        Assert.True(g.Get<Gate>().Collidable);
        Assert.Single(FramesOf("stone_blockade"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ResetControllerClearsItsFlags(bool controller)
    {
        using Game g = Map(Switch + (controller ? ",{'name':'ObneLor/ResetEverythingController','x':10,'y':10}" : ""), "'sol_activated'");
        Assert.Equal(!controller, g.Level.Session.GetFlag("sol_activated"));
        g.Step("{\"flag\": \"goingback\", \"frames\": 0}");
        if (controller)
            PressSwitch(g);
        Reload(g);
        Assert.Equal(!controller, g.Level.Session.GetFlag("goingback"));
        Assert.Equal(!controller, g.Level.Session.GetFlag("sol_activated"));
        Assert.Equal("none", g.Level.ColorGrade);
    }

    [Theory]
    [InlineData(false, 120, 0.61f)]
    [InlineData(true, 120, 0.25f)]
    public void LightingTriggerHoldsItsAlphaWhileInside(bool activated, int x, float alpha)
    {
        using Game g = Game.Room("", "{\"name\": \"ObneLor/StopLightFromBeingWeirdForNoReasonTrigger\", \"x\": 100, \"y\": 100, \"width\": 40, \"height\": 68}");
        if (activated)
            g.Step("{\"flag\": \"sol_activated\", \"frames\": 0}");
        At(g, x, 168);
        g.Frames(2);
        Assert.Equal(alpha, g.Level.Lighting.Alpha, 3);
    }
}
