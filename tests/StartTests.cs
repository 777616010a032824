using System.Linq;
using Celeste.Mod.EltaTor.Entities;
using Celeste.Mod.JoyrideHelper.Entities;
using Celeste.Mod.ObneLor;
using Xunit;

public class StartTests
{
    [Fact]
    public void FourModsLoadAndEachPlacesItsEntities()
    {
        using Game game = Game.Room("{\"name\": \"ObneLor/AuxLight\", \"x\": 100, \"y\": 100}, {\"name\": \"JoyrideHelper/FastShockwave\", \"x\": 20, \"y\": 100}, {\"name\": \"EltaTor/SampleEntity\", \"x\": 200, \"y\": 100}");
        Assert.Equal(new[] { "FixMirrorCrash", "ObneLor", "JoyrideHelper", "EltaTor" }, ModLoader.Modules.Select(m => m.GetType().Assembly.GetName().Name));
        Assert.NotNull(game.Get<AuxLight>());
        Assert.NotNull(game.Get<FastShockwave>());
        Assert.NotNull(game.Get<SampleEntity>());
        game.Frames(120);
        Assert.NotNull(game.Player);
    }
}
