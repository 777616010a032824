/*
 * Runs a rhythm minigame: talking to the entity freezes the player and spawns a fixed chart of
 * arrows above them. A hit-area sprite is attached to the player, and it then follows the
 * directional input every frame. After a short delay the song starts. Pressing dash calls
 * Finished, which removes the sprite and arrows, stops the song and gives control back.
 */
using System;
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.EltaTor.Entities;

[CustomEntity("EltaTor/RhythmGame")]
public class RhythmGame : Entity
{
    private TalkComponent talkIndicator;

    private Sprite hitArea;

    private SoundSource song;

    /// <summary>
    /// The point 96 units above the player when the talk happens; each lane's X is offset from it.
    /// </summary>
    private Vector2 spawnHeight;
    private float songTempo;

    private bool dancing;

    /// <summary>
    /// The hit window bounds are local to the player, because the sprite is a component of the
    /// player.
    /// </summary>
    public float hitAreaTop;

    public float hitAreaBottom;

    public RhythmGame(EntityData data, Vector2 offset)
        : this(data.Position + offset, data.Width, data.Height)
    {
        // Only this constructor sets a tempo; the position-based one leaves it at 0.
        this.songTempo = 118f;
    }

    /// <summary>
    /// Half-height of the hit window around the hit-area sprite's Y.
    /// </summary>
    private int leniency = 5;

    public RhythmGame(Vector2 position, int width, int height)
        : base(position)
    {
        this.Collider = new Hitbox(width, height);
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // The talk zone covers the whole hitbox, with the indicator drawn at its center.
        this.Add(this.talkIndicator = new TalkComponent(new Rectangle(0, 0, (int)this.Collider.Width, (int)this.Collider.Height), new Vector2(0.5f * this.Collider.Width, 0.5f * this.Collider.Height), this.OnInteract));
        this.talkIndicator.Enabled = true;
        this.talkIndicator.Visible = true;
        this.talkIndicator.PlayerMustBeFacing = false;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
    }

    private void OnInteract(Player player)
    {
        this.spawnHeight = new Vector2(player.Position.X, player.Position.Y - 96f);
        this.Add(new Coroutine(this.PopUpRoutine(player), true));
    }

    private IEnumerator PopUpRoutine(Player player)
    {
        // Dummy state freezes the player; Finished sets the normal state to give control back.
        player.StateMachine.State = Player.StDummy;
        // Auto-animation is turned off so the dummy state doesn't replace the launch animation.
        player.DummyAutoAnimate = false;
        player.Sprite.Play("launch");
        player.Add(hitArea = GFX.SpriteBank.Create("hitArea"));
        this.hitArea.Position.Y = -32f;
        // With Y at -32 and leniency 5, the window runs from -37 to -27.
        this.hitAreaTop = hitArea.Position.Y - leniency;
        this.hitAreaBottom = hitArea.Position.Y + leniency;
        // All three arrays are read by the same index, so each must stay 62 entries long.
        string[] chartDirections = new string[]{
                "L", "R", "U", "R", "U", "L", "R", "U", "R", "U", "D", "R", "U", "R", "U", "L", "R", "U", "R", "U", 
                "D", "U", "D", "R", "U", "R", "U", "L", "R", "U", "R", "U", "D", "R", "U", "R", "U", "D", "R", "U", 
                "R", "U", "D", "U", "D", "L", "D", "U", "D", "U", "R", "U", "D", "U", "L", "R", "U", "U", "R", "U", 
                "D", "U"
            };
        float[] chartOffsets = new float[]{
                1f, 7f, 8f, 9f, 13f, 17f, 23f, 24f, 25f, 27f, 29f, 39f, 40f, 41f, 45f, 49f, 55f, 56f, 57f, 59f, 61f, 
                63f, 65f, 71f, 72f, 73f, 77f, 81f, 87f, 88f, 89f, 91f, 93f, 103f, 104f, 105f, 109f, 113f, 119f, 120f, 
                121f, 123f, 125f, 127f, 129f, 135f, 136f, 137f, 143f, 144f, 145f, 147f, 149f, 151f, 153f, 157f, 161f, 
                169f, 172f, 175f, 176f, 177f
            };
        float[] heldLengths = new float[]{
                4f, 0f, 0f, 4f, 4f, 4f, 0f, 0f, 0f, 0f, 4f, 0f, 0f, 0f, 4f, 4f, 0f, 0f, 0f, 0f, 0f, 0f, 6f, 0f, 0f, 
                4f, 4f, 4f, 0f, 0f, 0f, 0f, 4f, 0f, 0f, 4f, 4f, 4f, 0f, 0f, 0f, 0f, 0f, 0f, 4f, 0f, 0f, 4f, 0f, 0f, 
                0f, 0f, 0f, 0f, 4f, 4f, 7f, 0f, 0f, 0f, 0f, 12f
            };
        
        for (var i = 0; i < chartDirections.Length; i++)
        {
            // Lanes sit 16 units apart (-24, -8, +8, +24). For example, entry 1 ("R", 7, 0) gives
            // a right arrow with offset 56 and hold 0.
            var arrow = chartDirections[i] switch
            {
                "L" => new Arrow(new Vector2(spawnHeight.X - 24f, spawnHeight.Y), "left", chartOffsets[i] * 8, heldLengths[i] * 8, this, songTempo),
                "D" => new Arrow(new Vector2(spawnHeight.X - 8f, spawnHeight.Y), "down", chartOffsets[i] * 8, heldLengths[i] * 8, this, songTempo),
                "U" => new Arrow(new Vector2(spawnHeight.X + 8f, spawnHeight.Y), "up", chartOffsets[i] * 8, heldLengths[i] * 8, this, songTempo),
                "R" => new Arrow(new Vector2(spawnHeight.X + 24f, spawnHeight.Y), "right", chartOffsets[i] * 8, heldLengths[i] * 8, this, songTempo),
                _ => throw new InvalidOperationException("Oopsie! You did a boo boo..."),
            };
            // Every arrow is added to the scene right away; Finished finds them again by type.
            Scene.Add(arrow);
        }
        // Set only after all arrows exist, so input and dash handling start once the chart is in
        // place.
        dancing = true;
        // The song starts 0.85 seconds after the arrows spawn.
        yield return 0.85f;
        // A dash during the delay has already finished the game, so no song is started.
        if (!dancing) yield break;
        this.Add(song = new SoundSource("event:/Alnetix_FinalCountdown"));
        yield break;
    }

    private void Finished()
    {
        // The player is looked up again because Finished runs from Update, which holds no
        // reference to the player.
        Player player = this.Scene.Tracker.GetEntity<Player>();
        Level level = SceneAs<Level>();
        player.Remove(this.hitArea);
        level.Remove(level.Entities.FindAll<Arrow>());
        // The song is null when dash ended the game before it started.
        this.song?.Stop();
        player.StateMachine.State = Player.StNormal;
        dancing = false;
    }

    public override void Update()
    {
        base.Update();
        if (dancing) {
            if (Input.DashPressed)
            {
                Finished();
            }
            // Only one pose shows per frame, checked in the order left, down, up, right. A
            // diagonal such as down-left shows left.
            if (Input.MoveX.Value == -1)
            {
                this.hitArea.Play("left");
            }
            else if (Input.MoveY.Value == 1)
            {
                this.hitArea.Play("down");
            }
            else if (Input.MoveY.Value == -1)
            {
                this.hitArea.Play("up");
            }
            else if (Input.MoveX.Value == 1)
            {
                this.hitArea.Play("right");
            }
            else
            {
                this.hitArea.Play("normal");
            }
        }
    }
}
