// Stand-in for the game's own entities that the mods derive from, touch or place (plain versions).
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>The game class: only its freeze-frame timer is kept.</summary>
public class Celeste
{
    public static float FreezeTimer;

    public static void Freeze(float time) => FreezeTimer = Math.Max(FreezeTimer, time);
}

public class Key : Entity
{
    public EntityID ID;
    public Follower follower;
    public Sprite sprite;

    public Key(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
    {
        ID = id;
        Collider = new Hitbox(12f, 12f, -6f, -6f);
        Add(sprite = GFX.SpriteBank.Create("key"));
        Add(follower = new Follower(id));
        Add(new PlayerCollider(OnPlayer));
    }

    private void OnPlayer(Player player)
    {
        if (follower.HasLeader)
            return;
        Audio.Play("event:/game/general/key_get", Position);
        player.Leader.GainFollower(follower);
        Collidable = false;
    }

    /// <summary>A used key stays gone: the room won't load it again.</summary>
    public void RegisterUsed()
    {
        follower.Leader?.LoseFollower(follower);
        SceneAs<Level>().Session.DoNotLoad.Add(ID);
    }
}

public class DashSwitch : Solid
{
    public enum Sides { Left, Right }

    public static ParticleType P_PressA = new(), P_PressB = new(), P_PressAMirror = new(), P_PressBMirror = new();
    public Sides side;
    public bool pressed, persistent, allGates, mirrorMode;
    public Vector2 pressDirection, pressedTarget;
    public EntityID id;
    public Sprite sprite;

    /// <summary>Pressed by a dash toward its side; a persistent one keeps its flag in the session.</summary>
    public DashSwitch(Vector2 position, Sides side, bool persistent, bool allGates, EntityID id, string spriteName)
        : base(position, 8f, 16f, true)
    {
        this.side = side;
        this.persistent = persistent;
        this.allGates = allGates;
        this.id = id;
        pressDirection = side == Sides.Left ? -Vector2.UnitX : Vector2.UnitX;
        pressedTarget = Position + pressDirection * 8f;
        Add(sprite = GFX.SpriteBank.Create("dashSwitch"));
        OnDashCollide = OnDashed;
    }

    public string FlagName => "dashSwitch_" + id.Key;

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        if (persistent && SceneAs<Level>().Session.GetFlag(FlagName))
        {
            pressed = true;
            Position = pressedTarget - pressDirection * 2f;
            Collidable = false;
        }
    }

    public DashCollisionResults OnDashed(Player player, Vector2 direction)
    {
        if (!pressed && direction == pressDirection)
        {
            Audio.Play("event:/game/05_mirror_temple/button_activate", Position);
            sprite.Play("push");
            pressed = true;
            MoveTo(pressedTarget);
            Collidable = false;
            Position -= pressDirection * 2f;
            if (persistent)
                SceneAs<Level>().Session.SetFlag(FlagName);
        }
        return DashCollisionResults.NormalCollision;
    }
}

public class ClimbBlocker : Component
{
    public bool Blocking = true;

    /// <summary>
    /// edge is dropped in this stub, unlike the game's ClimbBlocker, which keeps it.
    /// </summary>
    public ClimbBlocker(bool edge) : base(false, false) { }
}

/// <summary>A wall strip of tiles; in ice mode (the stand-in's core mode is cold) it blocks climbing.</summary>
public class WallBooster : Entity
{
    public System.Collections.Generic.List<Sprite> tiles = new();
    public ClimbBlocker climbBlocker;
    public SoundSource idleSfx;
    public bool IceMode;

    public WallBooster(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Collider = new Hitbox(8f, data.Height);
        IceMode = !data.Bool("notCoreMode");
        Add(climbBlocker = new ClimbBlocker(false) { Blocking = IceMode });
        Add(idleSfx = new SoundSource());
        for (int y = 0; y < data.Height; y += 8)
        {
            Sprite tile = GFX.SpriteBank.Create("wallBooster");
            tile.Play((IceMode ? "ice" : "fire") + (y == 0 ? "Top" : y + 8 >= data.Height ? "Bottom" : "Mid"));
            tile.Position = new Vector2(0f, y);
            tile.Color = IceMode ? Calc.HexToColor("a0d0ff") : Color.White;
            tiles.Add(tile);
            Add(tile);
        }
    }
}

