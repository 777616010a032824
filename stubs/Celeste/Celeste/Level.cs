// Stand-in for the game's level, session, map data and the level's renderers (lighting, displacement, particles: kept, not drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public static class Tags
{
    public static readonly BitTag PauseUpdate = new("pauseUpdate"), FrozenUpdate = new("frozenUpdate"),
        TransitionUpdate = new("transitionUpdate"), Global = new("global");
}

public static class TagsExt
{
    public static readonly BitTag SubHUD = new("subHUD");
}

public class Level : Scene
{
    public Session Session;
    public Camera Camera = new();
    public Rectangle Bounds;
    public LightingRenderer Lighting = new();
    public float BaseLightingAlpha;
    public DisplacementRenderer Displacement = new();
    public ParticleSystem Particles = new(), ParticlesBG = new(), ParticlesFG = new();
    public string ColorGrade = "none";
    public Color? FlashColor;
    public float ShakeTimer;
    public CutsceneEntity ActiveCutscene;
    public TextMenu PauseMenu;

    public Level(Session session) => Session = session;

    public Vector2 LevelOffset => new(Bounds.Left, Bounds.Top);

    protected override bool UpdatesNow(Entity entity) =>
        Celeste.FreezeTimer > 0f ? entity.TagCheck(Tags.FrozenUpdate) : !Paused || entity.TagCheck(Tags.PauseUpdate);

    public override void Update()
    {
        // The camera jumps to the player's target every frame in this stub, without the easing the
        // game's camera follows.
        if (Tracker.GetEntity<Player>() is Player player)
            Camera.Position = player.CameraTarget;
        ShakeTimer = Math.Max(0f, ShakeTimer - Engine.DeltaTime);
        base.Update();
    }

    /// <summary>Builds the session's room: its tiles and entities, and a new player unless the intro is a transition.</summary>
    public void LoadLevel(Player.IntroTypes playerIntro)
    {
        LevelData data = Session.LevelData;
        Bounds = data.Bounds;
        Host.Print("room " + data.Name + " loaded");
        foreach (Rectangle solid in data.Solids)
            Add(new SolidTiles(LevelOffset + new Vector2(solid.X, solid.Y), solid.Width, solid.Height));
        foreach (EntityData entity in data.Entities.Concat(data.Triggers))
            if (!Session.DoNotLoad.Contains(new EntityID(data.Name, entity.ID)) && Host.CreateEntity(this, entity, LevelOffset) is Entity created)
                Add(created);
        if (Session.RespawnPoint is not Vector2 spawn || !new Rectangle(Bounds.X, Bounds.Y, Bounds.Width + 1, Bounds.Height + 1).Contains(spawn))
            Session.RespawnPoint = spawn = GetSpawnPoint(LevelOffset);
        if (playerIntro != Player.IntroTypes.Transition)
            Add(new Player(spawn));
        Entities.UpdateLists();
        Lighting.Alpha = BaseLightingAlpha + Session.LightingAlphaAdd;
    }

    public void UnloadLevel()
    {
        ActiveCutscene = null;
        foreach (Entity entity in Entities.ToArray())
            if (!entity.TagCheck(Tags.Global))
                Remove(entity);
    }

    public void Reload()
    {
        UnloadLevel();
        LoadLevel(Player.IntroTypes.Respawn);
    }

    /// <summary>The current room's spawn point nearest to the given point.</summary>
    public Vector2 GetSpawnPoint(Vector2 from) =>
        Session.LevelData.Spawns.OrderBy(s => Vector2.DistanceSquared(s, from)).First();

    public void SnapColorGrade(string next) => SetColorGrade(next);
    /// <summary>
    /// speed is ignored and the grade switches at once in this stub, unlike the game's Level, which
    /// fades to the next grade over time.
    /// </summary>
    public void NextColorGrade(string next, float speed = 1f) => SetColorGrade(next);

    private void SetColorGrade(string next)
    {
        if (ColorGrade != next)
            Host.Print("colour grade " + next);
        ColorGrade = next;
    }

    public void Flash(Color color, bool drawPlayerOver = false) => FlashColor = color;
    public void Shake(float time = 0.3f) => ShakeTimer = time;
    /// <summary>
    /// dir is ignored in this stub, so this shakes just like Shake.
    /// </summary>
    public void DirectionalShake(Vector2 dir, float time = 0.3f) => ShakeTimer = time;

