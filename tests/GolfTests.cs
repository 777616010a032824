/*
 * Tests the golf minigame end to end through the Game harness. Talking to a ball starts a swing,
 * the aim and power bar are steered with held inputs, and the shot, bounces, water, sand, springs
 * and switches are checked by position and printed lines. Hole tests start the ball already inside
 * the hole trigger, so the hole completes at whatever stroke count the test presets. They then
 * check the controller's text, the scores kept in EltaTorModule.Session and SaveData, and the move
 * to the next room. Rooms are written with single quotes, which the helpers swap for double quotes
 * before parsing.
 */
using System;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.EltaTor;
using Celeste.Mod.EltaTor.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

public class GolfTests
{
    /// <summary>
    /// The ball rests one above the top of Floor, the default solid rectangle, and 10 right of the
    /// player at x 40.
    /// </summary>
    const string Ball = "{'name': 'EltaTor/GolfBall', 'x': 50, 'y': 167}", Floor = "[0, 168, 320, 16]";

    /// <summary>Maps and rooms written with single quotes; each room has a floor at 168 and a player at (40, 168).</summary>
    static Game Map(string rooms, string flags = "") => new(("{'sid': 'Golf/Test', 'flags': [" + flags + "], 'rooms': [" + rooms + "]}").Replace('\'', '"'));
    /// <summary>
    /// Builds a single room, named b-00 unless another name is given, through Game.Room after
    /// swapping quotes in the entity and trigger lists.
    /// </summary>
    static Game R(string entities, string triggers = "", string room = "b-00") => Game.Room(entities.Replace('\'', '"'), triggers.Replace('\'', '"'), room: room);
    /// <summary>
    /// JSON for a 320 by 184 room at (x, y) whose player entity at (40, 168) always comes first;
    /// extra entities follow a comma only when given. Doubled braces are literal braces in the
    /// interpolated string.
    /// </summary>
    static string Room(string name, int x, string entities, string triggers = "", string solids = Floor, int y = 0) =>
        $"{{'name': '{name}', 'x': {x}, 'y': {y}, 'width': 320, 'height': 184, 'solids': [{solids}], 'entities': [{{'name': 'player', 'x': 40, 'y': 168}}{(entities == "" ? "" : ", " + entities)}], 'triggers': [{triggers}]}}";
    /// <summary>
    /// A hole room at x 0 with a ball at (200, 167) and a controller for hole 1 whose next hole is
    /// always h2. Its trigger spans x 190 to 210 and Y 150 to 168, so it already holds the ball.
    /// </summary>
    static string Hole(string name, int course, int par, bool final = false) => Room(name, 0,
        $"{{'name': 'EltaTor/GolfBall', 'x': 200, 'y': 167}}, {{'name': 'EltaTor/GolfHoleController', 'x': 0, 'y': 0, 'values': {{'Par': {par}, 'HoleNumber': 1, 'CourseNumber': {course}, 'NextHole': 'h2', 'FinalHole': {final.ToString().ToLower()}}}}}",
        "{'name': 'EltaTor/GolfHoleTrigger', 'x': 190, 'y': 150, 'width': 20, 'height': 18}");
    /// <summary>
    /// Reads a private instance field by name through reflection; a wrong name makes GetField
    /// return null, and GetValue then throws.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    /// <summary>
    /// Waits 5 frames, presses talk to start a swing and returns the room's ball.
    /// </summary>
    static GolfBall Talk(Game game)
    {
        game.Frames(5);
        game.Press("talk");
        return game.Get<GolfBall>();
    }

