// Stand-in for the game's player (plain: walk, fall, jump, dash, talk, triggers, followers, death) and its helper components.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public enum Facings { Right = 1, Left = -1 }

public class Player : Actor
{
    public enum IntroTypes { Transition, Respawn, None }

    public const int StNormal = 0, StDash = 2, StDummy = 11;
    public static readonly Color TwoDashesHairColor = Calc.HexToColor("ff6def");

    public Vector2 Speed;
    public bool onGround, ForceCameraUpdate, DummyAutoAnimate = true, Dead;
    public Facings Facing = Facings.Right;
    public int Dashes = 1, MaxDashes = 1;
    public float dashCooldownTimer;
    public StateMachine StateMachine;
    public PlayerSprite Sprite;
    public Leader Leader;
    private Vector2 dashDir;
    private float dashTimer;
    private readonly HashSet<Trigger> triggersInside = new();

    public Player(Vector2 position) : base(position)
    {
        Collider = new Hitbox(8f, 11f, -4f, -11f);
        Add(StateMachine = new StateMachine());
        Add(Sprite = new PlayerSprite("player"));
        Add(Leader = new Leader());
    }

    public Vector2 CameraTarget
    {
        get
        {
            Rectangle bounds = SceneAs<Level>().Bounds;
            Vector2 at = Position - new Vector2(160f, 90f);
            return new Vector2(Calc.Clamp(at.X, bounds.Left, Math.Max(bounds.Left, bounds.Right - 320)), Calc.Clamp(at.Y, bounds.Top, Math.Max(bounds.Top, bounds.Bottom - 180)));
        }
    }

    public override void Update()
    {
        base.Update();
        if (Dead || Scene == null)
            return;
        float dt = Engine.DeltaTime;
        dashCooldownTimer -= dt;
        onGround = OnGround();
        // Only the normal, dash and dummy states act here. The game's player has many more states,
        // such as climbing, and here a player in any other state only keeps moving by its current
        // Speed.
        int state = StateMachine.State;
        if (state == StDash && (dashTimer -= dt) <= 0f)
        {
            StateMachine.State = StNormal;
            Speed = dashDir * 160f;
        }
        else if (state == StNormal && Input.DashPressed && Dashes > 0 && dashCooldownTimer <= 0f)
        {
            dashDir = new Vector2(Input.MoveX.Value, Input.MoveY.Value);
            dashDir = dashDir == Vector2.Zero ? new Vector2((int)Facing, 0f) : Vector2.Normalize(dashDir);
            Speed = dashDir * 240f;
            dashTimer = 0.15f;
            dashCooldownTimer = 0.2f;
            Dashes--;
            StateMachine.State = StDash;
            Audio.Play("event:/char/madeline/dash", Position);
        }
        else if (state == StNormal || state == StDummy)
        {
            if (onGround && Dashes < MaxDashes)
                Dashes = MaxDashes;
            int move = state == StNormal ? Input.MoveX.Value : 0;
            if (move != 0)
                Facing = (Facings)move;
            Speed.X = Calc.Approach(Speed.X, move * 90f, (Math.Abs(Speed.X) > 90f && Math.Sign(Speed.X) == move ? 400f : 1000f) * dt);
            if (state == StNormal && Input.Jump.Pressed && onGround)
            {
                Speed.Y = -105f;
                Audio.Play("event:/char/madeline/jump", Position);
            }
            Speed.Y = Calc.Approach(Speed.Y, 160f, 900f * dt);
            if (state == StNormal || DummyAutoAnimate)
                Sprite.Play(!onGround ? "fallSlow" : move != 0 ? "walk" : "idle");
        }
        MoveH(Speed.X * dt, OnCollideH);
        MoveV(Speed.Y * dt, OnCollideV);
        if (!onGround && OnGround() && Speed.Y >= 0f && CollideFirst<Platform>(Position + Vector2.UnitY) is Platform floor)
            Audio.Play(SurfaceIndex.GetPathFromIndex(floor.SurfaceSoundIndex) + "/landing", Position);
        if (state == StNormal && Input.Talk.Pressed && onGround)
            foreach (TalkComponent talk in Scene.Tracker.GetComponents<TalkComponent>().Cast<TalkComponent>())
                if (talk.Enabled && Collide.CheckRect(this, new Rectangle((int)talk.Entity.X + talk.Bounds.X, (int)talk.Entity.Y + talk.Bounds.Y, talk.Bounds.Width, talk.Bounds.Height)))
                {
                    talk.OnTalk?.Invoke(this);
                    break;
                }
        foreach (Trigger trigger in Scene.Entities.OfType<Trigger>().ToList())
        {
            if (Dead)
                return;
            if (CollideCheck(trigger))
            {
                if (triggersInside.Add(trigger))
                    trigger.OnEnter(this);
                trigger.OnStay(this);
            }
            else if (triggersInside.Remove(trigger))
                trigger.OnLeave(this);
        }
        foreach (PlayerCollider collider in Scene.Tracker.GetComponents<PlayerCollider>().Cast<PlayerCollider>())
            if (!Dead && collider.Entity != null && collider.Check(this))
                collider.OnCollide(this);
    }

