/*
 * A block that stays non-solid and dimly outlined until it is activated, then becomes a glowing
 * solid with animated edge lines. On Awake it disables its static movers, or, if the session flag
 * sol_activated is already set, jumps straight to the finished state through Insta. Activate
 * queues the Sequence coroutine, which shakes the block, ramps activationPercent, and plays sound,
 * displacement and particles; only at its end does it turn on collision and static movers. Render
 * reads activationPercent, glowTimer and lineTimer to draw every state. Load and Unload attach and
 * detach a static hook that swaps surface sound paths.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;

namespace Celeste.Mod.ObneLor;

[CustomEntity("ObneLor/SolEnergizer")]
[Tracked(false)]
public class SolEnergizer : Solid
{
    /// <summary>
    /// Nine-slice cells indexed [column, row], each an 8x8 piece of the solid or outline texture;
    /// Render picks one grid by the active flag.
    /// </summary>
    public MTexture[,] ninBlock;
    public MTexture[,] ninOutline;
    public bool active;
    /// <summary>
    /// 0 while dormant and 1 when finished; Render passes it through ExpoIn, so the glow and fill
    /// only show near the end of the ramp.
    /// </summary>
    public float activationPercent;
    public Shaker shaker;
    public LightOcclude occlude;
    /// <summary>
    /// Drives the brightness pulse and always advances, unlike lineTimer, which only advances while
    /// active.
    /// </summary>
    public float glowTimer;
    public float lineTimer;

    public SolEnergizer(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true)
    {
        SurfaceSoundIndex = 26;
        Depth = 150;
        // Starts non-solid at depth 150; Sequence or Insta later make it solid and move it to
        // -150.
        Collidable = false;

        var outline = GFX.Game["objects/BreezeContest2024/calsanor/SolEnergizer/outline"];
        var block = GFX.Game["objects/BreezeContest2024/calsanor/SolEnergizer/block"];

        ninBlock = new MTexture[3, 3];
        ninOutline = new MTexture[3, 3];

        // Cell (i, j) is cut from pixel (i*8, j*8), so each texture needs at least 24x24 pixels.
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                ninBlock[i, j] = block.GetSubtexture(new Rectangle(i * 8, j * 8, 8, 8));
                ninOutline[i, j] = outline.GetSubtexture(new Rectangle(i * 8, j * 8, 8, 8));
            }
        }
            
        Add(shaker = new Shaker(false));
        Add(occlude = new LightOcclude(0f));
        // Light positions are relative to the entity, so Center - Position puts the light at the
        // block's middle.
        Add(new VertexLight(Color.LightGoldenrodYellow, 0.9f, (int)Width / 2, (int)Width)
        {
            Position = Center - Position
        });

        // A random starting phase keeps several blocks from pulsing in step.
        glowTimer = Calc.NextAngle(Calc.Random);
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        // Anything attached to the block stays disabled until Insta or Sequence re-enables it.
        DisableStaticMovers();

        // If the switch was already pressed in this session, the animation is skipped, for example
        // when re-entering the room.
        if ((scene as Level).Session.GetFlag("sol_activated"))
        {
            Insta();
        }
    }

    public void Insta()
    {
        occlude.Alpha = 1f;
        Depth = -150;
        Collidable = true;
        active = true;
        activationPercent = 1f;
        // A random line phase; Sequence does not set it, so blocks activated by the switch start
        // their line loop at phase 0.
        lineTimer = Calc.NextAngle(Calc.Random);

        EnableStaticMovers();
    }

    public static void Load()
    {
        // Unload removes the same handler, so each Load needs one matching Unload.
        On.Celeste.SurfaceIndex.GetPathFromIndex += SurfaceIndex_GetPathFromIndex;
    }

    /// <summary>
    /// Replaces the sound path for every surface index, not only this block's, while the current
    /// scene is a Level in that area SID; otherwise the original path is returned.
    /// </summary>
    private static string SurfaceIndex_GetPathFromIndex(On.Celeste.SurfaceIndex.orig_GetPathFromIndex orig, int key)
    {
        string result = orig(key);

        if (Engine.Scene is Level && (Engine.Scene as Level).Session.Area.SID is "BreezeContest2024/1-Submissions/calsanor")
        {
            result = "event:/modded/sunset_breeze";
        }

        return result;
    }

    public static void Unload()
    {
        On.Celeste.SurfaceIndex.GetPathFromIndex -= SurfaceIndex_GetPathFromIndex;
    }

    private void DrawBlockStyle(Vector2 pos, float width, float height, MTexture[,] ninSlice, Color color)
    {
        // Counts whole 8px tiles. For example, a 32x16 block gives tilesX 4 and tilesY 2: two top
        // and two bottom edge tiles are drawn, and no side or middle tiles.
        int tilesX = (int)(width / 8f);
        int tilesY = (int)(height / 8f);

        // The four corners are always drawn, with the far ones anchored at width - 8 and height -
        // 8.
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

        for (int i = 1; i < tilesX - 1; i++)
        {
            for (int j = 1; j < tilesY - 1; j++)
            {
                ninSlice[1, 1].Draw(pos + new Vector2(i, j) * 8f, Vector2.Zero, color);
            }
        }
    }

    public void Activate(float time)
    {
        // The delay is in seconds; the switch passes horizontal distance / 160, so a block 320 px
        // away starts after 2 s.
        Add(new Coroutine(Sequence(time)));
    }

    public override void Update()
    {
        base.Update();
        glowTimer += Engine.DeltaTime;

        if (active)
            lineTimer += Engine.DeltaTime;
    }

    public IEnumerator Sequence(float time)
    {
        // Yielding a float makes the coroutine wait that many seconds.
        yield return time;

        shaker.ShakeFor(0.75f);
               
        // A step of DeltaTime * 4 ramps 0 to 1 in about a quarter second; the loop can stop short
        // of 1, so the line after it pins the value.
        for (float i = 0; i <= 1; i += Engine.DeltaTime * 4)
        {
            activationPercent = i;

            yield return null;
        }
        activationPercent = 1;

        yield return 0.2f;

        // Pitch varies by up to 10% either way on each play.
        Audio.Play("event:/modded/sunset_breeze/energizer", Position).setPitch(1 + Calc.Range(Calc.Random, -0.1f, 0.1f));

        yield return 0.2f;

        (Scene as Level).Displacement.AddBurst(Center, 1.5f, 0f, Width * 2f, 1f, Ease.SineOut, Ease.SineOut);

        yield return 0.1f;

        ParticleType Fire = new ParticleType(TouchSwitch.P_Fire)
        {
            Color2 = Color.White,
            Color = Calc.HexToColor("FFEE88"),
            SpeedMin = 12f,
            SpeedMax = 10f
        };

        // Emits one particle per 16 square pixels at random points inside; for example, a 32x16
        // block gives 32 particles.
        for (int i = 0; i < Width * Height / 16f; i++)
        {
            (Scene as Level).ParticlesFG.Emit(Fire, Position + new Vector2(Calc.NextFloat(Calc.Random, Width), Calc.NextFloat(Calc.Random, Height)));
        }

        // Only after the effects does the block become solid and bring back its static movers;
        // until then the player passes through it.
        occlude.Alpha = 1f;
        Depth = -150;
        Collidable = true;
        active = true;

        EnableStaticMovers();
    }

    public override void Render()
    {
        // Fades from dim gray to white that pulses between 0.5 and 0.9 (sin of glowTimer*2, a
        // period of about 3.14 s); color2 does the same with the tan tint.
        Color color = Color.Lerp(Calc.HexToColor("CCC7B7") * 0.4f, Color.White * (0.7f + MathF.Sin(glowTimer * 2f) * 0.2f), Ease.ExpoIn(activationPercent));
        Color color2 = Color.Lerp(Calc.HexToColor("B8B08E") * 0.4f, Calc.HexToColor("B8B08E") * (0.7f + MathF.Sin(glowTimer * 2f) * 0.2f), Ease.ExpoIn(activationPercent));

        Vector2 oldPos = Position;
        // The shake offset is applied for drawing only and restored at the end, so the collision
        // position never moves.
        Position += shaker.Value;

        DrawBlockStyle(Position, Width, Height, active ? ninBlock : ninOutline, color);
                
        // In each second of lineTimer, the lines first grow from each edge's midpoint toward its
        // corners, then shrink into the corners. While dormant, lineTimer stays at 0, so the lines
        // have zero length.
        float phase = lineTimer % 1f;

        if (phase < 0.5f)
        {
            float progress = Ease.SineOut(phase * 2f);

            Draw.Line(new Vector2(CenterX, Y), new Vector2(CenterX + Width / 2 * progress, Y), color2);
            Draw.Line(new Vector2(CenterX - Width / 2 * progress, Y), new Vector2(CenterX, Y), color2);
            Draw.Line(new Vector2(CenterX + Width / 2 * progress, Bottom), new Vector2(CenterX, Bottom), color2);
            Draw.Line(new Vector2(CenterX, Bottom), new Vector2(CenterX - Width / 2 * progress, Bottom), color2);
            Draw.Line(new Vector2(X, CenterY + Height / 2 * progress), new Vector2(X, CenterY), color2);
            Draw.Line(new Vector2(X, CenterY), new Vector2(X, CenterY - Height / 2 * progress), color2);
            Draw.Line(new Vector2(Right, CenterY), new Vector2(Right, CenterY + Height / 2 * progress), color2);
            Draw.Line(new Vector2(Right, CenterY - Height / 2 * progress), new Vector2(Right, CenterY), color2);
        }

        else
        {
            // Maps phase 0.5–1 onto 0–1; at 0 the edges are full, and at 1 every segment has
            // collapsed into its corner.
            float progress = Ease.SineOut(phase * 2 - 1);

            Draw.Line(Position, new Vector2(X + Width / 2 * (1 - progress), Y), color2);
            Draw.Line(new Vector2(CenterX + Width / 2 * progress, Y), new Vector2(Right, Y), color2);
            Draw.Line(new Vector2(X + Width / 2 * (1 - progress), Bottom), BottomLeft, color2);
            Draw.Line(new Vector2(Right, Bottom), new Vector2(CenterX + Width / 2 * progress, Bottom), color2);
            Draw.Line(new Vector2(X, Y + Height / 2 * (1 - progress)), Position, color2);
            Draw.Line(new Vector2(X, Bottom), new Vector2(X, CenterY + Height / 2 * progress), color2);
            Draw.Line(TopRight, new Vector2(Right, Y + Height / 2 * (1 - progress)), color2);
            Draw.Line(new Vector2(Right, CenterY + Height / 2 * progress), new Vector2(Right, Bottom), color2);
        }

        // The fill spills 1 px past the block when active and sits 1 px inside when dormant; its
        // alpha scales with ExpoIn(activationPercent), so it is invisible at 0.
        Rectangle rectangle = new((int)X, (int)Y, (int)Width, (int)Height);

        if (active)
        {
            rectangle.Inflate(1, 1);
        }

        else
        {
            rectangle.Inflate(-1, -1);
        }

        Draw.Rect(rectangle, Color.Lerp(color * 0.6f, Calc.HexToColor("D8B970") * 0.5f, 0.4f) * Ease.ExpoIn(activationPercent) * 0.97f);

        base.Render();

        Position = oldPos;
    }
}