    /// <summary>
    /// hiresSnow is ignored and a plain ScreenWipe is always used here, unlike the game, which uses
    /// the area's own wipe.
    /// </summary>
    public void DoScreenWipe(bool wipeIn, Action onComplete = null, bool hiresSnow = false) => new ScreenWipe(this, wipeIn, onComplete);

    public void SkipCutscene()
    {
        if (ActiveCutscene is CutsceneEntity cutscene)
        {
            cutscene.WasSkipped = true;
            cutscene.EndCutscene(this);
        }
    }

    /// <summary>Opens the pause menu: the game's items, then the mods' through the event.</summary>
    public void Pause()
    {
        TextMenu menu = PauseMenu = new TextMenu();
        menu.Tag |= Tags.PauseUpdate | Tags.Global;
        menu.OnCancel = () =>
        {
            Paused = false;
            PauseMenu = null;
            Remove(menu);
        };
        menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_resume")) { OnPressed = menu.OnCancel });
        menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_retry")) { OnPressed = () =>
        {
            menu.OnCancel();
            Tracker.GetEntity<Player>()?.Die(Vector2.Zero, true);
        } });
        menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_savequit")) { OnPressed = menu.OnCancel });
        Mod.Everest.Events.Level.CreatePauseMenuButtons(this, menu, false);
        Paused = true;
        Add(menu);
    }
}

public class Session
{
    public AreaKey Area;
    public MapData MapData;
    public string Level;
    public HashSet<string> Flags = new();
    public HashSet<EntityID> DoNotLoad = new();
    public Vector2? RespawnPoint;
    public float LightingAlphaAdd;
    public AudioState Audio = new();

    public LevelData LevelData => MapData.Levels.First(l => l.Name == Level);

    public bool GetFlag(string flag) => Flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true)
    {
        if (setTo ? Flags.Add(flag) : Flags.Remove(flag))
            Host.Print("flag " + flag + (setTo ? " set" : " cleared"));
    }
}

public struct AreaKey
{
    public string SID;
}

public class AudioState
{
    public AudioTrackState Music = new(), Ambience = new();

    /// <summary>
    /// forceSixteenthNoteHack is ignored and nothing is played: the two event paths are only
    /// printed.
    /// </summary>
    public void Apply(bool forceSixteenthNoteHack = false)
    {
        Host.Print("music " + Music.Event);
        Host.Print("ambience " + Ambience.Event);
    }
}

public class AudioTrackState
{
    public string Event;
}

public class MapData
{
    public List<LevelData> Levels = new();

    /// <summary>Whether the point lies in another room than the level's.</summary>
    public bool CanTransitionTo(Level level, Vector2 position) =>
        Levels.Any(l => l.Name != level.Session.Level && l.Bounds.Contains(position));
}

public class LevelData
{
    public string Name;
    public Rectangle Bounds;
    public List<Rectangle> Solids = new();
    public List<EntityData> Entities = new(), Triggers = new();
    public List<Vector2> Spawns = new();
}

public struct EntityID
{
    public string Level;
    public int ID;

    public EntityID(string level, int entityID)
    {
        Level = level;
        ID = entityID;
    }

    public string Key => Level + ":" + ID;
    public override string ToString() => Key;
}

public class EntityData
{
    public int ID;
    public string Name;
    public LevelData Level;
    public Vector2 Position;
    public int Width, Height;
    public Vector2[] Nodes = Array.Empty<Vector2>();
    public Dictionary<string, object> Values = new();

    public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out object value) ? value.ToString() : defaultValue;
    public bool Bool(string key, bool defaultValue = false) => Values.TryGetValue(key, out object value) ? Convert.ToBoolean(value) : defaultValue;
    public float Float(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object value) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
    public int Int(string key, int defaultValue = 0) => Values.TryGetValue(key, out object value) ? Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
    public Color HexColor(string key, Color defaultValue = default) => Values.TryGetValue(key, out object value) ? Calc.HexToColor(value.ToString()) : defaultValue;
    public Vector2[] NodesOffset(Vector2 offset) => Nodes.Select(n => n + offset).ToArray();
}

