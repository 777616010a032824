// Stand-in for the engine's core: Engine, Scene, Entity, Component, their lists, the tracker and the pooler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Engine
{
    /// <summary>
    /// This is a fixed sixtieth of a second here. Monocle's Engine sets RawDeltaTime each frame
    /// from the elapsed game time, so frame length never varies in this stub.
    /// </summary>
    public const float RawDeltaTime = 1f / 60f;
    public static float TimeRate = 1f;
    public static float DeltaTime => RawDeltaTime * TimeRate;
    public static Scene Scene;
    public static int FrameCounter;
    public static Pooler Pooler = new Pooler();
}

public class Scene
{
    public EntityList Entities;
    public Tracker Tracker;
    public float TimeActive;
    public bool Paused;
    public event Action OnEndOfFrame;

    public Scene()
    {
        Entities = new EntityList(this);
        Tracker = new Tracker(this);
    }

    /// <summary>
    /// Paused is never read here, so entities still update while it is set. Monocle's Scene skips
    /// updating its entities while paused.
    /// </summary>
    public virtual void Update()
    {
        Entities.UpdateLists();
        foreach (Entity entity in Entities.ToArray())
            if (entity.Active && entity.Scene == this && UpdatesNow(entity))
                entity.Update();
        Entities.UpdateLists();
        // TimeActive grows after the entities have run. Monocle adds it in BeforeUpdate, before
        // they run, so OnInterval checked inside an entity's update lags one frame behind
        // Monocle's.
        TimeActive += Engine.DeltaTime;
    }

    protected virtual bool UpdatesNow(Entity entity) => true;

    public void EndOfFrame()
    {
        Action actions = OnEndOfFrame;
        OnEndOfFrame = null;
        actions?.Invoke();
    }

    public bool OnInterval(float interval) =>
        (int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);

    public void Add(Entity entity) => Entities.Add(entity);
    public void Remove(Entity entity) => Entities.Remove(entity);
    public void Remove(IEnumerable<Entity> entities)
    {
        foreach (Entity entity in entities.ToList())
            Remove(entity);
    }
}

public class EntityList : IEnumerable<Entity>
{
    public Scene Scene;
    private readonly List<Entity> entities = new(), toAdd = new(), toRemove = new();

    public EntityList(Scene scene) => Scene = scene;

    public void Add(Entity entity)
    {
        if (!toAdd.Contains(entity) && (!entities.Contains(entity) || toRemove.Contains(entity)))
            toAdd.Add(entity);
    }

    public void Remove(Entity entity)
    {
        toAdd.Remove(entity);
        if (entities.Contains(entity) && !toRemove.Contains(entity))
            toRemove.Add(entity);
    }

    /// <summary>Removals first, then additions; every added entity gets Added, then all of them Awake.</summary>
    public void UpdateLists()
    {
        while (toRemove.Count > 0 || toAdd.Count > 0)
        {
            foreach (Entity entity in toRemove.ToArray())
            {
                toRemove.Remove(entity);
                entities.Remove(entity);
                entity.Removed(Scene);
                Engine.Pooler.EntityRemoved(entity);
            }
            Entity[] added = toAdd.ToArray();
            toAdd.Clear();
            foreach (Entity entity in added)
            {
                entities.Add(entity);
                entity.Added(Scene);
            }
            entities.Sort((a, b) => b.Depth.CompareTo(a.Depth));
            foreach (Entity entity in added)
                if (entity.Scene == Scene)
                    entity.Awake(Scene);
        }
    }

    public T FindFirst<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();
    public List<T> FindAll<T>() where T : Entity => entities.OfType<T>().ToList();
    public Entity[] ToArray() => entities.ToArray();
    public IEnumerator<Entity> GetEnumerator() => entities.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Finds the scene's entities and components by type.</summary>
public class Tracker
{
    private readonly Scene scene;
    public Tracker(Scene scene) => this.scene = scene;

    /// <summary>
    /// Any entity or component type is found here, with or without [Tracked]. Monocle's Tracker
    /// keeps lists only for tracked types and throws KeyNotFoundException when asked for another.
    /// </summary>
    public T GetEntity<T>() where T : Entity => scene.Entities.FindFirst<T>();
    public List<Entity> GetEntities<T>() where T : Entity => scene.Entities.Where(e => e is T).ToList();
    public List<Component> GetComponents<T>() where T : Component =>
        scene.Entities.SelectMany(e => e.Components).Where(c => c is T).ToList();
}

[AttributeUsage(AttributeTargets.Class)]
public class TrackedAttribute : Attribute
{
    public TrackedAttribute(bool inherited = false) { }
}

[AttributeUsage(AttributeTargets.Class)]
public class TrackedAsAttribute : Attribute
{
    public TrackedAsAttribute(Type trackedAsType, bool inherited = false) { }
}

[AttributeUsage(AttributeTargets.Class)]
public class PooledAttribute : Attribute { }

/// <summary>Entities of [Pooled] types are kept when removed and handed out again by Create.</summary>
public class Pooler
{
    private readonly Dictionary<Type, Queue<Entity>> pools = new();

