// Stand-in for the game's platforms and actors: whole-pixel movement against solids, riders, pushing, shaking and static movers.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public struct CollisionData
{
    public Platform Hit;
}

public delegate void Collision(CollisionData data);

public enum DashCollisionResults { NormalCollision, Rebound }

public delegate DashCollisionResults DashCollision(Player player, Vector2 direction);

public abstract class Platform : Entity
{
    public DashCollision OnDashCollide;
    public int SurfaceSoundIndex = 8;
    public bool Safe;
    public List<StaticMover> staticMovers = new();
    private float shakeTimer;
    private Vector2 shakeAmount;
    private Vector2 movementCounter;

    protected Platform(Vector2 position, bool safe) : base(position) => Safe = safe;

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        // Movers attach to a platform that starts intangible too: it counts as there while they check.
        bool collidable = Collidable;
        Collidable = true;
        foreach (StaticMover mover in scene.Tracker.GetComponents<StaticMover>().Cast<StaticMover>())
            if (mover.Platform == null && (this is Solid solid ? mover.SolidChecker?.Invoke(solid) : this is JumpThru jumpThru ? mover.JumpThruChecker?.Invoke(jumpThru) : false) == true)
            {
                staticMovers.Add(mover);
                mover.Platform = this;
            }
        Collidable = collidable;
    }

    public override void Update()
    {
        base.Update();
        if (shakeTimer <= 0f)
            return;
        shakeTimer -= Engine.DeltaTime;
        Vector2 amount = shakeTimer > 0f ? new Vector2(Calc.Random.Next(-1, 2), Calc.Random.Next(-1, 2)) : Vector2.Zero;
        if (amount != shakeAmount)
        {
            OnShake(amount - shakeAmount);
            shakeAmount = amount;
        }
    }

    public void StartShaking(float time = 0f) => shakeTimer = time > 0f ? time : float.MaxValue;

    public void StopShaking()
    {
        shakeTimer = 0f;
        if (shakeAmount != Vector2.Zero)
            OnShake(-shakeAmount);
        shakeAmount = Vector2.Zero;
    }

    public virtual void OnShake(Vector2 amount)
    {
        foreach (StaticMover mover in staticMovers)
            mover.OnShake?.Invoke(amount);
    }

    public virtual void OnStaticMoverTrigger(StaticMover sm) { }

    public void EnableStaticMovers() => staticMovers.ForEach(m => m.OnEnable?.Invoke());
    public void DisableStaticMovers() => staticMovers.ForEach(m => m.OnDisable?.Invoke());

    public void DestroyStaticMovers()
    {
        staticMovers.ForEach(m => m.Entity?.RemoveSelf());
        staticMovers.Clear();
    }

    public void MoveTo(Vector2 position)
    {
        MoveH(position.X - X - movementCounter.X);
        MoveV(position.Y - Y - movementCounter.Y);
    }

    /// <summary>
    /// No lift speed is recorded in this stub, unlike the game's Platform, whose moves give riders
    /// the platform's speed.
    /// </summary>
    public void MoveH(float moveH)
    {
        movementCounter.X += moveH;
        int move = (int)Math.Round(movementCounter.X);
        movementCounter.X -= move;
        MoveHExact(move);
    }

    public void MoveV(float moveV)
    {
        movementCounter.Y += moveV;
        int move = (int)Math.Round(movementCounter.Y);
        movementCounter.Y -= move;
        MoveVExact(move);
    }

    public virtual void MoveHExact(int move) => Move(new Vector2(move, 0f));
    public virtual void MoveVExact(int move) => Move(new Vector2(0f, move));

    protected virtual void Move(Vector2 amount)
    {
        Position += amount;
        foreach (StaticMover mover in staticMovers)
            mover.Move(amount);
    }

    /// <summary>Moves down until a solid is met; true when one was.</summary>
    public bool MoveVCollideSolids(float moveV, bool thruDashBlocks, Action<Vector2, Vector2, Platform> onCollide = null)
    {
        // thruDashBlocks is ignored here, unlike the game, which lets the platform pass through
        // dash blocks when it is set.
        movementCounter.Y += moveV;
        int move = (int)Math.Round(movementCounter.Y);
        movementCounter.Y -= move;
        int sign = Math.Sign(move);
        for (; move != 0; move -= sign)
        {
            Solid hit = CollideFirst<Solid>(Position + new Vector2(0f, sign));
            if (hit != null)
            {
                movementCounter.Y = 0f;
                onCollide?.Invoke(new Vector2(0f, moveV), new Vector2(0f, sign), hit);
                return true;
            }
            MoveVExact(sign);
        }
        return false;
    }
}

public class Solid : Platform
{
    public Solid(Vector2 position, float width, float height, bool safe) : base(position, safe) =>
        Collider = new Hitbox(width, height);

    public bool HasPlayerRider() => Scene?.Tracker.GetEntity<Player>() is Player player && player.IsRiding(this);

    public bool HasPlayerOnTop() => Scene?.Tracker.GetEntity<Player>() is Player player && player.Bottom == Top && player.CollideCheck(this, player.Position + Vector2.UnitY);

