/*
 * A collectible butterfly that bobs around its start height and, once touched, follows the player
 * with a 0.3 s delay. Each flap on animation frame 3 kicks it upward, and Update eases its speed
 * back toward falling. The Colour attribute picks the animation and is read by name by the detach
 * trigger.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.EltaTor.Entities;

[Tracked(false)]
[CustomEntity("EltaTor/Butterfly")]
public class Butterfly : Entity
{
    public EntityID ID;
    public Sprite sprite;
    public Follower Follower;
    public Wiggler wiggler;
    public Vector2 start;
    public float flapSpeed;
    public string Colour;

    public Butterfly(EntityData data, Vector2 offset, EntityID gid)
    {
        ID = gid;
        Position = start = data.Position + offset;
        Depth = -100;
        Collider = new Hitbox(14f, 14f, -7f, -7f);
        Add(sprite = GFX.SpriteBank.Create("Butterfly"));
        Colour = data.Attr("Colour", "");
        sprite.Play("butterfly" + Colour);

        Add(new PlayerCollider(OnPlayer));
        Add(Follower = new Follower(ID, null, null));
        Follower.FollowDelay = 0.3f;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        sprite.OnFrameChange = OnAnimate;
        // Scale pulses up to 1.35 times normal while the wiggler runs.
        Add(wiggler = Wiggler.Create(0.4f, 4f, delegate(float v)
        {
            sprite.Scale = Vector2.One * (1f + v * 0.35f);
        }));
    }

    void OnPlayer(Player player)
    {
        // A butterfly that is already following someone ignores further touches.
        if (Follower.Leader != null)
            return;
        Audio.Play("event:/game/general/strawberry_touch", Position);
        player.Leader.GainFollower(Follower);
        wiggler.Start();
        Depth = -1000000;
    }

    public void OnAnimate(string id)
    {
        if (sprite.CurrentAnimationFrame == 3)
        {
            // The flap kicks harder at or below the start height, so the butterfly hovers around
            // start.
            if (Y < start.Y)
                flapSpeed = -30f;
            else
                flapSpeed = -40f;
        }
    }

     public override void Update()
     {
        base.Update();
        Y += flapSpeed * Engine.DeltaTime;
        // Speed eases toward 20 px/s downward at 170 px/s²; starting from -40, that takes about
        // 0.35 s.
        flapSpeed = Calc.Approach(flapSpeed, 20f, 170f * Engine.DeltaTime);
     }
}
