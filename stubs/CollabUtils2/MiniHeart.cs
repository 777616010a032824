// Stand-in for the CollabUtils2 helper mod's mini heart: a collectable that breaks when hit.
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CollabUtils2.Entities;

[CustomEntity("CollabUtils2/MiniHeart")]
public class MiniHeart : Entity
{
    public EntityID ID;
    public bool Collected;

    public MiniHeart(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
    {
        ID = id;
        Collider = new Hitbox(16f, 16f, -8f, -8f);
    }

    /// <summary>Breaks the heart: it is collected and leaves the room for good.</summary>
    public void heartBroken(Player player, Component holdable, Level level)
    {
        if (Collected)
            return;
        Collected = true;
        Audio.Play("event:/game/general/crystalheart_blue_get", Position);
        Host.Print("mini heart collected");
        level.Session.DoNotLoad.Add(ID);
        RemoveSelf();
    }
}