    [Theory]
    [InlineData(40, 14.6f)] // 34 frames charged after the 0.3 s wait
    [InlineData(140, 31.4f)] // up to 43, then 29 frames drained
    public void ShotHitsAtTheChargedPowerAndAim(int dashFrames, float bar)
    {
        using Game game = R(Ball);
        GolfBall ball = Talk(game);
        // The ball lies right of the player, so the swing starts facing right in state 11.
        Assert.Equal((11, "golf_lift", Facings.Right), (game.Player.StateMachine.State, game.Player.Sprite.CurrentAnimationID, game.Player.Facing));
        Assert.NotNull(game.Get<GolfUI>());
        // The aim starts at -π/4, up and to the right since Y grows downwards; 10 frames of up
        // raise it to -π/3.
        Assert.Equal(-MathF.PI / 4f, ball.angle, 4);
        game.Frames(10, "up");
        Assert.Equal(-MathF.PI / 3f, ball.angle, 4);
        game.Frames(dashFrames, "dash");
        game.Frames(1);
        // Power is -p² + 240p + 50, with p the bar over its maximum of 43, and the bar climbs 0.4
        // a frame from 1. A bar of 14.6 (1 + 0.4 × 34) gives p ≈ 0.3395 and a power of about
        // 131.37; a bar of 31.4 gives about 224.72.
        float p = bar / 43f;
        Assert.Equal(-p * p + 240f * p + 50f, ball.modifiedPower, 1);
        // Letting go of dash takes the shot: stroke 1, the swing animation, the UI removed, the
        // hit sound and the stroke text, while the player stays in state 11.
        Assert.Equal((1, "golf_swing", 11), (ball.currentStroke, game.Player.Sprite.CurrentAnimationID, game.Player.StateMachine.State));
        Assert.Null(game.Get<GolfUI>());
        Assert.True(game.Printed("sound event:/Golf/BreezeContest2024_Alnetix_GolfHit") && game.Printed("text: Stroke: 1"));
        // 16 frames later the player is free and the ball has passed x 60.
        game.Frames(16);
        Assert.Equal(0, game.Player.StateMachine.State);
        Assert.True(ball.X > 60);
    }

    /// <summary>
    /// A ball at x 34 lies left of the player at x 40, so the aim starts at -3π/4, facing left. A
    /// jump one frame in does not cancel the swing; a jump after 8 frames, or moving the player to
    /// (35, 150), cancels it and frees the player. No stroke is ever counted.
    /// </summary>
    [Theory]
    [InlineData(1, "jump", false)]
    [InlineData(8, "jump", true)]
    [InlineData(8, "lift", true)]
    public void JumpAfterATenthOrLeavingTheBallCancelsTheSwing(int wait, string how, bool cancelled)
    {
        using Game game = R("{'name': 'EltaTor/GolfBall', 'x': 34, 'y': 167}", room: "HUB");
        Assert.Equal(-3 * MathF.PI / 4f, Talk(game).angle, 4);
        Assert.Equal(Facings.Left, game.Player.Facing);
        game.Frames(wait);
        if (how == "jump")
            game.Press("jump");
        else
            game.Step("{\"at\": [35, 150]}");
        Assert.Equal(cancelled, game.Get<GolfUI>() == null);
        Assert.Equal(cancelled ? 0 : 11, game.Player.StateMachine.State);
        Assert.False(game.Printed("Stroke:"));
    }

    [Fact]
    public void DroppedBallBouncesOffTheFloorAndRests()
    {
        using Game game = R("{'name': 'EltaTor/GolfBall', 'x': 100, 'y': 100}");
        // Dropped from Y 100, the ball lands with the dirt sound and within 200 frames rests at
        // 167, one above the floor.
        game.Frames(200);
        Assert.True(game.Printed("bird_land_dirt"));
        Assert.Equal(new Vector2(100, 167), game.Get<GolfBall>().Position);
    }

    /// <summary>
    /// Room c1 adds a wall from x 312 to 320, a wall spring at x 8 under the ball, a vanilla touch
    /// switch at x 290 and a golf touch switch at x 262.
    /// </summary>
    [Fact]
    public void SpringThrowsTheBallAndTouchSwitchesTurnOnUnderIt()
    {
        using Game game = Map(Room("c1", 0, "{'name': 'wallSpringLeft', 'x': 8, 'y': 160}, {'name': 'touchSwitch', 'x': 290, 'y': 160}, {'name': 'EltaTor/GolfTouchSwitch', 'x': 262, 'y': 160}, {'name': 'EltaTor/GolfBall', 'x': 12, 'y': 120}",
            solids: Floor + ", [312, 0, 8, 168]"));
        // Standing on the golf switch for 10 frames does not turn it on.
        game.Step("{\"at\": [262, 168], \"frames\": 10}");
        Assert.False(game.Get<GolfTouchSwitch>().Switch.Activated);
        // The player then waits at x 150 while the ball falls onto the spring, which has been
        // given a GolfBallSpringCollider and plays its sound. Every touch switch ends finished,
        // and the flag is set exactly once.
        game.Step("{\"at\": [150, 168], \"frames\": 140}");
        Assert.NotNull(game.Get<Spring>().Get<GolfBallSpringCollider>());
        Assert.True(game.Printed("sound event:/game/general/spring"));
        Assert.All(game.Level.Tracker.GetEntities<TouchSwitch>(), s => Assert.True(((TouchSwitch)s).Switch.Finished));
        Assert.Single(Host.Output, l => l.EndsWith("flag Alnetix_GolfTouchSwitch set"));
    }