public class ClutterDoor : Solid
{
    public Sprite sprite;
    public Wiggler wiggler;

    /// <summary>
    /// The body is empty here: sprite and wiggler stay null and session is ignored, unlike the
    /// game's door, which builds both.
    /// </summary>
    public ClutterDoor(EntityData data, Vector2 offset, Session session) : base(data.Position + offset, data.Width, data.Height, false) { }
}

public class Spring : Entity
{
    public enum Orientations { Floor, WallLeft, WallRight }

    public Orientations Orientation;
    public Sprite sprite;

    public Spring(Vector2 position, Orientations orientation, bool playerCanUse) =>
        On.Celeste.Spring.InvokeCtor(this, position, orientation, playerCanUse);

    /// <summary>
    /// playerCanUse is ignored and no player collider or static mover is added, so in this stub
    /// nothing bounces off the spring or moves it with a platform, unlike the game's Spring.
    /// </summary>
    internal void orig_ctor(Vector2 position, Orientations orientation, bool playerCanUse)
    {
        Position = position;
        Orientation = orientation;
        Collider = orientation == Orientations.Floor ? new Hitbox(16f, 6f, -8f, -6f) : new Hitbox(6f, 16f, orientation == Orientations.WallLeft ? 0f : -6f, -8f);
        Add(sprite = GFX.SpriteBank.Create("spring"));
    }

    public void BounceAnimate()
    {
        Audio.Play("event:/game/general/spring", Position);
        sprite.Play("bounce", true);
    }
}

/// <summary>Activated switches of a room finish together once every one is on.</summary>
public class Switch : Component
{
    public bool Activated, Finished;

    /// <summary>
    /// groundReset is dropped here, unlike the game's Switch, which can turn itself off again when
    /// the player is back on the ground.
    /// </summary>
    public Switch(bool groundReset) : base(false, false) { }

    public bool Activate()
    {
        if (Finished || Activated)
            return false;
        Activated = true;
        var all = Scene.Tracker.GetComponents<Switch>().Cast<Switch>().ToList();
        if (all.All(s => s.Activated))
            all.ForEach(s => s.Finished = true);
        return true;
    }
}

public class TouchSwitch : Entity
{
    public static ParticleType P_Fire = new() { Color = Calc.HexToColor("f141df"), SpeedMin = 20f, SpeedMax = 40f, LifeMin = 0.3f, LifeMax = 0.6f };
    public Switch Switch;
    public Color inactiveColor = Calc.HexToColor("5fcde4"), activeColor = Color.White, finishColor = Calc.HexToColor("f141df");

    public TouchSwitch(Vector2 position) => On.Celeste.TouchSwitch.InvokeCtor(this, position);

    internal void orig_ctor(Vector2 position)
    {
        Position = position;
        Depth = 2000;
        Collider = new Hitbox(16f, 16f, -8f, -8f);
        Add(Switch = new Switch(false));
        Add(new PlayerCollider(_ => TurnOn(), new Hitbox(30f, 30f, -15f, -15f)));
    }

    public void TurnOn()
    {
        if (Switch.Activate())
            Audio.Play("event:/game/general/touchswitch_any", Position);
    }
}

public class Water : Entity
{
    /// <summary>
    /// The surface flags are ignored and no surfaces are built in this stub, unlike the game's
    /// Water.
    /// </summary>
    public Water(Vector2 position, bool topSurface, bool bottomSurface, float width, float height) : base(position)
    {
        Collider = new Hitbox(width, height);
        Depth = -9999;
    }
}

public class NPC : Entity
{
    public Sprite Sprite;

    public NPC(Vector2 position) : base(position) => Collider = new Hitbox(8f, 8f, -4f, -8f);
}

