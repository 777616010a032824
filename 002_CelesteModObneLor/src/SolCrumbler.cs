/*
 * A solid block with a nine-slice texture that breaks apart when Activate is called. After the
 * given delay it glows and shakes, plays a break sound, sends a displacement burst and scatters
 * debris in a checkerboard pattern. It then becomes non-collidable and is redrawn behind other
 * entities as an outline. If the session already has "sol_activated" when it awakes, Insta jumps
 * straight to that end state.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.ObneLor;

[Tracked(false)]
[CustomEntity("ObneLor/SolCrumbler")]
public class SolCrumbler : Solid
{
    /// <summary>
    /// Each is a 3x3 grid of 8x8 subtextures indexed as [column, row]: corners, edges and fill.
    /// </summary>
    public MTexture[,] ninBlock, ninOutline;
    public MTexture center;

    public bool active;
    public float activationPercent;

    public Shaker shaker;
    public LightOcclude occlude;

    /// <summary>
    /// Starts at a random angle so that separate blocks pulse out of phase.
    /// </summary>
    public float glowTimer;

    public SolCrumbler(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true)
    {
        // In front of other entities while solid; the broken state moves it to 150, behind them.
        Depth = -150;

        MTexture block = GFX.Game["objects/BreezeContest2024/calsanor/SolCrumbler/block"];
        MTexture outline = GFX.Game["objects/BreezeContest2024/calsanor/SolCrumbler/outline"];
        ninBlock = new MTexture[3, 3];
        ninOutline = new MTexture[3, 3];
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                ninBlock[i, j] = block.GetSubtexture(new Rectangle(i * 8, j * 8, 8, 8));
                ninOutline[i, j] = outline.GetSubtexture(new Rectangle(i * 8, j * 8, 8, 8));
            }
        }
        center = GFX.Game["objects/BreezeContest2024/calsanor/SolCrumbler/center"];

        Add(shaker = new Shaker(false));
        Add(occlude = new LightOcclude(1f));

        glowTimer = Calc.NextAngle(Calc.Random);
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        if ((scene as Level).Session.GetFlag("sol_activated"))
        {
            Insta();
        }
    }

    /// <summary>
    /// Copies the end state of Sequence, with the bloom at full strength, but with no animation,
    /// sound or debris.
    /// </summary>
    public void Insta()
    {
        occlude.Alpha = 0.05f;
        Depth = 150;
        Collidable = false;
        active = true;

        Add(new BloomPoint(1f, 12f) { Position = new(Width / 2, Height / 2) });
        activationPercent = 1f;
        DisableStaticMovers();
    }

    /// <summary>
    /// Tile counts are truncated, so a width of 20 gives tilesX 2: no middle edge tiles are drawn
    /// and the right corners sit at x = 12, overlapping the left ones; the middle texture goes at
    /// the entity Center and ignores pos.
    /// </summary>
    private void DrawBlockStyle(Vector2 pos, float width, float height, MTexture[,] ninSlice, MTexture middle, Color color, Color middleColor)
    {
        int tilesX = (int)(width / 8f);
        int tilesY = (int)(height / 8f);
        ninSlice[0, 0].Draw(pos + new Vector2(0f, 0f), Vector2.Zero, color);
        ninSlice[2, 0].Draw(pos + new Vector2(width - 8f, 0f), Vector2.Zero, color);
        ninSlice[0, 2].Draw(pos + new Vector2(0f, height - 8f), Vector2.Zero, color);
        ninSlice[2, 2].Draw(pos + new Vector2(width - 8f, height - 8f), Vector2.Zero, color);
        for (int i = 1; i < tilesX - 1; i++)
        {
            ninSlice[1, 0].Draw(pos + new Vector2(i * 8, 0f), Vector2.Zero, color);
            ninSlice[1, 2].Draw(pos + new Vector2(i * 8, height - 8f), Vector2.Zero, color);
        }
        for (int j = 1; j < tilesY - 1; j++)
        {
            ninSlice[0, 1].Draw(pos + new Vector2(0f, j * 8), Vector2.Zero, color);
            ninSlice[2, 1].Draw(pos + new Vector2(width - 8f, j * 8), Vector2.Zero, color);
        }
        for (int k = 1; k < tilesX - 1; k++)
        {
            for (int l = 1; l < tilesY - 1; l++)
            {
                ninSlice[1, 1].Draw(pos + new Vector2(k, l) * 8f, Vector2.Zero, color);
            }
        }
        middle.DrawCentered(Center, middleColor);
    }

    public void Activate(float time)
    {
        Add(new Coroutine(Sequence(time)));
    }

    public override void Update()
    {
        base.Update();
        glowTimer += Engine.DeltaTime;
    }

    public IEnumerator Sequence(float time)
    {
        // Yielding a float makes the coroutine wait that many seconds.
        yield return time;

        BloomPoint bloom = new(0f, 12f) { Position = new(Width / 2, Height / 2) };
        Add(bloom);
        shaker.ShakeFor(0.75f, false);
        // A 0.25 s ramp; the lines after the loop snap both values to exactly 1.
        for (float p = 0; p < 1f; p += Engine.DeltaTime * 4f)
        {
            bloom.Alpha = Ease.SineOut(p);
            activationPercent = p;
            yield return null;
        }
        bloom.Alpha = 1f;
        activationPercent = 1f;
        yield return 0.2f;
        Audio.Play(SFX.EventnameByHandle("event:/game/04_cliffside/arrowblock_break"), Position);
        yield return 0.2f;
        (Scene as Level).Displacement.AddBurst(Center, 1.5f, 0f, Width * 2, 1f, Ease.SineOut, Ease.SineOut);
        yield return 0.1f;
        // Comparing against Width / 8f includes a partial last tile; a tile is kept when i plus
        // the parity of j is even, so row 0 keeps i = 0, 2, 4 and row 1 keeps i = 1, 3.
        for (int i = 0; i < Width / 8f; i++)
        {
            for (int j = 0; j < Height / 8f; j++)
            {
                if ((i + j % 2) % 2 != 1)
                    Scene.Add(Engine.Pooler.Create<Debris>().Init(Position + new Vector2(4 + i * 8, 4 + j * 8), '1', true).BlastFrom(Center));
            }
        }
        // This is the same end state that Insta sets.
        DisableStaticMovers();
        occlude.Alpha = 0.05f;
        Depth = 150;
        Collidable = false;
        active = true;
    }

    public override void Render()
    {
        Vector2 p = Position;
        // Position is shifted by the shake offset only while drawing and restored afterward, so
        // collision is unaffected.
        Position += shaker.Value;
        // The pulse factor 0.7 + 0.2·sin(2t) swings between 0.5 and 0.9 with a period of π
        // seconds; the frame goes from the base colour to the pulse by ExpoIn, and the centre goes
        // from black to the pulse by SineOut.
        DrawBlockStyle(Position, Width, Height, active ? ninOutline : ninBlock, center, Color.Lerp(Calc.HexToColor("E2F3FF"), Color.White * (0.7f + MathF.Sin(glowTimer * 2f) * 0.2f), Ease.ExpoIn(activationPercent)), Color.Lerp(Color.Black, Color.White * (0.7f + MathF.Sin(glowTimer * 2f) * 0.2f), Ease.SineOut(activationPercent)));
        base.Render();
        Position = p;
    }
}
