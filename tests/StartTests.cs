/*
 * Builds one room holding vanilla and modded entities, checks that every module loaded and placed
 * its own entity, then runs frames and probes the game hooks those modules installed.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.EltaTor.Entities;
using Celeste.Mod.JoyrideHelper.Entities;
using Celeste.Mod.ObneLor;
using Xunit;

public class StartTests
{
    [Fact]
    public void FourModsLoadAndEachPlacesItsEntities()
    {
        using Game game = Game.Room("{\"name\": \"resortMirror\", \"x\": 16, \"y\": 120}, {\"name\": \"npc\", \"x\": 24, \"y\": 168}, {\"name\": \"spring\", \"x\": 280, \"y\": 168}, " +
            "{\"name\": \"ObneLor/AuxLight\", \"x\": 100, \"y\": 100}, {\"name\": \"JoyrideHelper/FastShockwave\", \"x\": 20, \"y\": 100}, {\"name\": \"EltaTor/SampleEntity\", \"x\": 200, \"y\": 100}",
            sid: "BreezeContest2024/1-Submissions/calsanor");
        // Order matters here: Assert.Equal compares the whole sequence, so modules must load
        // exactly in this order, identified by assembly name.
        Assert.Equal(new[] { "FixMirrorCrash", "ObneLor", "JoyrideHelper", "EltaTor" }, ModLoader.Modules.Select(m => m.GetType().Assembly.GetName().Name));
        Assert.NotNull(game.Get<AuxLight>());
        Assert.NotNull(game.Get<FastShockwave>());
        Assert.NotNull(game.Get<SampleEntity>());
        // Each module's Load hooked the game: the mirror edit, the surface sounds, the spring collider, the pause item.
        game.Frames(120);
        // Runs only after the 120 frames, so the surface sound table must already hold the modded
        // event.
        Assert.Equal("event:/modded/sunset_breeze", SurfaceIndex.GetPathFromIndex(8));
        Assert.NotNull(game.Get<Spring>().Get<GolfBallSpringCollider>());
        // The result is judged only by the text the game printed afterwards.
        Host.PressPauseItem(game.Level, "");
        Assert.True(game.Printed("Return to Lobby"));
    }
}
