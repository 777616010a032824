/*
 * Runs a simulated game through the Game harness to check two mods: the FixMirrorCrash IL edit of
 * ResortMirror's BeforeRender, and JoyrideHelper's wall-explosion event, fast shockwave and lobby
 * pause-menu item. Rooms are built from JSON entity strings. Tests then advance frames, choose
 * pause items and read logged lines through Game.Printed and Host.Output. Some tests call Unload
 * and Load on the module instance to remove and reapply the hook, so the order of those calls
 * inside a test matters. Patch binds the private PatchBeforeRender so it can be run directly on a
 * copied method body.
 */
using System;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.FixMirrorCrash;
using Celeste.Mod.JoyrideHelper.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using MonoMod.Utils;
using Xunit;

public class MirrorJoyrideTests
{
    /// <summary>
    /// An entity-list fragment, not a whole map: a resort mirror with an NPC close by, spliced into
    /// a room by Game.Room.
    /// </summary>
    const string Mirror = "{\"name\": \"resortMirror\", \"x\": 100, \"y\": 120}, {\"name\": \"npc\", \"x\": 140, \"y\": 168}";

    /// <summary>
    /// A whole map with b-00 at the origin and a-00 at x 400, which has two spawns. The lobby test
    /// expects 424,168: the spawn at local x 24 plus the room's x 400, not the first-listed spawn
    /// at 200.
    /// </summary>
    const string TwoRooms = "{\"rooms\": [{\"name\": \"b-00\", \"x\": 0, \"y\": 0, \"width\": 320, \"height\": 184, \"solids\": [[0, 168, 320, 16]], " +
        "\"entities\": [{\"name\": \"player\", \"x\": 40, \"y\": 168}]}, {\"name\": \"a-00\", \"x\": 400, \"y\": 0, \"width\": 320, \"height\": 184, " +
        "\"solids\": [[0, 168, 320, 16]], \"entities\": [{\"name\": \"player\", \"x\": 200, \"y\": 168}, {\"name\": \"player\", \"x\": 24, \"y\": 168}]}]}";

    /// <summary>
    /// Every read builds a new delegate. If the private static method is not found, GetMethod
    /// yields null and CreateDelegate throws before any assertion runs.
    /// </summary>
    static ILContext.Manipulator Patch => (ILContext.Manipulator)Delegate.CreateDelegate(typeof(ILContext.Manipulator),
        typeof(FixMirrorCrashModule).GetMethod("PatchBeforeRender", BindingFlags.NonPublic | BindingFlags.Static));

    /// <summary>
    /// The trigger spans x 32 to 48 and y 136 to 168, so a player standing on a floor at y 168
    /// around x 40 is inside it.
    /// </summary>
    static string Event(string id) =>
        "{\"name\": \"eventTrigger\", \"x\": 32, \"y\": 136, \"width\": 16, \"height\": 32, \"values\": {\"event\": \"" + id + "\"}}";

    [Fact]
    public void MirrorSkipsAnNpcWithoutSpriteOnlyWhileTheEditIsOn()
    {
        using Game game = Game.Room(Mirror);
        // The reflection field staying null after 60 frames shows the NPC was passed over while
        // frames kept running without an exception.
        game.Frames(60);
        Assert.Null(game.Get<ResortMirror>().reflection);
        // With the hook removed, the next frame runs the unedited method and throws. Reloading
        // must make the very next frame work again and log the debug line.
        FixMirrorCrashModule.Instance.Unload();
        Assert.Throws<NullReferenceException>(() => game.Frames(1));
        FixMirrorCrashModule.Instance.Load();
        game.Frames(1);
        Assert.True(game.Printed("[Debug] FixMirrorCrash: Applying ResortMirror.BeforeRender patch."));
    }

    [Fact]
    public void AddingTheEditTwiceLeavesOneSpriteCheck()
    {
        using Game game = Game.Room(Mirror);
        // Load runs again on top of the hook applied at startup. The debug line shows the matcher
        // located the Sprite != null pattern.
        FixMirrorCrashModule.Instance.Load();
        Assert.True(game.Printed("[Debug] FixMirrorCrash: Found NPC.Sprite != null"));
        game.Frames(1);
        FixMirrorCrashModule.Instance.Unload();
        // The copy of orig_BeforeRender is patched twice away from the live hook. Single then
        // demands exactly one ldloc.1, ldfld Sprite, brfalse sequence, so a second pass must add
        // no duplicate check.
        DynamicMethodDefinition method = new(typeof(ResortMirror).GetMethod(nameof(ResortMirror.orig_BeforeRender)));
        new ILContext(method.Definition).Invoke(Patch);
        new ILContext(method.Definition).Invoke(Patch);
        Assert.Single(method.Definition.Body.Instructions, i => i.MatchLdloc1() && i.Next.MatchLdfld<NPC>("Sprite") && i.Next.Next.MatchBrfalse(out _));
    }

    [Fact]
    public void WithoutANullCheckTheEditLogsAnErrorAndLeavesTheMethod()
    {
        using Game game = Game.Room("");
        // Patch is run against the body of BeforeRender itself, where the NPC null check it
        // searches for is not found. It must log the error and leave the instruction count
        // unchanged.
        DynamicMethodDefinition method = new(typeof(ResortMirror).GetMethod(nameof(ResortMirror.BeforeRender)));
        int count = method.Definition.Body.Instructions.Count;
        new ILContext(method.Definition).Invoke(Patch);
        Assert.True(game.Printed("[Error] FixMirrorCrash: Could not find if (NPC != null) check"));
        Assert.Equal(count, method.Definition.Body.Instructions.Count);
    }