    [Fact]
    public void WaterSplashesAndSlowsTheBallThatIsLostOnItsBottom()
    {
        using Game game = R("{'name': 'water', 'x': 100, 'y': 120, 'width': 40, 'height': 48}, {'name': 'EltaTor/GolfBall', 'x': 120, 'y': 40}");
        // The ball drops from Y 40 onto water whose top is at 120. The splash line is printed
        // tagged 59, on the frame stepped here, and the ball's fall during that frame is the step
        // measured.
        game.Frames(58);
        GolfBall ball = game.Get<GolfBall>();
        float before = ball.Y;
        game.Frames(1);
        Assert.True(game.Printed("59: sound event:/Golf/BreezeContest2024_Alnetix_Splash"));
        float step = ball.Y - before;
        game.Frames(5);
        // The next 5 frames move the ball less than 4 such steps, so the water has slowed it; it
        // is lost within 40 more frames.
        Assert.True(ball.Y - before < 4 * step);
        game.Frames(40);
        Assert.True(game.Printed("death at"));
    }

    [Fact]
    public void SandSlowsTheBallAndAShotFromItThrowsSand()
    {
        using Game game = R("{'name': 'EltaTor/GolfBunker', 'x': 56, 'y': 160, 'width': 32}, {'name': 'EltaTor/GolfBall', 'x': 70, 'y': 120}");
        // The ball lands in the bunker (x 56 to 88, top at 160) with the sand sound; the player is
        // then moved to x 60 beside it and swings.
        game.Frames(60);
        Assert.True(game.Printed("sound event:/Golf/BreezeContest2024_Alnetix_SandCollide"));
        game.Step("{\"at\": [60, 168], \"frames\": 2}");
        game.Press("talk");
        game.Frames(30, "dash");
        game.Frames(1);
        // 30 dash frames leave the bar at 1 + 0.4 × 14 = 6.6, so p ≈ 0.1535 and the power is about
        // 86.8; from sand it is scaled by 0.8 to about 69.5. The thrown sand shows up as a
        // SandRenderer.
        float p = (1f + 0.4f * 14) / 43f;
        Assert.Equal((-p * p + 240f * p + 50f) * 0.8f, game.Get<GolfBall>().modifiedPower, 1);
        Assert.NotNull(game.Get<SandRenderer>());
    }

    [Theory]
    [InlineData("'Colour': 'ff0000'")]
    [InlineData("'Random': true")]
    public void ColourTriggerRecoloursAndTossesTheBall(string values)
    {
        using Game game = Map(Room("k1", -1280, "{'name': 'EltaTor/GolfBall', 'x': 200, 'y': 100}", "{'name': 'EltaTor/GolfBallColourTrigger', 'x': 190, 'y': 140, 'width': 20, 'height': 28, 'values': {" + values + "}}", y: -300));
        // Seeded after the map is built but before the ball reaches the trigger. A random recolour
        // therefore takes the first draw of Random(3), which a separate Random(3) reproduces for
        // the expected colour.
        Calc.Random = new Random(3);
        Color expected = values.Contains("Random") ? GolfBall.ballColours[new Random(3).Next(GolfBall.ballColours.Length)] : new Color(255, 0, 0);
        // By frame 39 the trigger has recoloured both the saved colour and the ball's sprite. The
        // ball stands at X -1203, 77 right of the room's edge at -1280, and it is higher 3 frames
        // later.
        game.Frames(39);
        GolfBall ball = game.Get<GolfBall>();
        Assert.Equal(expected, EltaTorModule.SaveData.ballColour);
        Assert.Equal(expected, ball.Get<Sprite>().Color);
        Assert.Equal(-1203, ball.X);
        float y = ball.Y;
        game.Frames(3);
        Assert.True(ball.Y < y);
    }

    [Fact]
    public void BallBreaksAMiniHeart()
    {
        using Game game = R("{'name': 'CollabUtils2/MiniHeart', 'x': 100, 'y': 150}, {'name': 'EltaTor/GolfBall', 'x': 100, 'y': 100}");
        // Falling from Y 100 onto the mini heart at 150, the ball collects it and the heart leaves
        // the level.
        game.Frames(40);
        Assert.True(game.Printed("mini heart collected"));
        Assert.DoesNotContain(game.Level.Entities, e => e.GetType().Name == "MiniHeart");
    }

