/*
 * Walking enemy that patrols at half a pixel per frame, turns at walls and ledges, and falls two
 * pixels per frame when unsupported. Its body hitbox kills the player. A wider box above it
 * bounces the player and starts the death animation, after which it removes itself.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

[CustomEntity("EltaTor/Goomba")]
public class Goomba : Actor
{
    private Sprite sprite;

    private Collider bounceCollider;

    private Vector2 nextPosition;

    private float speed;

    private float gravity;

    private bool FacingRight;

    public Goomba(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        speed = -0.5f;
        gravity = 2;

        Add(sprite = GFX.SpriteBank.Create("Goomba"));
        sprite.Play("walk");

        Collider = new Hitbox(10f, 11f, -4f, -3f);
        bounceCollider = new Hitbox(14f, 5f, -6f, -8f);
        Add(new PlayerCollider(OnPlayer, null, null));
        // The bounce box sits above the body, spanning y -8 to -3 against the body's -3 to 8, so a
        // player landing on top meets it.
        Add(new PlayerCollider(OnPlayerBounce, bounceCollider, null));
    }

    private void OnPlayer(Player player)
    {
        player.Die(new Vector2(-1, 0), false, true);
        Audio.Play("event:/game/04_cliffside/snowball_impact", Position);
    }

    private void OnPlayerBounce(Player player)
    {
        // Counts as a stomp only when the player is not also overlapping the body hitbox.
        if (!CollideCheck(player))
        {
            Celeste.Freeze(0.1f);
            player.Bounce(Top - 2f);
            Destroy();
            Audio.Play("event:/game/general/thing_booped", Position);
        }
    }

    private void Destroy()
    {
        speed = 0;
        Collidable = false;
        sprite.Play("die");
        sprite.OnLastFrame = delegate
        {
            RemoveSelf();
        };
    }

    private void OnCollideH(CollisionData data)
    {
        if (FacingRight)
        {
            FacingRight = false;
        }
        else
        {
            FacingRight = true;
        }
    }

    public override void Update()
    {
        base.Update();

        if (FacingRight)
        {
            sprite.FlipX = true;
            nextPosition = Position;
            // The probe sits 7.5 px ahead (speed -0.5 plus 8); if ground continues there, the
            // goomba keeps walking right at +0.5 px.
            nextPosition.X += speed + 8f;
            if (OnGround(nextPosition))
            {
                MoveH(speed * -1, OnCollideH);
            }
            else
            {
                // With no ground ahead but still standing, it is at a ledge and turns back; in the
                // air it falls by gravity while still drifting sideways.
                if (OnGround())
                {
                    FacingRight = false;
                }
                else
                {
                    MoveV(gravity);
                    MoveH(speed * -1, OnCollideH);
                }
            }
        }
        else
        {
            sprite.FlipX = false;
            nextPosition = Position;
            // Mirror of the right-facing case: the probe lands 7.5 px to the left and MoveH(speed)
            // steps -0.5 px.
            nextPosition.X += speed * -1 - 8f;
            if (OnGround(nextPosition))
            {
                MoveH(speed, OnCollideH);
            }
            else
            {
                if (OnGround())
                {
                    FacingRight = true;
                }
                else
                {
                    MoveV(gravity);
                    MoveH(speed, OnCollideH);
                }
            }
        }
    }
}
