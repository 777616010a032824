/*
 * Drives EltaTor's minigames and entities through the Game test harness. Each test builds a room
 * or a whole map from JSON, steps frames while holding or pressing inputs, and then checks entity
 * positions, player state and the lines the harness printed, read through Printed or Host.Output.
 * Helpers such as StartFishing and StartRhythm walk the player into a minigame first and hand back
 * the parts that later steps steer by. Calc.Random is a shared static, so a test that depends on
 * chance seeds it before the draws happen. Every Game is disposed by its test through using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod.EltaTor.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

public class EltaTorTests
{
    /// <summary>
    /// Empty input list, so Track can step a frame with nothing held.
    /// </summary>
    static readonly string[] None = Array.Empty<string>();

    /// <summary>
    /// Wraps solids, written as [x, y, width, height] rectangles, and entity JSON into one 320 by
    /// 184 room named a at the origin; the callers here always include a player entity in the list.
    /// </summary>
    static Game Map(string solids, string entities) =>
        new("{\"rooms\": [{\"name\": \"a\", \"x\": 0, \"y\": 0, \"width\": 320, \"height\": 184, \"solids\": [" + solids + "], \"entities\": [" + entities + "]}]}");

    /// <summary>Talks to the spot and returns the window's progress, bar and pointer on the player.</summary>
    static Image[] StartFishing(Game game)
    {
        // Seeded before the talk so any Calc.Random draws made by the fishing game repeat the same
        // way on each run.
        Calc.Random = new Random(1);
        game.Frames(2);
        game.Press("talk");
        game.Frames(1);
        Player p = game.Player;
        // The player is expected in state 11 and in the sitting animation while fishing; the
        // minigame's parts are images added to the player.
        Assert.Equal(11, p.StateMachine.State);
        Assert.Equal("sitDown", p.Sprite.CurrentAnimationID);
        // Every Image on the player except its own sprite; of the four, index 0 is skipped and the
        // rest are returned in order as progress, bar and pointer.
        Image[] parts = p.Components.OfType<Image>().Where(i => i != p.Sprite).ToArray();
        Assert.Equal(4, parts.Length);
        return parts[1..];
    }

    /// <summary>
    /// A simple controller: jump is held for the frame only while the pointer lies more than 5
    /// below the bar's Y (Y grows downwards). With the bar at -50 and the pointer at -44, -44 &gt;
    /// -45, so jump is held.
    /// </summary>
    static void Track(Game game, Image bar, Image pointer) => game.Frames(1, pointer.Position.Y > bar.Position.Y + 5 ? new[] { "jump" } : None);

    [Fact]
    public void FishingCatchesOnceTheProgressPassesThirty()
    {
        using Game game = Game.Room("""{"name": "EltaTor/FishingSpot", "x": 24, "y": 140, "width": 40, "height": 28}""");
        Image[] parts = StartFishing(game);
        Image progress = parts[0], bar = parts[1], pointer = parts[2];
        float least = 0f;
        // Capped at 3000 frames so a catch that never comes fails the assertions instead of
        // looping forever; the loop stops as soon as pico8_flag is printed.
        for (int i = 0; i < 3000 && !game.Printed("pico8_flag"); i++)
        {
            // Progress grows as a more negative Y scale, so the smallest value seen is the
            // furthest the progress got; it must pass -30.
            least = Math.Min(least, progress.Scale.Y);
            Track(game, bar, pointer);
            // On every tracked frame the bar stays between -63 and -45 and the pointer between -64
            // and -35, relative to the player.
            Assert.InRange(bar.Position.Y, -63f, -45f);
            Assert.InRange(pointer.Position.Y, -64f, -35f);
        }
        Assert.True(least < -30f);
        // After the catch the player is back in state 0 and only its own sprite remains as an
        // Image.
        Assert.Equal(0, game.Player.StateMachine.State);
        Assert.Single(game.Player.Components.OfType<Image>());
    }

    [Fact]
    public void FishingPointerKeepsItsRangeProgressShrinksBackAndADashEnds()
    {
        using Game game = Game.Room("""{"name": "EltaTor/FishingSpot", "x": 24, "y": 140, "width": 40, "height": 28}""");
        Image[] parts = StartFishing(game);
        Image progress = parts[0], bar = parts[1], pointer = parts[2];
        // Track until the progress reaches a scale of -5.
        while (progress.Scale.Y > -5f)
            Track(game, bar, pointer);
        // With no input for 120 frames the pointer settles at its lowest bound, -35, and the
        // progress shrinks back to -1 rather than to 0.
        game.Frames(120);
        Assert.Equal(-35f, pointer.Position.Y);
        Assert.Equal(-1f, progress.Scale.Y);
        // Holding jump for 60 frames pushes the pointer to its highest bound, -64; nothing has
        // been caught yet.
        game.Frames(60, "jump");
        Assert.Equal(-64f, pointer.Position.Y);
        Assert.False(game.Printed("pico8_flag"));
        // A dash ends the session: pico8_flag is printed only now, the player leaves state 11 and
        // the extra images are gone.
        game.Press("dash");
        Assert.True(game.Printed("pico8_flag"));
        Assert.NotEqual(11, game.Player.StateMachine.State);
        Assert.Single(game.Player.Components.OfType<Image>());
    }

    /// <summary>
    /// Builds a rhythm-game room and starts it by talking; the caller owns the returned Game and
    /// disposes it.
    /// </summary>
    static Game StartRhythm()
    {
        Game game = Game.Room("""{"name": "EltaTor/RhythmGame", "x": 24, "y": 140, "width": 40, "height": 28}""");
        game.Frames(2);
        game.Press("talk");
        game.Frames(2);
        return game;
    }

    /// <summary>
    /// The arrow with the largest Y, the furthest down and so the next to reach the hit area, since
    /// the arrows fall.
    /// </summary>
    static Arrow First(Game game) => game.Level.Entities.FindAll<Arrow>().OrderByDescending(a => a.Y).First();

    /// <summary>
    /// Steps frames until the arrow's Y exceeds the player's Y minus 37; with the player at 168,
    /// the arrow must pass 131.
    /// </summary>
    static void UntilInWindow(Game game, Arrow arrow)
    {
        while (arrow.Y <= game.Player.Y - 37f)
            game.Frames(1);
    }

    [Fact]
    public void RhythmGameSpawnsTheChartPopsHitsAndADashEndsIt()
    {
        using Game game = StartRhythm();
        Player p = game.Player;
        Assert.Equal(11, p.StateMachine.State);
        Assert.Equal("launch", p.Sprite.CurrentAnimationID);
        Sprite hitArea = p.Components.OfType<Sprite>().Single(s => s != p.Sprite);
        // The hit area sprite sits 32 above the player, the height at which a held arrow is later
        // pinned.
        Assert.Equal(-32f, hitArea.Position.Y);
        List<Arrow> arrows = game.Level.Entities.FindAll<Arrow>();
        // Each arrow's lane comes from its X: (X - player X + 24) / 16 indexes into LDUR, so an
        // arrow at player X - 24 reads L and one at player X + 24 reads R. Arrows are read from
        // the lowest up.
        Assert.Equal("LRURULRURUDRURULRURUDUDRURULRURUDRURUDRURUDUDLDUDURUDULRUURUDU",
            string.Concat(arrows.OrderByDescending(a => a.Y).Select(a => "LDUR"[(int)(a.X - p.X + 24f) / 16])));
        int frames = 0;
        // Counts frames until the song starts; it must start between 49 and 52 frames after
        // StartRhythm returns.
        for (; !game.Printed("sound event:/Alnetix_FinalCountdown"); frames++)
            game.Frames(1);
        Assert.InRange(frames, 49, 52);
        Arrow first = First(game);
        UntilInWindow(game, first);
        // The chart opens with L; holding left once that arrow is in the window pins it at the hit
        // area's height, p.Y - 32.
        game.Frames(5, "left");
        Assert.Equal(p.Y - 32f, first.Y);
        // 16 frames later the arrow has been removed from the scene.
        game.Frames(16);
        Assert.Null(first.Scene);
        // A dash clears every arrow, stops the song, takes the hit area off the player and frees
        // the player from state 11.
        game.Press("dash");
        Assert.Empty(game.Level.Entities.FindAll<Arrow>());
        Assert.True(game.Printed("sound stopped event:/Alnetix_FinalCountdown"));
        Assert.Null(hitArea.Entity);
        Assert.NotEqual(11, p.StateMachine.State);
    }

    [Fact]
    public void ADashBeforeTheSongStartsEndsTheGameWithoutIt()
    {
        using Game game = StartRhythm();
        // A dash before the song starts ends the game; 60 more frames show that no arrows come and
        // the song is never played.
        game.Press("dash");
        game.Frames(60);
        Assert.Empty(game.Level.Entities.FindAll<Arrow>());
        Assert.False(game.Printed("sound event:/Alnetix_FinalCountdown"));
    }

    /// <summary>
    /// Holding a direction shows that direction's animation on the hit area, which is the player's
    /// last Sprite; a non-direction input such as jump shows normal.
    /// </summary>
    [Theory]
    [InlineData("left", "left")]
    [InlineData("down", "down")]
    [InlineData("up", "up")]
    [InlineData("right", "right")]
    [InlineData("jump", "normal")]
    public void HitAreaShowsTheHeldDirection(string button, string animation)
    {
        using Game game = StartRhythm();
        game.Frames(1, button);
        Assert.Equal(animation, game.Player.Components.OfType<Sprite>().Last().CurrentAnimationID);
    }

    [Fact]
    public void HoldNoteEndsAfterItsLengthPlainNotePopsAndAMissedArrowFallsOn()
    {
        using Game game = StartRhythm();
        // The chart opens L, R, U: the first arrow is a hold note, the second a plain R note and
        // the third a U note that is never hit.
        Arrow hold = First(game), plain = game.Level.Entities.FindAll<Arrow>().OrderByDescending(a => a.Y).ElementAt(1),
            third = game.Level.Entities.FindAll<Arrow>().OrderByDescending(a => a.Y).ElementAt(2);
        UntilInWindow(game, hold);
        // Pressing right while the hold note is in the window must not pop the R arrow behind it.
        game.Press("right");
        Assert.NotEqual("pop", plain.Components.OfType<Sprite>().Last().CurrentAnimationID);
        // Holding left keeps the hold note alive for 30 frames; it is gone after 16 more.
        game.Frames(30, "left");
        Assert.NotNull(hold.Scene);
        game.Frames(16, "left");
        Assert.Null(hold.Scene);
        UntilInWindow(game, plain);
        // Right pressed with the plain note in the window pops it at once, and the note is removed
        // within 120 frames.
        game.Press("right");
        Assert.Equal("pop", plain.Components.OfType<Sprite>().Last().CurrentAnimationID);
        game.Frames(120);
        Assert.Null(plain.Scene);
        // The missed U arrow stays in the scene and keeps falling until it is more than 40 below
        // the player.
        Assert.NotNull(third.Scene);
        Assert.True(third.Y > game.Player.Y + 40f);
    }

    /// <summary>
    /// Four butterflies stand 12 apart from x 60 to 96, one per colour, and a detach trigger spans
    /// x 220 to 236.
    /// </summary>
    [Fact]
    public void ButterfliesFollowThenFlyToTheirColoursCornerAndBob()
    {
        using Game game = Game.Room(
            string.Join(", ", new[] { "Blue", "Green", "Yellow", "Red" }.Select((c, i) => "{\"name\": \"EltaTor/Butterfly\", \"x\": " + (60 + 12 * i) + ", \"y\": 160, \"values\": {\"Colour\": \"" + c + "\"}}")),
            """{"name": "EltaTor/DetachButterflyTrigger", "x": 220, "y": 120, "width": 16, "height": 48}""");
        // Walking right for 60 frames picks up all four as followers, with one strawberry_touch
        // line each.
        game.Frames(60, "right");
        List<Butterfly> flies = game.Level.Entities.FindAll<Butterfly>();
        Assert.Equal(4, game.Player.Leader.Followers.Count);
        Assert.All(flies, b => Assert.True(b.Follower.HasLeader));
        Assert.Equal(4, Host.Output.Count(l => l.Contains("strawberry_touch")));
        // 80 more frames reach the trigger, which releases every follower and prints the photo
        // filter line.
        game.Frames(80, "right");
        Assert.Empty(game.Player.Leader.Followers);
        Assert.True(game.Printed("theoselfie_photo_filter"));
        // 300 frames let each butterfly reach its corner; the next 60 frames record its Y before
        // each frame is stepped.
        game.Frames(300);
        // Expected resting point per colour: blue and green on top at Y 52, yellow and red below
        // at Y 132, with blue and yellow at X 120 and green and red at X 200.
        var corners = new Dictionary<string, Vector2> { ["Blue"] = new(120, 52), ["Green"] = new(200, 52), ["Yellow"] = new(120, 132), ["Red"] = new(200, 132) };
        var ys = flies.ToDictionary(b => b, b => new List<float>());
        for (int i = 0; i < 60; i++, game.Frames(1))
            flies.ForEach(b => ys[b].Add(b.Y));
        // Each butterfly rests at its colour's corner, which is its start field. It keeps its X
        // within 0.01 and bobs in Y within 8 of the corner by at least 0.5 over the 60 frames. It
        // can no longer be touched.
        foreach (Butterfly b in flies)
        {
            Assert.Equal(corners[b.Colour], b.start);
            Assert.Equal(b.start.X, b.X, 0.01f);
            Assert.InRange(ys[b].Min(), b.start.Y - 8f, b.start.Y + 8f);
            Assert.InRange(ys[b].Max(), ys[b].Min() + 0.5f, b.start.Y + 8f);
            Assert.False(b.Collidable);
        }
    }

    /// <summary>
    /// The floor's top is at 168 and a ledge fills x 0 to 100 from Y 120 down. The player starts on
    /// the ledge at x 80, and the 16 by 32 door spans x 110 to 126 and Y 96 to 128.
    /// </summary>
    [Fact]
    public void DashIntoTheDoorRefillsReboundsAndItFallsToTheTiles()
    {
        using Game game = Map("[0, 168, 320, 16], [0, 120, 100, 48]", """{"name": "player", "x": 80, "y": 120}, {"name": "EltaTor/FallingClutterDoor", "x": 110, "y": 96, "width": 16, "height": 32}""");
        FallingClutterDoor door = game.Get<FallingClutterDoor>();
        game.Frames(3);
        // Dashing right into the door prints a bump and a refill, leaves the player with 2 dashes
        // and throws it back up and to the left.
        game.Press("dash", "right");
        while (!game.Printed("forcefield_bump"))
            game.Frames(1);
        Assert.True(game.Printed("pinkdiamond_touch"));
        Assert.Equal(2, game.Player.Dashes);
        Assert.True(game.Player.Speed.X < 0f && game.Player.Speed.Y < 0f);
        // The hit triggers the door and starts its wiggle.
        Assert.True(door.Triggered && door.wiggler.Active);
        // The door is still at 96 after 30 frames. Within 60 more it lands at 136, its 32 height
        // above the floor at 168, and counts as Safe.
        game.Frames(30);
        Assert.Equal(96f, door.Y);
        game.Frames(60);
        Assert.True(game.Printed("fallblock_impact"));
        Assert.Equal(136f, door.Y);
        Assert.True(door.Safe);
    }

    /// <summary>
    /// The floor has a gap from x 96 to 112. The upper door (16 by 8, top 120) bridges it level
    /// with the ledge, and the lower door (16 by 12, top 152) sits in the gap below.
    /// </summary>
    [Fact]
    public void RiddenDoorLandsOnAnotherFallsAgainWhenItGoesAndLeavesTheRoom()
    {
        using Game game = Map("[0, 168, 96, 16], [112, 168, 208, 16], [0, 120, 96, 48]",
            """{"name": "player", "x": 60, "y": 120}, {"name": "EltaTor/FallingClutterDoor", "x": 96, "y": 120, "width": 16, "height": 8}, {"name": "EltaTor/FallingClutterDoor", "x": 96, "y": 152, "width": 16, "height": 12}""");
        FallingClutterDoor upper = game.Level.Entities.FindAll<FallingClutterDoor>().First(d => d.Y == 120f);
        // Walking 32 frames onto the upper door sets it off. 70 frames later it rests on the lower
        // door at 144 (152 minus its 8 height) with the player on it, and it is not Safe there.
        game.Frames(32, "right");
        game.Frames(70);
        Assert.Equal(144f, upper.Y);
        Assert.Equal(144f, game.Player.Y);
        Assert.False(upper.Safe);
        // The player walks off and, with 3 dashes set, dashes left back into the door: it bumps
        // but prints no refill.
        game.Frames(20, "right");
        game.Frames(10);
        game.Player.Dashes = 3;
        game.Press("dash", "left");
        game.Frames(10);
        Assert.True(game.Printed("forcefield_bump"));
        Assert.False(game.Printed("pinkdiamond_touch"));
        // Within 150 frames both doors have left through the gap, and fallblock_shake has been
        // printed three times in all.
        game.Frames(150);
        Assert.Empty(game.Level.Entities.FindAll<FallingClutterDoor>());
        Assert.Equal(3, Host.Output.Count(l => l.Contains("fallblock_shake")));
    }

    [Fact]
    public void StompingAGoombaFreezesBouncesAndRemovesIt()
    {
        using Game game = Game.Room("""{"name": "EltaTor/Goomba", "x": 200, "y": 160}""");
        Goomba goomba = game.Get<Goomba>();
        // The player is placed 3 left of the goomba and 30 above it, and falls onto it.
        game.Step("{\"at\": [" + (goomba.X - 3f) + ", 130]}");
        while (!game.Printed("thing_booped"))
            game.Frames(1);
        // The stomp prints thing_booped, starts the global freeze, bounces the player at a Y speed
        // of -140 and makes the goomba untouchable. It is removed within 30 frames and the player
        // lives.
        Assert.True(global::Celeste.Celeste.FreezeTimer > 0f);
        Assert.Equal(-140f, game.Player.Speed.Y);
        Assert.False(goomba.Collidable);
        game.Frames(30);
        Assert.Null(goomba.Scene);
        Assert.False(game.Player.Dead);
    }

    /// <summary>
    /// The floor runs from x 0 to 200 and from x 240 to 320 at Y 168, with a wall up to x 60 from Y
    /// 120 down. The player waits at x 280 on the far floor; one goomba walks on the floor and one
    /// starts in the air at (150, 100).
    /// </summary>
    [Fact]
    public void GoombaWalksTurnsAtWallsAndLedgesFallsAndKillsFromTheSide()
    {
        using Game game = Map("[0, 168, 200, 16], [0, 120, 60, 48], [240, 168, 80, 16]",
            """{"name": "player", "x": 280, "y": 168}, {"name": "EltaTor/Goomba", "x": 100, "y": 160}, {"name": "EltaTor/Goomba", "x": 150, "y": 100}""");
        Goomba walker = game.Level.Entities.FindAll<Goomba>().First(g => g.Y == 160f), faller = game.Level.Entities.FindAll<Goomba>().First(g => g != walker);
        // After 10 frames the walker has moved 5 left and the faller has dropped to 120.
        game.Frames(10);
        Assert.Equal(95f, walker.X);
        Assert.Equal(120f, faller.Y);
        List<float> xs = new();
        // Over 600 frames the walker turns 4 past the wall's edge at 60 and 3 short of the floor's
        // end at 200, so its X stays between 64 and 197.
        for (int i = 0; i < 600; i++, game.Frames(1))
            xs.Add(walker.X);
        Assert.Equal(64f, xs.Min());
        Assert.Equal(197f, xs.Max());
        // The player is placed 9 right of the walker on the floor; meeting it from the side kills
        // the player and prints snowball_impact.
        game.Step("{\"at\": [" + (walker.X + 9f) + ", 168]}");
        game.Frames(20);
        Assert.True(game.Printed("death at"));
        Assert.True(game.Printed("snowball_impact"));
    }

    /// <summary>
    /// The sample solid spans x 100 to 116 and Y 136 to 168 on the floor; walking right for 90
    /// frames, the player stops at 96, 4 short of its left edge.
    /// </summary>
    [Fact]
    public void SamplesArePlacedAndTheSolidBlocksThePlayer()
    {
        using Game game = Game.Room("""{"name": "EltaTor/SampleEntity", "x": 60, "y": 120}, {"name": "EltaTor/SampleActor", "x": 80, "y": 168}, {"name": "EltaTor/SampleSolid", "x": 100, "y": 136, "width": 16, "height": 32}""");
        Assert.NotNull(game.Get<SampleEntity>());
        Assert.NotNull(game.Get<SampleActor>());
        game.Frames(90, "right");
        Assert.Equal(96f, game.Player.X);
    }
}