    /// <summary>
    /// In the first case the spring throws the ball out over a long floor and FORE! is printed; in
    /// the second the ball drops through a gap from x 150 to 170 with no FORE!. Each ball is lost
    /// between frame alive and alive + 6.
    /// </summary>
    [Theory]
    [InlineData("[0, 168, 400, 16]", "{'name': 'wallSpringLeft', 'x': 280, 'y': 160}, {'name': 'EltaTor/GolfBall', 'x': 284, 'y': 120}", 168, true)]
    [InlineData("[0, 168, 150, 16], [170, 168, 150, 16]", "{'name': 'EltaTor/GolfBall', 'x': 160, 'y': 100}", 76, false)]
    public void BallOutOfTheRoomIsLost(string solids, string entities, int alive, bool fore)
    {
        using Game game = Map(Room("f1", 0, entities, solids: solids));
        game.Frames(alive);
        Assert.False(game.Printed("death at"));
        game.Frames(6);
        Assert.True(game.Printed("death at"));
        Assert.Equal(fore, game.Printed("FORE!"));
    }

    /// <summary>
    /// The first room gains a key at the player's spot. In h2 the built-in player moves to x 30,
    /// and a second player entity stands at x 280.
    /// </summary>
    [Fact]
    public void HoleInOneHoldsThePlayerRecordsTheScoreAndMovesToTheNextHole()
    {
        using Game game = Map(Hole("h1", 2, 3).Replace("'entities': [", "'entities': [{'name': 'key', 'x': 40, 'y': 160}, ") + ", " +
            Room("h2", 400, "{'name': 'player', 'x': 280, 'y': 168}").Replace("'x': 40, 'y': 168", "'x': 30, 'y': 168"));
        // The ball starts inside the trigger, so presetting stroke 1 makes this a hole in one.
        game.Get<GolfBall>().currentStroke = 1;
        // 45 frames in, the confetti, the clap and the hole-in-one text appear while the player is
        // held in state 11.
        game.Frames(45);
        Assert.NotNull(game.Get<SummitCheckpoint.ConfettiRenderer>());
        Assert.True(game.Printed("sound event:/Golf/BreezeContest2024_Alnetix_GolfClap") && game.Printed("Hole in One!!!"));
        Assert.Equal(11, game.Player.StateMachine.State);
        // 92 frames later a spotlight wipe has begun, and hole 1 of course 2 stores -2: one stroke
        // minus par 3.
        game.Frames(92);
        Assert.NotNull(game.Get<SpotlightWipe>());
        Assert.Equal(-2, EltaTorModule.Session.CourseTwoScores[1]);
        // 110 frames later the player is in h2 at (430, 168), the room's x 400 plus its first
        // player spot at 30, still followed by the key.
        game.Frames(110);
        Assert.Equal("h2", game.Level.Session.Level);
        Assert.Equal(new Vector2(430, 168), game.Player.Position);
        Assert.Single(game.Player.Leader.Followers);
        Assert.NotNull(game.Get<Key>());
    }

    [Theory]
    [InlineData(1, false, "h2")]
    [InlineData(4, true, "HeartRoom")]
    public void ReplayedHoleReplacesItsScoreAndCourseFourRecordsNothing(int course, bool final, string next)
    {
        using Game game = Map(Hole("h1", course, 3, final) + ", " + Room("h2", 400, "") + ", " + Room("HeartRoom", 800, ""));
        // A stale score of 7 is preset for hole 1. No stroke is set, so the hole completes at 0
        // strokes: course 1 replaces the 7 with -3, and course 4 leaves it. A final hole leads to
        // HeartRoom instead of h2, and no other course gains a score.
        EltaTorModule.Session.CourseOneScores[1] = 7;
        game.Frames(250);
        Assert.Equal(next, game.Level.Session.Level);
        Assert.Equal(course == 1 ? -3 : 7, EltaTorModule.Session.CourseOneScores[1]);
        Assert.Empty(EltaTorModule.Session.CourseTwoScores.Concat(EltaTorModule.Session.CourseThreeScores));
    }