    private bool DashCollide(CollisionData data)
    {
        if (StateMachine.State != StDash || data.Hit?.OnDashCollide == null)
            return false;
        if (data.Hit.OnDashCollide(this, dashDir) != DashCollisionResults.Rebound)
            return false;
        Speed = new Vector2(-Math.Sign(dashDir.X) * 120f, -120f);
        StateMachine.State = StNormal;
        return true;
    }

    private void OnCollideH(CollisionData data)
    {
        if (!DashCollide(data))
            Speed.X = 0f;
    }

    private void OnCollideV(CollisionData data)
    {
        if (!DashCollide(data))
            Speed.Y = 0f;
    }

    /// <summary>
    /// Stamina is missing here. The game also refills when stamina is low, and a refill restores
    /// stamina as well.
    /// </summary>
    public bool UseRefill(bool twoDashes)
    {
        int dashes = twoDashes ? 2 : MaxDashes;
        if (Dashes >= dashes)
            return false;
        Dashes = dashes;
        return true;
    }

    public void Bounce(float fromY)
    {
        MoveVExact((int)(fromY - Bottom));
        Speed.Y = -140f;
        StateMachine.State = StNormal;
    }

    public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) =>
        On.Celeste.Player.InvokeDie(this, direction, evenIfInvincible, registerDeathInStats);

    /// <summary>
    /// evenIfInvincible and registerDeathInStats are never read here. The game skips the death of
    /// an invincible player unless evenIfInvincible is set, and it counts the death in the save's
    /// stats only when registerDeathInStats is set.
    /// </summary>
    internal PlayerDeadBody orig_Die(Vector2 direction, bool evenIfInvincible, bool registerDeathInStats)
    {
        if (Dead || Scene == null)
            return null;
        Dead = true;
        Host.Print("death at " + Position);
        PlayerDeadBody body = new(this, direction);
        Scene.Add(body);
        RemoveSelf();
        return body;
    }
}

/// <summary>Reloads the room a second after the death.</summary>
public class PlayerDeadBody : Entity
{
    public PlayerDeadBody(Player player, Vector2 direction) : base(player.Position) =>
        Add(Alarm.Set(this, 1f, () => SceneAs<Level>().Reload()));
}

public class PlayerSprite : Sprite
{
    public PlayerSprite(string id) : base(GFX.Game, "")
    {
        foreach (var (name, animation) in GFX.SpriteBank.SpriteData[id].Sprite.Animations)
            animations[name] = animation;
        Play("idle");
    }

    public static void CreateFramesMetadata(string id) => On.Celeste.PlayerSprite.InvokeCreateFramesMetadata(id);

    /// <summary>The stand-in keeps no per-frame data: it checks that the sprite id is known.</summary>
    internal static void orig_CreateFramesMetadata(string id) => _ = GFX.SpriteBank.SpriteData[id];
}