    public T Create<T>() where T : Entity, new()
    {
        if (pools.TryGetValue(typeof(T), out Queue<Entity> pool) && pool.Count > 0)
            return (T)pool.Dequeue();
        return new T();
    }

    public void EntityRemoved(Entity entity)
    {
        Type type = entity.GetType();
        if (!type.IsDefined(typeof(PooledAttribute), false))
            return;
        if (!pools.TryGetValue(type, out Queue<Entity> pool))
            pools[type] = pool = new Queue<Entity>();
        pool.Enqueue(entity);
    }
}

public class Entity
{
    public Vector2 Position;
    public Scene Scene;
    public List<Component> Components = new();
    public bool Active = true, Visible = true, Collidable = true;
    public int Tag;
    private int depth;
    private Collider collider;

    public Entity() { }
    public Entity(Vector2 position) => Position = position;

    public int Depth
    {
        get => depth;
        set => depth = value;
    }

    public Collider Collider
    {
        get => collider;
        set
        {
            collider = value;
            if (value != null)
                value.Entity = this;
        }
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public float Width => collider?.Width ?? 0f;
    public float Height => collider?.Height ?? 0f;
    public float Left => collider == null ? X : Position.X + collider.Left;
    public float Right => collider == null ? X : Position.X + collider.Right;
    public float Top => collider == null ? Y : Position.Y + collider.Top;
    public float Bottom => collider == null ? Y : Position.Y + collider.Bottom;
    public float CenterX => collider == null ? X : Position.X + collider.CenterX;
    public float CenterY => collider == null ? Y : Position.Y + collider.CenterY;
    public Vector2 Center => new(CenterX, CenterY);
    public Vector2 TopRight => new(Right, Top);
    public Vector2 BottomLeft => new(Left, Bottom);

    public virtual void Added(Scene scene)
    {
        Scene = scene;
        foreach (Component component in Components.ToArray())
            component.EntityAdded(scene);
    }

    public virtual void Removed(Scene scene)
    {
        foreach (Component component in Components.ToArray())
            component.EntityRemoved(scene);
        Scene = null;
    }

    public virtual void Awake(Scene scene)
    {
        foreach (Component component in Components.ToArray())
            component.EntityAwake();
    }

    public virtual void Update()
    {
        foreach (Component component in Components.ToArray())
            if (component.Active && component.Entity == this)
                component.Update();
    }

    public virtual void Render()
    {
        foreach (Component component in Components.ToArray())
            if (component.Visible && component.Entity == this)
                component.Render();
    }

    public virtual void DebugRender(Camera camera) { }

    public void Add(Component component)
    {
        component.Entity?.Remove(component);
        Components.Add(component);
        component.Added(this);
        if (Scene != null)
            component.EntityAdded(Scene);
    }

    public void Remove(Component component)
    {
        if (component == null || !Components.Remove(component))
            return;
        component.Removed(this);
    }

    public void Remove(params Component[] components)
    {
        foreach (Component component in components)
            Remove(component);
    }

    public T Get<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

    public void AddTag(int tag) => Tag |= tag;
    public bool TagCheck(int tag) => (Tag & tag) != 0;

    public T SceneAs<T>() where T : Scene => Scene as T;

    public void RemoveSelf() => Scene?.Remove(this);

    public bool CollideCheck(Entity other) => Collide.Check(this, other);
    public bool CollideCheck(Entity other, Vector2 at) => Collide.Check(this, other, at);
    public bool CollideCheck<T>() where T : Entity => CollideFirst<T>() != null;
    public bool CollideCheck<T>(Vector2 at) where T : Entity => CollideFirst<T>(at) != null;
    public T CollideFirst<T>() where T : Entity => CollideFirst<T>(Position);

    /// <summary>
    /// Scans every entity in the scene, so T needs no [Tracked] attribute here. Monocle instead
    /// reads T's list from the tracker.
    /// </summary>
    public T CollideFirst<T>(Vector2 at) where T : Entity
    {
        if (Scene == null)
            return null;
        foreach (Entity entity in Scene.Entities)
            if (entity is T found && entity != this && Collide.Check(this, entity, at))
                return found;
        return null;
    }
}

public class Component
{
    public Entity Entity;
    public bool Active, Visible;

    public Component(bool active, bool visible)
    {
        Active = active;
        Visible = visible;
    }

    public Scene Scene => Entity?.Scene;

    public virtual void Added(Entity entity) => Entity = entity;
    public virtual void Removed(Entity entity) => Entity = null;
    public virtual void EntityAdded(Scene scene) { }
    public virtual void EntityRemoved(Scene scene) { }
    public virtual void EntityAwake() { }
    public virtual void Update() { }
    public virtual void Render() { }
    public void RemoveSelf() => Entity?.Remove(this);
}

public class BitTag
{
    private static int next;
    public readonly int Value;
    public readonly string Name;

    public BitTag(string name)
    {
        Name = name;
        // No limit is checked here. The 33rd tag gets 1 << 32, which C# masks to 1, so it shares
        // the first tag's bit. Monocle throws once 32 tags exist.
        Value = 1 << next++;
    }

    public static implicit operator int(BitTag tag) => tag.Value;
}