/// <summary>Reflects the room's NPC: each frame before rendering it reads the NPC's current sprite frame.</summary>
public class ResortMirror : Entity
{
    public MTexture reflection;
    public Vector2 reflectionOffset;

    public ResortMirror(Vector2 position) : base(position)
    {
        Depth = 9500;
        Add(new BeforeRenderHook(BeforeRender));
    }

    public void BeforeRender() => IL.Celeste.ResortMirror.Invoke(this);

    public void orig_BeforeRender()
    {
        Level level = SceneAs<Level>();
        NPC npc = level.Tracker.GetEntity<NPC>();
        if (npc != null)
        {
            reflection = npc.Sprite.Texture;
            reflectionOffset = npc.Position - level.Camera.Position;
        }
    }
}

/// <summary>An orb that flies to its target entity and vanishes there.</summary>
public class AbsorbOrb : Entity
{
    public Entity AbsorbInto;
    private float speed = 60f;

    /// <summary>
    /// absorbTarget is ignored here, so with no entity to fly into, the first Update finds the
    /// target at the orb's own position and removes it, while the game's orb flies to the player.
    /// </summary>
    public AbsorbOrb(Vector2 position, Entity into = null, Vector2? absorbTarget = null) : base(position)
    {
        AbsorbInto = into;
        Depth = -2000000;
    }

    public override void Update()
    {
        base.Update();
        Vector2 target = AbsorbInto?.Center ?? Position;
        speed += 240f * Engine.DeltaTime;
        Position += Vector2.Normalize(target - Position + new Vector2(0.001f)) * Math.Min(speed * Engine.DeltaTime, Vector2.Distance(target, Position));
        if (Vector2.Distance(target, Position) < 1f)
            RemoveSelf();
    }
}

/// <summary>A falling chunk of a tile that bounces and fades after its life time.</summary>
[Pooled]
public class Debris : Actor
{
    public Vector2 speed;
    public float lifeTimer, rotateSign;
    public Collision collideH, collideV;

    public Debris() : base(Vector2.Zero) => Collider = new Hitbox(4f, 4f, -2f, -2f);

    public Debris Init(Vector2 pos, char tileset, bool playSound = true)
    {
        Position = pos;
        speed = new Vector2(Calc.Range(Calc.Random, -30f, 30f), Calc.Range(Calc.Random, -120f, -60f));
        lifeTimer = Calc.Range(Calc.Random, 0.6f, 2.6f);
        rotateSign = Calc.Random.Choose(-1, 1);
        collideH = data => speed.X *= -0.8f;
        collideV = data => speed.Y *= speed.Y > 0f ? -0.6f : -1f;
        if (playSound)
            Audio.Play("event:/game/general/debris_stone", pos);
        return this;
    }

    public Debris BlastFrom(Vector2 from)
    {
        speed = Vector2.Normalize(Position - from + new Vector2(0.001f)) * Calc.Range(Calc.Random, 60f, 140f);
        return this;
    }

    public override void Update()
    {
        base.Update();
        speed.Y = Calc.Approach(speed.Y, 200f, 400f * Engine.DeltaTime);
        MoveH(speed.X * Engine.DeltaTime, collideH);
        MoveV(speed.Y * Engine.DeltaTime, collideV);
        if ((lifeTimer -= Engine.DeltaTime) <= 0f)
            RemoveSelf();
    }
}

public class SummitCheckpoint : Entity
{
    /// <summary>Confetti is not drawn: the renderer lives two seconds.</summary>
    public class ConfettiRenderer : Entity
    {
        public ConfettiRenderer(Vector2 position) : base(position) => Add(Alarm.Set(this, 2f, RemoveSelf));
    }
}

/// <summary>A death burst of a colour; not drawn, it ends after its duration.</summary>
public class DeathEffect : Component
{
    public float Percent, Duration = 0.834f;

    public DeathEffect(Color color, Vector2? offset = null) : base(true, true) { }

    public override void Update()
    {
        if ((Percent += Engine.DeltaTime / Duration) >= 1f)
            RemoveSelf();
    }
}