public class LightingRenderer
{
    public float Alpha;
}

public class DisplacementRenderer
{
    public int Bursts;

    /// <summary>
    /// Only the count grows in this stub, so no burst is kept or drawn and all other arguments are
    /// ignored.
    /// </summary>
    public void AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha = 1f, Ease.Easer alphaEaser = null, Ease.Easer radiusEaser = null) => Bursts++;
}

public class ParticleType
{
    public enum ColorModes { Fade }
    public enum RotationModes { Random }

    public MTexture Source;
    public Color Color, Color2;
    public ColorModes ColorMode;
    public RotationModes RotationMode;
    public Vector2 Acceleration;
    public bool ScaleOut;
    public float Friction, Direction, DirectionRange, Size = 1f, SizeRange, LifeMin, LifeMax, SpeedMin, SpeedMax, SpinMin, SpinMax;

    public ParticleType() { }
    public ParticleType(ParticleType copy) => copy.CopyTo(this);

    private void CopyTo(ParticleType to)
    {
        foreach (System.Reflection.FieldInfo field in typeof(ParticleType).GetFields())
            field.SetValue(to, field.GetValue(this));
    }
}

/// <summary>Particles are not drawn: the system counts what was emitted, by type.</summary>
public class ParticleSystem
{
    public Dictionary<ParticleType, int> Emitted = new();

    public void Emit(ParticleType type, Vector2 position) => Emit(type, 1, position, Vector2.Zero, type?.Direction ?? 0f);

    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction)
    {
        if (type != null)
            Emitted[type] = Emitted.GetValueOrDefault(type) + amount;
    }
}

/// <summary>A screen wipe in or out, over half a second of unscaled time, then its completion.</summary>
public class ScreenWipe : Entity
{
    public bool WipeIn;
    public Action OnComplete;
    public float Percent;

    public ScreenWipe(Scene scene, bool wipeIn, Action onComplete = null)
    {
        WipeIn = wipeIn;
        OnComplete = onComplete;
        Tag = Tags.Global | Tags.PauseUpdate | Tags.FrozenUpdate;
        scene.Add(this);
    }

    public override void Update()
    {
        Percent = Math.Min(1f, Percent + Engine.RawDeltaTime * 2f);
        if (Percent < 1f)
            return;
        RemoveSelf();
        OnComplete?.Invoke();
    }
}

public class SpotlightWipe : ScreenWipe
{
    public static Vector2 FocusPoint;

    public SpotlightWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }
}

public class LevelLoader : Scene
{
    public Level Level;
}

public abstract class CutsceneEntity : Entity
{
    public bool WasSkipped, Running;

    /// <summary>
    /// Both arguments are ignored in this stub, unlike the game's cutscene, which uses them for
    /// blocking control and pausing.
    /// </summary>
    protected CutsceneEntity(bool blockControl = true, bool pauseableForCutscene = true) { }

    public Level Level => Scene as Level;

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Running = true;
        Level.ActiveCutscene = this;
        OnBegin(Level);
    }

    public abstract void OnBegin(Level level);
    public abstract void OnEnd(Level level);

    public void EndCutscene(Level level, bool removeSelf = true)
    {
        if (!Running)
            return;
        Running = false;
        if (level.ActiveCutscene == this)
            level.ActiveCutscene = null;
        OnEnd(level);
        if (removeSelf)
            RemoveSelf();
    }
}

public class Trigger : Entity
{
    public bool Triggered;

    public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Collider = new Hitbox(data.Width, data.Height);
        Visible = false;
    }

    public virtual void OnEnter(Player player) { }
    public virtual void OnStay(Player player) { }
    public virtual void OnLeave(Player player) { }
}

public class EventTrigger : Trigger
{
    public string Event;

    public EventTrigger(EntityData data, Vector2 offset) : base(data, offset) => Event = data.Attr("event");

    /// <summary>Fires once; an event that no handler takes is logged.</summary>
    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        if (Triggered)
            return;
        Triggered = true;
        if (!Mod.Everest.Events.EventTrigger.TriggerEvent(this, player, Event))
            Mod.Logger.Log(Mod.LogLevel.Warn, "EventTrigger", "No handler for the event " + Event);
    }
}
