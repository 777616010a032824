// Stand-in for the host program's frame loop and map playing: reads the map file, builds rooms, feeds input from its steps, prints what happens.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public static class Host
{
    public static readonly List<string> Output = new();
    private static readonly string[] playerSpriteIds = { "player", "player_no_backpack" };
    private static Dictionary<string, Type> customEntities;
    private static int assembliesSeen;
    private static string lastText = "";

    private static readonly Dictionary<string, Func<EntityData, Vector2, EntityID, Entity>> gameEntities = new()
    {
        ["spring"] = (d, o, id) => new Spring(d.Position + o, Spring.Orientations.Floor, true),
        ["wallSpringLeft"] = (d, o, id) => new Spring(d.Position + o, Spring.Orientations.WallLeft, true),
        ["wallSpringRight"] = (d, o, id) => new Spring(d.Position + o, Spring.Orientations.WallRight, true),
        ["touchSwitch"] = (d, o, id) => new TouchSwitch(d.Position + o),
        ["key"] = (d, o, id) => new Key(d, o, id),
        ["water"] = (d, o, id) => new Water(d.Position + o, true, false, d.Width, d.Height),
        ["jumpThru"] = (d, o, id) => new JumpThru(d.Position + o, d.Width, true),
        ["npc"] = (d, o, id) => new NPC(d.Position + o),
        ["resortMirror"] = (d, o, id) => new ResortMirror(d.Position + o),
        ["dashSwitchH"] = (d, o, id) => new DashSwitch(d.Position + o, d.Bool("leftSide") ? DashSwitch.Sides.Left : DashSwitch.Sides.Right, d.Bool("persistent"), d.Bool("allGates"), id, d.Attr("sprite", "default")),
        ["eventTrigger"] = (d, o, id) => new EventTrigger(d, o),
    };

    public static Level Level => Engine.Scene as Level;

    public static void Print(string line)
    {
        line = Engine.FrameCounter + ": " + line;
        Output.Add(line);
        Console.WriteLine(line);
    }

    /// <summary>The game's own content, shipped beside the stand-in.</summary>
    public static void LoadGameContent() => GFX.Load(Path.Combine(AppContext.BaseDirectory, "Content"));

    /// <summary>An entity of the map: the game's own by name, else a mod's [CustomEntity] type.</summary>
    public static Entity CreateEntity(Level level, EntityData data, Vector2 offset)
    {
        EntityID id = new(data.Level.Name, data.ID);
        if (gameEntities.TryGetValue(data.Name, out var create))
            return create(data, offset, id);
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        if (customEntities == null || assembliesSeen != assemblies.Length)
        {
            assembliesSeen = assemblies.Length;
            customEntities = new();
            foreach (Type type in assemblies.Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } }))
                foreach (string name in type.GetCustomAttribute<CustomEntityAttribute>()?.IDs ?? Array.Empty<string>())
                    customEntities[name] = type;
        }
        if (!customEntities.TryGetValue(data.Name, out Type entityType))
        {
            Print("unknown entity " + data.Name);
            return null;
        }
        if (entityType.GetConstructor(new[] { typeof(EntityData), typeof(Vector2), typeof(EntityID) }) is ConstructorInfo withId)
            return (Entity)withId.Invoke(new object[] { data, offset, id });
        if (entityType.GetConstructor(new[] { typeof(EntityData), typeof(Vector2) }) is ConstructorInfo withData)
            return (Entity)withData.Invoke(new object[] { data, offset });
        Entity entity = (Entity)Activator.CreateInstance(entityType);
        entity.Position = data.Position + offset;
        return entity;
    }

    public static MapData ReadMap(JsonElement root)
    {
        MapData map = new();
        foreach (JsonElement room in root.GetProperty("rooms").EnumerateArray())
        {
            LevelData level = new()
            {
                Name = room.GetProperty("name").GetString(),
                Bounds = new Rectangle(Int(room, "x"), Int(room, "y"), Int(room, "width"), Int(room, "height")),
            };
            if (room.TryGetProperty("solids", out JsonElement solids))
                foreach (JsonElement s in solids.EnumerateArray())
                    level.Solids.Add(new Rectangle(s[0].GetInt32(), s[1].GetInt32(), s[2].GetInt32(), s[3].GetInt32()));
            int nextId = 0;
            foreach (string list in new[] { "entities", "triggers" })
                foreach (JsonElement e in room.TryGetProperty(list, out JsonElement items) ? items.EnumerateArray() : default)
                {
                    EntityData data = new()
                    {
                        ID = e.TryGetProperty("id", out JsonElement id) ? id.GetInt32() : nextId,
                        Name = e.GetProperty("name").GetString(),
                        Level = level,
                        Position = new Vector2(Int(e, "x"), Int(e, "y")),
                        Width = Int(e, "width"),
                        Height = Int(e, "height"),
                    };
                    nextId = Math.Max(nextId, data.ID) + 1;
                    if (e.TryGetProperty("nodes", out JsonElement nodes))
                        data.Nodes = nodes.EnumerateArray().Select(n => new Vector2(n[0].GetSingle(), n[1].GetSingle())).ToArray();
                    if (e.TryGetProperty("values", out JsonElement values))
                        foreach (JsonProperty value in values.EnumerateObject())
                            data.Values[value.Name] = value.Value.ValueKind switch
                            {
                                JsonValueKind.True => true,
                                JsonValueKind.False => false,
                                JsonValueKind.Number => value.Value.GetDouble(),
                                _ => value.Value.ToString(),
                            };
                    if (data.Name == "player")
                        level.Spawns.Add(data.Position + new Vector2(level.Bounds.X, level.Bounds.Y));
                    else
                        (list == "entities" ? level.Entities : level.Triggers).Add(data);
                }
            map.Levels.Add(level);
        }
        return map;
    }

    private static int Int(JsonElement e, string name) => e.TryGetProperty(name, out JsonElement v) ? (int)v.GetDouble() : 0;

    /// <summary>Starts the map's first room: the session with its start flags, the player sprites' metadata, the level.</summary>
    public static Level Start(JsonElement root)
    {
        Output.Clear();
        Engine.FrameCounter = 0;
        Engine.TimeRate = 1f;
        Celeste.FreezeTimer = 0f;
        lastText = "";
        foreach (string id in playerSpriteIds)
            PlayerSprite.CreateFramesMetadata(id);
        MapData map = ReadMap(root);
        Session session = new() { MapData = map, Area = new AreaKey { SID = root.TryGetProperty("sid", out JsonElement sid) ? sid.GetString() : "" }, Level = map.Levels[0].Name };
        Level level = new(session);
        Engine.Scene = level;
        foreach (JsonElement flag in root.TryGetProperty("flags", out JsonElement flags) ? flags.EnumerateArray() : default)
            session.SetFlag(flag.GetString());
        level.LoadLevel(Player.IntroTypes.Respawn);
        return level;
    }

    /// <summary>One frame: input, the scene's update, end-of-frame actions, before-render hooks, then rendering.</summary>
    public static void Frame(ICollection<string> held = null, ICollection<string> pressed = null)
    {
        Engine.FrameCounter++;
        Input.Feed(held ?? Array.Empty<string>(), pressed ?? Array.Empty<string>());
        Scene scene = Engine.Scene;
        scene.Update();
        scene.EndOfFrame();
        // The scene above updates even while FreezeTimer is above zero. The game skips scene
        // updates until the freeze runs out.
        Celeste.FreezeTimer = Math.Max(0f, Celeste.FreezeTimer - Engine.RawDeltaTime);
        foreach (BeforeRenderHook hook in scene.Tracker.GetComponents<BeforeRenderHook>().Cast<BeforeRenderHook>())
            hook.Callback();
        ActiveFont.DrawnThisFrame.Clear();
        foreach (Entity entity in scene.Entities.ToArray())
            if (entity.Visible)
                entity.Render();
        string text = string.Join(" | ", ActiveFont.DrawnThisFrame);
        if (text != lastText)
            Print("text: " + text);
        lastText = text;
    }

    /// <summary>Plays a map file: its steps, then the closing summary.</summary>
    public static void Play(string path)
    {
        using JsonDocument document = JsonDocument.Parse(File.ReadAllText(path));
        Start(document.RootElement);
        if (document.RootElement.TryGetProperty("steps", out JsonElement steps))
            foreach (JsonElement step in steps.EnumerateArray())
                Step(step);
        Summary();
    }

    public static void Step(JsonElement step)
    {
        string[] Strings(string name) => step.TryGetProperty(name, out JsonElement v) ? v.EnumerateArray().Select(x => x.GetString()).ToArray() : Array.Empty<string>();
        Level level = Level;
        if (step.TryGetProperty("at", out JsonElement at) && level.Tracker.GetEntity<Player>() is Player player)
        {
            player.Position = level.LevelOffset + new Vector2(at[0].GetSingle(), at[1].GetSingle());
            player.Speed = Vector2.Zero;
        }
        if (step.TryGetProperty("flag", out JsonElement flag))
            level.Session.SetFlag(flag.GetString());
        if (step.TryGetProperty("pause", out JsonElement pause))
            PressPauseItem(level, pause.GetString());
        if (step.TryGetProperty("skip", out JsonElement skip) && skip.GetBoolean())
            level.SkipCutscene();
        foreach (string name in Strings("show"))
            Show(name);
        int frames = step.TryGetProperty("frames", out JsonElement count) ? count.GetInt32() : 1;
        string[] held = Strings("hold"), pressed = Strings("press");
        for (int i = 0; i < frames; i++)
            Frame(held, i == 0 ? pressed : null);
    }

    public static void PressPauseItem(Level level, string label)
    {
        level.Pause();
        List<TextMenu.Button> buttons = level.PauseMenu.Items.OfType<TextMenu.Button>().ToList();
        if (buttons.FirstOrDefault(b => b.Label == label) is TextMenu.Button button)
        {
            Print("pause menu: " + label);
            button.OnPressed?.Invoke();
        }
        else
            Print("pause menu items: " + string.Join(", ", buttons.Select(b => b.Label)));
    }

    /// <summary>Prints the public fields and properties of each entity of that type name, one level into the stand-in's and mods' objects.</summary>
    public static void Show(string typeName)
    {
        IEnumerable<object> targets = typeName == "Level" ? new object[] { Level } : Level.Entities.Where(e => e.GetType().Name == typeName);
        foreach (object target in targets)
        {
            Print("show " + typeName);
            foreach (var (name, value) in Members(target))
            {
                Print($"  {name} = {Format(value)}");
                if (value != null && !(value is IEnumerable) && IsOurs(value.GetType()) && !(value is Entity) && !(value is Scene))
                    foreach (var (inner, innerValue) in Members(value))
                        Print($"    {name}.{inner} = {Format(innerValue)}");
            }
        }
    }

    private static bool IsOurs(Type type) => !type.Assembly.GetName().Name.StartsWith("System") && type.Assembly != typeof(Vector2).Assembly && !type.IsPrimitive && !type.IsEnum;

    private static IEnumerable<(string, object)> Members(object target)
    {
        Type type = target.GetType();
        string[] entityMembers = { "Position", "Active", "Visible", "Collidable", "Depth", "Components" };
        bool Shown(MemberInfo m) => (m.DeclaringType != typeof(Entity) || entityMembers.Contains(m.Name)) && (m.DeclaringType != typeof(Component) || m.Name is "Active" or "Visible");
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(Shown))
            yield return (field.Name, field.GetValue(target));
        foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && Shown(p)))
        {
            object value;
            try { value = property.GetValue(target); }
            catch (Exception e) { value = "(" + (e.InnerException ?? e).GetType().Name + ")"; }
            yield return (property.Name, value);
        }
    }

    private static string Format(object value) => value switch
    {
        null => "null",
        string s => s,
        IDictionary d => "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => k + ": " + d[k])) + "}",
        IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Take(20)) + "]",
        _ => value.ToString(),
    };

    /// <summary>The room, the player, the flags, and each entity type with its count and positions.</summary>
    public static void Summary()
    {
        Level level = Level;
        Player player = level.Tracker.GetEntity<Player>();
        Print("end: room " + level.Session.Level + (player == null ? ", no player" : $", player at {player.Position - level.LevelOffset} state {player.StateMachine.State}"));
        Print("flags: " + string.Join(", ", level.Session.Flags.OrderBy(f => f)));
        foreach (var group in level.Entities.GroupBy(e => e.GetType().Name).OrderBy(g => g.Key))
            Print($"  {group.Key} x{group.Count()}: " + string.Join(" ", group.Select(e => $"({e.X - level.LevelOffset.X},{e.Y - level.LevelOffset.Y})")));
    }
}
