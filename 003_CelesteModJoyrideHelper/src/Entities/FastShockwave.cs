/*
 * Provides a pooled distortion effect that slides right at 600 pixels per second. Its strength
 * fades in from zero, and it removes itself once it is 20 pixels past the level's right edge. Init
 * resets position and alpha so that a reused pool instance starts fresh.
 */
using System.Runtime.CompilerServices;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.JoyrideHelper.Entities;

[Pooled]
[CustomEntity("JoyrideHelper/FastShockwave")]
public class FastShockwave : Entity
{
    
    
    public MTexture distortionTexture;
    public float distortionAlpha;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public FastShockwave() {
        Depth = -100000000;
        MTexture m = GFX.Game["util/displacementcirclehollow"];
        // Keeps only the left half of the hollow circle texture, at full height, so a half shape
        // is drawn rather than a full ring.
        distortionTexture = m.GetSubtexture(0, 0, (int)(m.Width / 2f), m.Height);
        Add(new DisplacementRenderHook(RenderDisplacement));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update() {
        base.Update();
        X += 600f * Engine.DeltaTime;
        // Alpha climbs at 4 per second, so starting from 0 it reaches full strength after 0.25
        // seconds.
        distortionAlpha = Calc.Approach(distortionAlpha, 1f, Engine.DeltaTime * 4f);
        if (X > SceneAs<Level>().Bounds.Right + 20)
        {
            RemoveSelf();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public FastShockwave Init(Vector2 position) {
        Position = position;
        distortionAlpha = 0f;
        return this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RenderDisplacement() {
        // Scaled 0.9 wide and 1.5 tall, so the half shape is stretched vertically.
        distortionTexture.DrawCentered(Position, Color.White * 0.8f * distortionAlpha, new Vector2(0.9f, 1.5f));
    }
}