    /// <summary>Riders move along; actors in the way are pushed, and squished when they can't move.</summary>
    protected override void Move(Vector2 amount)
    {
        if (amount == Vector2.Zero || Scene == null)
        {
            base.Move(amount);
            return;
        }
        List<Actor> riders = Scene.Entities.OfType<Actor>().Where(a => a.IsRiding(this)).ToList();
        base.Move(amount);
        bool collidable = Collidable;
        Collidable = false;
        foreach (Actor actor in Scene.Entities.OfType<Actor>().ToList())
        {
            Collidable = collidable;
            bool pushed = collidable && Collide.Check(actor, this);
            Collidable = false;
            if (!pushed && !riders.Contains(actor))
                continue;
            Vector2 delta = amount;
            if (pushed)
                delta = amount.X != 0f ? new Vector2(amount.X > 0 ? Right - actor.Left : Left - actor.Right, 0f) : new Vector2(0f, amount.Y > 0 ? Bottom - actor.Top : Top - actor.Bottom);
            Collision squish = pushed ? actor.OnSquish : null;
            if (delta.X != 0f)
                actor.MoveHExact((int)delta.X, squish);
            if (delta.Y != 0f)
                actor.MoveVExact((int)delta.Y, squish);
        }
        Collidable = collidable;
    }
}

public class SolidTiles : Solid
{
    public SolidTiles(Vector2 position, float width, float height) : base(position, width, height, true) { }
}

public class JumpThru : Platform
{
    public JumpThru(Vector2 position, int width, bool safe) : base(position, safe) => Collider = new Hitbox(width, 5f);
}

public class StaticMover : Component
{
    public Func<Solid, bool> SolidChecker;
    public Func<JumpThru, bool> JumpThruChecker;
    public Action<Vector2> OnShake, OnMove;
    public Action OnEnable, OnDisable;
    public Platform Platform;

    public StaticMover() : base(false, false) { }

    public void Move(Vector2 amount)
    {
        if (OnMove != null)
            OnMove(amount);
        else
            Entity.Position += amount;
    }
}

public class Actor : Entity
{
    private Vector2 movementCounter;

    public Actor(Vector2 position) : base(position) { }

    public virtual bool IsRiding(Solid solid) => CollideCheck(solid, Position + Vector2.UnitY);
    public virtual bool IsRiding(JumpThru jumpThru) => Bottom == jumpThru.Top && CollideCheck(jumpThru, Position + Vector2.UnitY);

    public bool OnGround(int downCheck = 1) => OnGround(Position, downCheck);

    public bool OnGround(Vector2 at, int downCheck = 1)
    {
        if (CollideCheck<Solid>(at + Vector2.UnitY * downCheck))
            return true;
        return Scene != null && Scene.Entities.OfType<JumpThru>().Any(j => !Collide.Check(this, j, at) && Collide.Check(this, j, at + Vector2.UnitY * downCheck));
    }

    public virtual void OnSquish(CollisionData data)
    {
        if (!TrySquishWiggle(data))
            RemoveSelf();
    }

    /// <summary>Looks for a free spot within the given distances; moves there and says whether one was found.</summary>
    public bool TrySquishWiggle(CollisionData data, int wiggleX = 3, int wiggleY = 3)
    {
        for (int x = 0; x <= wiggleX; x++)
            for (int y = 0; y <= wiggleY; y++)
                foreach (Vector2 offset in new[] { new Vector2(x, -y), new Vector2(-x, -y), new Vector2(x, y), new Vector2(-x, y) })
                    if (!CollideCheck<Solid>(Position + offset))
                    {
                        Position += offset;
                        return true;
                    }
        return false;
    }

    public bool MoveH(float moveH, Collision onCollide = null)
    {
        movementCounter.X += moveH;
        int move = (int)Math.Round(movementCounter.X);
        if (move == 0)
            return false;
        movementCounter.X -= move;
        return MoveHExact(move, onCollide);
    }

    public bool MoveV(float moveV, Collision onCollide = null)
    {
        movementCounter.Y += moveV;
        int move = (int)Math.Round(movementCounter.Y);
        if (move == 0)
            return false;
        movementCounter.Y -= move;
        return MoveVExact(move, onCollide);
    }

    public bool MoveHExact(int moveH, Collision onCollide = null) => MoveExact(new Vector2(Math.Sign(moveH), 0f), Math.Abs(moveH), onCollide);
    public bool MoveVExact(int moveV, Collision onCollide = null) => MoveExact(new Vector2(0f, Math.Sign(moveV)), Math.Abs(moveV), onCollide);

    private bool MoveExact(Vector2 step, int pixels, Collision onCollide)
    {
        for (int moved = 0; moved < pixels; moved++)
        {
            Platform hit = CollideFirst<Solid>(Position + step);
            if (hit == null && step.Y > 0f && Scene != null)
                hit = Scene.Entities.OfType<JumpThru>().FirstOrDefault(j => !CollideCheck(j) && CollideCheck(j, Position + step));
            if (hit != null)
            {
                if (step.X != 0f)
                    movementCounter.X = 0f;
                else
                    movementCounter.Y = 0f;
                onCollide?.Invoke(new CollisionData { Hit = hit });
                return true;
            }
            Position += step;
        }
        return false;
    }
}
