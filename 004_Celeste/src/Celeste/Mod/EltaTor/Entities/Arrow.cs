/*
 * A falling rhythm-game note that moves down at 62.5 px/s and checks its position against a hit
 * zone offset from the player, using hitAreaTop and hitAreaBottom from its RhythmGame. Pressing
 * the matching menu direction in the zone pops a tap note at the zone centre. A long note instead
 * parks there while its trail drains, and it pops on release or timeout.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.EltaTor.Entities;

public class Arrow : Entity
{
    public RhythmGame rhythmGame;
    private Sprite sprite;
    private Sprite trail;
    private Sprite trailEnd;

    private String direction;

    private float songTempo;
    private float arrowSpeed;
    private float heldSpeed;

    private float spawnOffset;
    private float noteLength;

    private bool hasLength;
    private bool noteHeld;

    private float heldTimer;
    private float heldTimerCorrector;

    public Arrow(Vector2 position, String direction, float offset, float length, RhythmGame rhythmGame, float tempo) : base(position)
    {
        spawnOffset = offset;
        noteLength = length;
        songTempo = tempo;
        this.rhythmGame = rhythmGame;

        this.direction = direction;
        arrowSpeed = 62.5f;
        heldSpeed = arrowSpeed;
        // 60 / 62.5 = 0.96, so the trail factor below is 60 / (0.96 * 62.5) = 1 and the trail's Y
        // scale is simply -length.
        heldTimerCorrector = 60f / arrowSpeed;

        if (noteLength > 0)
        {
            hasLength = true;
            Add(trail = GFX.SpriteBank.Create(direction + "Arrow"));
            trail.Play("trail");
            trail.Position.Y -= length/2; 
            trail.Scale.Y = -length * (60f/(heldTimerCorrector * heldSpeed));
                
            Add(trailEnd = GFX.SpriteBank.Create(direction + "Arrow"));
            trailEnd.Play("trailEnd");
            trailEnd.Position.Y -= length;
        }

        Add(sprite = GFX.SpriteBank.Create(direction + "Arrow"));
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // The offset is applied only once the arrow is in a scene, lifting it by spawnOffset
        // pixels.
        this.Position.Y -= spawnOffset;
    }

    private void Destroy()
    {

        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();

        arrowSpeed = 0f;
        // Stops the arrow and snaps it to the middle of the player-relative hit zone so the pop
        // plays in place; the entity removes itself on the pop's last frame.
        Position.Y = player.Position.Y + (rhythmGame.hitAreaTop + rhythmGame.hitAreaBottom) / 2f;
        sprite.Play("pop");
        sprite.OnLastFrame = delegate
        {
            RemoveSelf();
        };
    }
    
    public override void Update()
    {
        base.Update();

        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();

        if (player == null)
            return;

        if (noteHeld)
        {
            heldTimer += Engine.DeltaTime;
            trail.Position.Y += heldSpeed / 2f * Engine.DeltaTime;
            trail.Scale.Y += heldSpeed * Engine.DeltaTime;
            trailEnd.Position.Y += heldSpeed * Engine.DeltaTime;
        }

        Position.Y += arrowSpeed * Engine.DeltaTime;

        // The highlight triggers on the frame the note crosses one pixel above the hit zone.
        if (Position.Y >= player.Position.Y + rhythmGame.hitAreaTop - 1f && Position.Y - arrowSpeed * Engine.DeltaTime < player.Position.Y + rhythmGame.hitAreaTop - 1f)
        {
            // Only the frame whose movement carries the arrow across that line passes both tests,
            // so the highlight starts once.
            sprite.Play("highlight");
        }

        // Detect if arrow is in hit zone
        if (Position.Y > player.Position.Y + rhythmGame.hitAreaTop && Position.Y < player.Position.Y + rhythmGame.hitAreaBottom)
        {
            // Only an arrow strictly inside the zone polls input, and an unknown direction throws
            // only when it gets here.
            VirtualButton button;
            
            switch (direction){
                case "left":
                    button = Input.MenuLeft;
                    break;
                case "down":
                    button = Input.MenuDown;
                    break;
                case "up":
                    button = Input.MenuUp;
                    break;
                case "right":
                    button = Input.MenuRight;
                    break;
                
                default:
                    throw new System.InvalidOperationException("Not a valid direction. (actual value: " + direction + ")");                    
            }

            // check for player button press on a note still moving
            if (button.Pressed && !button.Repeating && arrowSpeed > 0f)
            {
                // continue arrow length
                if (hasLength)
                {
                    // A long note parks at the zone centre and starts timing; arrowSpeed of zero
                    // stops later presses from retriggering it.
                    arrowSpeed = 0f;
                    Position.Y = player.Position.Y + (rhythmGame.hitAreaTop + rhythmGame.hitAreaBottom) / 2f;
                    noteHeld = true;
                    heldTimer = 0;

                }
                // else immediately destroy
                else
                {
                    Destroy();
                }
            }

            // A held note ends on release, or once heldTimer exceeds length / speed seconds, which
            // is the time the trail needs to drain.
            if ((button.Released && noteHeld) || (heldTimer > noteLength / heldSpeed))
            {
                heldTimer = 0f;
                noteHeld = false;

                Remove(trail);
                Remove(trailEnd);
                Destroy();
            }
           
        }
        // Arrow in hit zone has expired without input
        else if (Position.Y > player.Position.Y + rhythmGame.hitAreaBottom)
        {
            // A missed arrow loses its highlight and keeps falling.
            sprite.Play("normal");
        }
        
    }
}
