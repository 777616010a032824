/*
 * Draws a decorative sprite with a warm vertex light and makes both pulse gently over time. The
 * light's outer radius and alpha, and the sprite's brightness, all follow one timer. Each instance
 * starts that timer at a random angle, so several of these lights pulse out of step.
 */
namespace Celeste.Mod.ObneLor{
    using System;
    using Monocle;
    using Microsoft.Xna.Framework;
    using global::Celeste.Mod.Entities;
    using static global::Celeste.Mod.ObneLor.ObneLorModule;

    [CustomEntity("ObneLor/AuxLight")]
    public class AuxLight : Entity
    {
        public MTexture tex;
        public VertexLight light;

        public float timer;

        public AuxLight(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Depth = 621;
            Add(light=new VertexLight(Color.LightGoldenrodYellow,0.9f,12,100));
            tex = GFX.Game["objects/BreezeContest2024/calsanor/auxlight"];
            // The random starting phase keeps neighbouring lights from pulsing in sync.
            timer = Calc.NextAngle(Calc.Random);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            // The radius swings between 80 and 100 and the alpha between 0.9 and 1.0. At 1.5
            // radians per second, one full cycle takes about 4.2 seconds.
            light.endRadius = 90 + 10 * MathF.Sin(timer);
            light.Alpha = 0.95f + 0.05f * MathF.Cos(timer);
            timer += Engine.DeltaTime * 1.5f;
            light.HandleGraphicsReset();
        }

        public override void Update() {
            base.Update();
            light.endRadius = 90 + 10*MathF.Sin(timer);
            light.Alpha = 0.95f + 0.05f * MathF.Cos(timer);
            timer += Engine.DeltaTime * 1.5f;
            light.HandleGraphicsReset();
        }

        public override void Render() {
            base.Render();
            // Sprite brightness ranges from 0.8 to 1.0 on the same timer.
            tex.DrawCentered(Position,Color.White*(0.9f+0.1f*MathF.Cos(timer)));
        }
    }
}