    [Fact]
    public void TutorialHoleOnlyPlaysTheFlagAndConfetti()
    {
        using Game game = Map(Hole("Tutorial", 1, 3) + ", " + Room("h2", 400, ""));
        // A hole room named Tutorial plays only the flag and the confetti: no clap, no result text
        // and no move to h2, and the player is back in state 0.
        game.Frames(250);
        Assert.True(game.Printed("pico8_flag") && game.Printed("checkpoint_confetti"));
        Assert.False(game.Printed("GolfClap") || game.Printed("Hole in One"));
        Assert.Equal(("Tutorial", 0), (game.Level.Session.Level, game.Player.StateMachine.State));
    }

    /// <summary>
    /// The result depends on strokes minus par, except that one stroke is always a hole in one: -4
    /// is Condor, -3 Albatross, -2 Eagle, -1 Birdie, 0 Par, +1 to +3 the Bogeys, and +4 Hole
    /// Complete. For example, 3 strokes at par 7 is -4, a Condor.
    /// </summary>
    [Theory]
    [InlineData(1, 3, "Hole in One!!!")]
    [InlineData(3, 7, "Condor!")]
    [InlineData(0, 3, "Albatross!")]
    [InlineData(2, 4, "Eagle!")]
    [InlineData(2, 3, "Birdie!")]
    [InlineData(3, 3, "Par")]
    [InlineData(4, 3, "Bogey")]
    [InlineData(5, 3, "Double Bogey")]
    [InlineData(6, 3, "Triple Bogey")]
    [InlineData(7, 3, "Hole Complete")]
    public void HudDrawsTheHoleResult(int strokes, int par, string result)
    {
        using Game game = Map(Hole("h1", 1, par));
        game.Get<GolfBall>().currentStroke = strokes;
        game.Frames(45);
        Assert.True(game.Printed($"text: Par: {par} | Stroke: {strokes} | {result}"));
    }

    /// <summary>
    /// The controller prints its par, and the power bar picks frame B for course 2, C for course 3
    /// and A for course 5.
    /// </summary>
    [Theory]
    [InlineData(2, "PowerUI_mainB")]
    [InlineData(3, "PowerUI_mainC")]
    [InlineData(5, "PowerUI_mainA")]
    public void ControllerDrawsParAndPicksThePowerBarFrame(int course, string frame)
    {
        using Game game = R(Ball + ", {'name': 'EltaTor/GolfHoleController', 'x': 0, 'y': 0, 'values': {'Par': 4, 'CourseNumber': " + course + "}}");
        Talk(game);
        Assert.True(game.Printed("text: Par: 4"));
        Assert.Contains(game.Get<GolfUI>().Components.OfType<Image>(), i => i.Texture.AtlasPath.EndsWith(frame));
    }

    /// <summary>
    /// Holes 1 to holes each score each, so a full course totals 9 × each. The cases cover under
    /// par, over par, a better earlier best, the best-only display and an unfinished course of 8
    /// holes.
    /// </summary>
    [Theory]
    [InlineData(9, -1, 99, false, "Alnetix_Course1Complete, Alnetix_Course1UnderPar", -9)]
    [InlineData(9, 1, 99, false, "Alnetix_Course1Complete", 9)]
    [InlineData(9, -1, -12, false, "Alnetix_Course1Complete, Alnetix_Course1UnderPar", -12)]
    [InlineData(9, -1, 99, true, "Alnetix_Course1Complete", -9)]
    [InlineData(8, -1, 99, false, "", 99)]
    public void ScoreDisplayTotalsTheCourseAndKeepsTheBest(int holes, int each, int best, bool bestOnly, string flags, int newBest)
    {
        using Game game = R("{'name': 'EltaTor/GolfScoreDisplay', 'x': 100, 'y': 20, 'values': {'CourseNumber': 1, 'DisplayBestScoreOnly': " + bestOnly.ToString().ToLower() + "}}, " +
            "{'name': 'EltaTor/GolfScoreDisplay', 'x': 250, 'y': 20, 'values': {'CourseNumber': 1, 'DisplayBestScoreOnly': true}}");
        // The saved best and the session's per-hole scores are set before the reload, and one
        // frame lets the display entities read them.
        EltaTorModule.SaveData.CourseOneBestScore = best;
        for (int i = 1; i <= holes; i++)
            EltaTorModule.Session.CourseOneScores[i] = each;
        game.Level.Reload();
        game.Frames(1);
        // A finished course sets Course1Complete, plus Course1UnderPar when the total is negative.
        // The best becomes the lower of the old and new totals: -9 against 99 gives -9, but -12
        // stays against -9. An unfinished course changes nothing.
        Assert.Equal(flags, string.Join(", ", game.Level.Session.Flags.OrderBy(f => f)));
        Assert.Equal(newBest, EltaTorModule.SaveData.CourseOneBestScore);
        string sign = each > 0 ? "+" : "";
        // Positive scores carry a plus sign. The per-hole and total lines appear only when the
        // first display is not best-only, since the second display always is.
        Assert.Equal(!bestOnly, game.Printed($"Hole 1  | {sign}{each} | Hole 2") && game.Printed($"Total Score:  | {sign}{each * holes}"));
        // A Personal Best line is expected exactly when the best is no longer 99.
        Assert.Equal(newBest != 99, game.Printed($"Personal Best: | {(newBest > 0 ? "+" : "")}{newBest}"));
    }