public class PlayerCollider : Component
{
    public Action<Player> OnCollide;
    public Collider Collider;

    /// <summary>
    /// featherCollider is dropped. The game checks it in place of the main collider while the
    /// player is in the feather-flight state.
    /// </summary>
    public PlayerCollider(Action<Player> onCollide, Collider collider = null, Collider featherCollider = null) : base(false, false)
    {
        OnCollide = onCollide;
        Collider = collider;
    }

    public bool Check(Player player)
    {
        Collider collider = Collider ?? Entity.Collider;
        return collider != null && Entity.Collidable && Collide.Overlap(player.Collider, player.Position, collider, Entity.Position);
    }
}

public class TalkComponent : Component
{
    public Rectangle Bounds;
    public Action<Player> OnTalk;
    public bool Enabled = true, PlayerMustBeFacing = true;

    /// <summary>
    /// drawAt is ignored and PlayerMustBeFacing is never read here. The game draws its talk prompt
    /// at drawAt. With PlayerMustBeFacing set, it lets the player talk only when facing the talker.
    /// </summary>
    public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk) : base(true, true)
    {
        Bounds = bounds;
        OnTalk = onTalk;
    }
}

/// <summary>Leads followers along the path it walked, each FollowDelay seconds behind the one before.</summary>
public class Leader : Component
{
    public List<Follower> Followers = new();
    public List<Vector2> PastPoints = new();
    private static List<Follower> storedStrawberries = new();

    public Leader() : base(true, false) { }

    public void GainFollower(Follower follower)
    {
        Followers.Add(follower);
        follower.Leader = this;
        follower.OnGainLeader?.Invoke();
    }

    public void LoseFollower(Follower follower)
    {
        Followers.Remove(follower);
        follower.Leader = null;
        follower.OnLoseLeader?.Invoke();
    }

    public override void Update()
    {
        PastPoints.Insert(0, Entity.Position + new Vector2(0f, -12f));
        if (PastPoints.Count > 600)
            PastPoints.RemoveAt(600);
        float delay = 0f;
        foreach (Follower follower in Followers)
        {
            delay += follower.FollowDelay;
            if (follower.MoveTowardsLeader)
                follower.Entity.Position = PastPoints[Math.Min(PastPoints.Count - 1, (int)(delay * 60f))];
        }
    }

    /// <summary>The stand-in has no strawberries of its own: every follower is carried to the next room.</summary>
    public static void StoreStrawberries(Leader leader)
    {
        storedStrawberries = leader.Followers.ToList();
        leader.Followers.Clear();
        foreach (Follower follower in storedStrawberries)
            follower.Entity.RemoveSelf();
    }

    public static void RestoreStrawberries(Leader leader)
    {
        foreach (Follower follower in storedStrawberries)
        {
            follower.Entity.Position = leader.Entity.Position;
            leader.Entity.Scene.Add(follower.Entity);
            leader.Followers.Add(follower);
            follower.Leader = leader;
        }
        storedStrawberries.Clear();
    }
}

public class Follower : Component
{
    public Leader Leader;
    public Action OnGainLeader, OnLoseLeader;
    public float FollowDelay = 0.5f;
    public bool MoveTowardsLeader = true;

    /// <summary>
    /// entityID is dropped here. The game keeps it on the follower as its parent entity's ID.
    /// </summary>
    public Follower(EntityID entityID, Action onGainLeader = null, Action onLoseLeader = null) : base(true, false)
    {
        OnGainLeader = onGainLeader;
        OnLoseLeader = onLoseLeader;
    }

    public bool HasLeader => Leader != null;
}

public static class SurfaceIndex
{
    public static string GetPathFromIndex(int key) => On.Celeste.SurfaceIndex.InvokeGetPathFromIndex(key);

    internal static string orig_GetPathFromIndex(int key) => "event:/char/madeline/surface_" + key;
}
