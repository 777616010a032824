/*
 * A talk zone that starts a fishing minigame. Talking runs a coroutine that seats the player in
 * the dummy state and attaches the window, bar, pointer and progress images to the player. While
 * fishing is set, Update moves the pointer with jump and drifts the bar randomly. Progress grows
 * while the pointer sits inside the bar. A dash or full progress calls Finished, which removes the
 * images and restores normal control.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;
using System;
using System.Collections;
using Celeste.Mod.Entities;

[CustomEntity("EltaTor/FishingSpot")]
public class FishingSpot : Entity
{
    private TalkComponent talkIndicator;
    private Sprite sprite;
    private Image bar;
    private Image pointer;
    private Image progress;
    private bool fishing=false;
    private Vector2 progressStartPosition;
    private Vector2 pointerStartPosition;
    private Vector2 barStartPosition;
    private float vSpeedPointer=0f;
    private float vSpeedBar=0f;
    public FishingSpot(EntityData data, Vector2 offset)
        : this(data.Position + offset, data.Width, data.Height)
    {
    }
    
    public FishingSpot(Vector2 position, int width, int height)
        : base(position)
    {
        Collider = new Hitbox(width, height);
    }

    public override void Added(Scene scene)
    {
        // The talk area covers the whole hitbox with its indicator at the centre, and the player
        // may face either way.
        Add(talkIndicator = new TalkComponent(new Rectangle(0, 0, (int) Collider.Width, (int) Collider.Height), new Vector2(0.5f * Collider.Width, 0.5f * Collider.Height), OnEnter)
        {
            Enabled = true,
            Visible = true,
            PlayerMustBeFacing = false
        });
        base.Added(scene);
    }
    
    private void OnEnter(Player player)
    {
        Add(new Coroutine(PopUpRoutine(player)));
    }
    private IEnumerator PopUpRoutine(Player player)
        {
            // position the player
            player.StateMachine.State = Player.StDummy;
            // Dummy state with auto-animation off keeps the sitting pose until Finished restores
            // the normal state.
            player.DummyAutoAnimate = false;
            player.Sprite.Play("sitDown");

            player.Add(sprite=GFX.SpriteBank.Create("FishingWindow"));
            sprite.Position.Y = -50;

            player.Add(progress = new Image(GFX.Game["objects/EltaTor/FishingWindow/progress"]));
            progress.Position = new Vector2(-6,-31);
            // A Y scale of -1 flips the image, so a larger negative scale extends it upward.
            progress.Scale.Y = -1;
            progressStartPosition = new Vector2(progress.Position.X, progress.Position.Y);

            player.Add(bar = new Image(GFX.Game["objects/EltaTor/FishingWindow/bar"]));
            bar.Position = new Vector2(-1,-54);
            // The stored start positions are 20 px below where the images begin, and Update clamps
            // against them.
            barStartPosition =  new Vector2(bar.Position.X, bar.Position.Y+20);

            player.Add(pointer = new Image(GFX.Game["objects/EltaTor/FishingWindow/pointer"]));
            pointer.Position = new Vector2(3,-55);
            pointerStartPosition = new Vector2(pointer.Position.X, pointer.Position.Y+20);
            fishing = true;
            yield return 1.5f;
        }

    /// <summary>
    /// Ends the minigame, either by dash or by a full meter, and hands control back to the player
    /// in the normal state.
    /// </summary>
    public void Finished(){
        // bell noise plays on end
        Audio.Play("event:/new_content/game/10_farewell/pico8_flag");
        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
        player.Remove(sprite, progress, bar, pointer);
        player.StateMachine.State = Player.StNormal;
        fishing=false;

    }
    public override void Update() {
        base.Update();
        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
        if (player == null)
                return;
        if (fishing){
            // Progress beyond a scale of -30 ends the game; at 0.15 per overlapping frame from -1,
            // that takes about 194 frames.
            if (Input.DashPressed || progress.Scale.Y<-30f){
                Finished();
            }
            vSpeedPointer = Calc.Approach(vSpeedPointer, Input.Jump.Check ? -50f : 50f, 400f * Engine.DeltaTime);
            // Holding jump pushes the pointer up at up to 50 px/s, and letting go makes it sink.
            // It is clamped between -64 and -35.
            pointer.Position.Y = Math.Min(pointerStartPosition.Y, Math.Max(pointerStartPosition.Y-29, pointer.Position.Y + vSpeedPointer * Engine.DeltaTime));

            vSpeedBar = Calc.Approach(vSpeedBar, Calc.Range(Calc.Random, -40f,40f), 300f * Engine.DeltaTime);
            // A new random target speed is picked every frame, so the bar wanders between -63 and
            // -45.
            bar.Position.Y = Math.Min(barStartPosition.Y-11, Math.Max(barStartPosition.Y-29, bar.Position.Y + vSpeedBar * Engine.DeltaTime));

            // Progress grows only while the pointer is strictly within the bar's 10 px span.
            // Otherwise it shrinks by 0.1 a frame, never shorter than the starting scale of -1.
            if (pointer.Position.Y < bar.Position.Y+10 && pointer.Position.Y > bar.Position.Y){
                progress.Scale.Y-=0.15f;
            } else {
                progress.Scale.Y = Math.Min(-1, progress.Scale.Y+=0.1f);
            }
            
        }
    }
}
