using System;
using System.Linq;
using System.Text.Json;
using Celeste;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A game as the host starts it: the mods loaded as the example loads them, a map, frames with input.</summary>
public sealed class Game : IDisposable
{
    public Level Level;

    public Game(string map)
    {
        ModLoader.LoadAll(ModLoader.FindRoot());
        using JsonDocument document = JsonDocument.Parse(map);
        Level = Host.Start(document.RootElement);
    }

    /// <summary>A one-room map (320x184, floor at y 168, player at x 40) with these entities and triggers (JSON items).</summary>
    public static Game Room(string entities, string triggers = "", string sid = "Test/Map", string room = "b-00") => new(
        "{\"sid\": \"" + sid + "\", \"rooms\": [{\"name\": \"" + room + "\", \"x\": 0, \"y\": 0, \"width\": 320, \"height\": 184, " +
        "\"solids\": [[0, 168, 320, 16]], \"entities\": [{\"name\": \"player\", \"x\": 40, \"y\": 168}" + (entities == "" ? "" : ", " + entities) +
        "], \"triggers\": [" + triggers + "]}]}");

    public Player Player => Level.Tracker.GetEntity<Player>();
    public T Get<T>() where T : Entity => Level.Tracker.GetEntity<T>();

    public void Frames(int count, params string[] held)
    {
        for (int i = 0; i < count; i++)
            Host.Frame(held);
    }

    public void Press(params string[] buttons) => Host.Frame(buttons, buttons);

    public void Step(string json)
    {
        using JsonDocument document = JsonDocument.Parse(json);
        Host.Step(document.RootElement);
    }

    public bool Printed(string text) => Host.Output.Any(line => line.Contains(text));

    public void Dispose() => ModLoader.UnloadAll();
}