    [Fact]
    public void BunkerTilesRideTheFallingDoor()
    {
        // Seeded before the map is built, so any random draws made while building or shaking
        // repeat on each run.
        Calc.Random = new Random(1);
        using Game game = Map(Room("b1", 0, "{'name': 'EltaTor/FallingClutterDoor', 'x': 100, 'y': 100, 'width': 32, 'height': 16}, {'name': 'EltaTor/GolfBunker', 'x': 100, 'y': 92, 'width': 32}")
            .Replace("'x': 40, 'y': 168", "'x': 116, 'y': 100"));
        // The player stands on the 32 by 16 door at (116, 100), which sets it falling, and a
        // 32-wide bunker sits on the door at Y 92.
        GolfBunker bunker = game.Get<GolfBunker>();
        // The bunker's four tiles are read from the end of each texture path, past the last slash
        // with seven more characters skipped: one Left, two Mid and one Right.
        Assert.Equal(new[] { "Left", "Mid", "Mid", "Right" }, bunker.Components.OfType<Image>().Select(i => i.Texture.AtlasPath[(i.Texture.AtlasPath.LastIndexOf('/') + 7)..]));
        bool shook = false;
        // The private imageOffset leaves zero at some point in the first 30 frames, while the door
        // shakes.
        for (int i = 0; i < 30; i++, game.Frames(1))
            shook |= Field<Vector2>(bunker, "imageOffset") != Vector2.Zero;
        game.Frames(100);
        Assert.True(shook);
        // Once the door lands at 152, its 16 height above the floor, the bunker rests at 144,
        // keeping the same 8 gap, with no offset.
        Assert.Equal((new Vector2(100, 144), Vector2.Zero), (bunker.Position, Field<Vector2>(bunker, "imageOffset")));
    }

    /// <summary>
    /// One bunker sits on a SolCrumbler at x 200, the other on a SolEnergizer at x 250. With
    /// sol_activated among the map's flags, the energizer's bunker is on and the crumbler's is off;
    /// without it, the reverse holds.
    /// </summary>
    [Theory]
    [InlineData("", false)]
    [InlineData("'sol_activated'", true)]
    public void BunkerIsEnabledAndDisabledWithItsSolid(string flags, bool energized)
    {
        using Game game = Map(Room("b1", 0, "{'name': 'ObneLor/SolCrumbler', 'x': 200, 'y': 136, 'width': 32, 'height': 32}, {'name': 'EltaTor/GolfBunker', 'x': 200, 'y': 128, 'width': 16}, " +
            "{'name': 'ObneLor/SolEnergizer', 'x': 250, 'y': 136, 'width': 32, 'height': 32}, {'name': 'EltaTor/GolfBunker', 'x': 250, 'y': 128, 'width': 24}"), flags);
        // Ordered by X, so the crumbler's bunker comes first.
        var bunkers = game.Level.Tracker.GetEntities<GolfBunker>().OrderBy(b => b.X).Select(b => (b.Collidable, b.Visible, b.Active));
        Assert.Equal(new[] { (!energized, !energized, !energized), (energized, energized, energized) }, bunkers);
    }

    [Fact]
    public void PlayerSpritesGetTheGolfAnimations()
    {
        using Game game = R("");
        // Both player sprite banks must share the very same golf_lift and golf_swing animation
        // objects as Alnetix_playerGolf.
        var golf = GFX.SpriteBank.SpriteData["Alnetix_playerGolf"].Sprite.Animations;
        foreach (string id in new[] { "player", "player_no_backpack" })
            Assert.All(new[] { "golf_lift", "golf_swing" }, a => Assert.Same(golf[a], GFX.SpriteBank.SpriteData[id].Sprite.Animations[a]));
    }
}