    [Fact]
    public void WallplosionThrowsDebrisAndSmokeThenLaunchesThePlayerRight()
    {
        // The fixed seed makes debris and particle spawns the same on every run.
        Calc.Random = new Random(1);
        using Game game = Game.Room("", Event("JB00_Wallplosion"));
        Player player = game.Player;
        // Facing left in a locked dummy state is the starting point the event must undo. Within
        // three frames the player faces right, is unlocked in StNormal and has speed x 400.
        player.Facing = Facings.Left;
        player.StateMachine.State = Player.StDummy;
        player.StateMachine.Locked = true;
        game.Frames(3);
        Level level = game.Level;
        Assert.Equal(Facings.Right, player.Facing);
        // The shockwave starts 64 px left of the player, while all 20 debris pieces start 64 px to
        // the right.
        Assert.Equal(player.Position - new Vector2(64, 0), game.Get<FastShockwave>().Position);
        Assert.Equal(20, level.Entities.FindAll<Debris>().Count(d => d.X == player.X + 64));
        Assert.Equal(20, level.ParticlesFG.Emitted[JB00_Wallplosion.p_CoverSmoke]);
        Assert.Equal(20, level.ParticlesFG.Emitted[JB00_Wallplosion.p_CoverSmoke2]);
        Assert.NotNull(level.FlashColor);
        // The event entity has removed itself by the third frame.
        Assert.Null(game.Get<JB00_Wallplosion>());
        Assert.Equal((Player.StNormal, false, 400f), (player.StateMachine.State, player.StateMachine.Locked, player.Speed.X));
        // lastShake is the last of the next 40 frames in which the camera sat off the player's
        // camera target. The offset must end between frame 16 and 21.
        int lastShake = 0;
        for (int i = 1; i <= 40; i++)
        {
            game.Frames(1);
            if (level.Camera.Position.X != player.CameraTarget.X)
                lastShake = i;
        }
        Assert.InRange(lastShake, 16, 21);
        Assert.True(level.ParticlesBG.Emitted[JB00_Wallplosion.p_DebrisSmoke] >= 20);
    }

    [Fact]
    public void AnotherEventIsNotHandled()
    {
        using Game game = Game.Room("", Event("JB00_Other"));
        // An unknown event id only logs that no handler exists and spawns no debris.
        game.Frames(3);
        Assert.True(game.Printed("No handler for the event JB00_Other"));
        Assert.Empty(game.Level.Entities.FindAll<Debris>());
    }

    [Fact]
    public void ShockwaveFromTheMapSweepsRightAndRemovesItselfPastTheRoom()
    {
        using Game game = Game.Room("{\"name\": \"JoyrideHelper/FastShockwave\", \"x\": 20, \"y\": 100}");
        FastShockwave wave = game.Get<FastShockwave>();
        // Six frames move the wave from x 20 to 80 (within 0.01) and bring distortion alpha to
        // 0.4. By frame 15 alpha is at 1.
        game.Frames(6);
        Assert.Equal((80f, 0.4f), (wave.X, wave.distortionAlpha), (a, b) => Math.Abs(a.Item1 - b.Item1) < 0.01f && Math.Abs(a.Item2 - b.Item2) < 0.001f);
        game.Frames(9);
        Assert.Equal(1f, wave.distortionAlpha);
        // The same instance is still present at frame 31 and is removed by frame 33.
        game.Frames(16);
        Assert.Same(wave, game.Get<FastShockwave>());
        game.Frames(2);
        Assert.Null(game.Get<FastShockwave>());
    }

    [Fact]
    public void ReturnToLobbyStopsTimeThenMovesTheSamePlayerToTheLobbySpawn()
    {
        using Game game = new(TwoRooms);
        Player player = game.Player;
        // Choosing the item closes the menu at once. Fifteen frames later time is frozen and the
        // room is still b-00. By frame 55, a-00 has loaded exactly once, the same Player object
        // has moved to its spawn with a matching respawn point, time runs again and a wipe-in is
        // playing.
        game.Step("{\"pause\": \"Return to Lobby\"}");
        Assert.Null(game.Get<TextMenu>());
        game.Frames(15);
        Assert.Equal((0f, "b-00"), (Engine.TimeRate, game.Level.Session.Level));
        game.Frames(40);
        Assert.Single(Host.Output, line => line.Contains("room a-00 loaded"));
        Assert.Equal("a-00", game.Level.Session.Level);
        Assert.Same(player, game.Level.Entities.FindAll<Player>().Single());
        Assert.Equal(new Vector2(424, 168), player.Position);
        Assert.Equal(player.Position, game.Level.Session.RespawnPoint);
        Assert.Equal(1f, Engine.TimeRate);
        Assert.True(game.Level.Entities.FindAll<ScreenWipe>().Single().WipeIn);
    }

    [Theory]
    [InlineData("b-01", "Resume, Retry, Return to Lobby, Save & Quit")]
    [InlineData("a-00", "Resume, Retry, Save & Quit")]
    public void LobbyItemIsOnlyInThePlayRooms(string room, string items)
    {
        using Game game = Game.Room("", room: room);
        // Opening the pause menu without choosing anything prints its items. The lobby entry
        // appears for b-01 but not for a-00.
        game.Step("{\"pause\": \"none\"}");
        Assert.True(game.Printed("pause menu items: " + items));
    }

    [Fact]
    public void WithoutRetryNoLobbyItemIsAdded()
    {
        using Game game = Game.Room("");
        // Invokes Everest's private CreatePauseMenuButtons directly with a menu holding only
        // Resume and no Retry button. No lobby item may be added, so one item remains.
        TextMenu menu = new();
        menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_resume")));
        typeof(Everest.Events.Level).GetMethod("CreatePauseMenuButtons", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { game.Level, menu, false });
        Assert.Single(menu.Items);
    }
}
