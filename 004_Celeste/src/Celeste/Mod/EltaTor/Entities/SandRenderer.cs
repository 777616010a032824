/*
 * Short-lived burst of 50 sand-coloured points sprayed along the golf ball's current angle and
 * power. The constructor places and times each particle. Added reads angle and modifiedPower from
 * the tracked GolfBall to set every velocity, so a GolfBall must already be tracked when this is
 * added. Update slows the particles sideways while pulling them toward a downward drift. Render
 * draws each one as a single point faded by its alpha.
 */
using System;
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

public class SandRenderer : Entity
{
    public static Color[] sandColours = new Color[]
    {
        Calc.HexToColor("bc954e"),
        Calc.HexToColor("78510a"),
        Calc.HexToColor("332000"),
    };

    public struct Particle
    {
        public Vector2 Position;
        public Color Color;
        public Vector2 Speed;
        public float Timer;
        public float Percent;
        public float Duration;
        public float Alpha;
        public float Approach;
    }

    private float angle = 0f;

    public Particle[] particles = new Particle[50];

    public SandRenderer(Vector2 position) : base(position)
    {
        Depth = -10010;

        for (int i = 0; i < particles.Length; i++)
        {
            // Each particle starts at a small random offset around the burst position and takes
            // one of the three sand colours at random.
            particles[i].Position = Position + new Vector2(Calc.Range(Calc.Random, -1, 1), Calc.Range(Calc.Random, -1, 1));
            particles[i].Color = Calc.Choose<Color>(Calc.Random, sandColours);
            particles[i].Timer = Calc.NextFloat(Calc.Random);
            // Durations of at most 0.8 s bound how long the burst can live before it removes
            // itself.
            particles[i].Duration = Calc.Range(Calc.Random, 0.2f, 0.8f);
            particles[i].Alpha = 1f;
        }
    }
    public override void Added(Scene scene)
    {
        base.Added(scene);
        Level level = SceneAs<Level>();

        GolfBall ball = level.Tracker.GetEntity<GolfBall>();

        angle = ball.angle;

        for (int i = 0; i < particles.Length; i++)
        {
            float speedAngle = angle + Calc.Range(Calc.Random, -0.2f, 0.2f);
            // Length is the ball's power minus up to 100, so modifiedPower 250 gives speeds
            // between 150 and 250, and the angle spreads ±0.2 rad around the ball's.
            float speed = ball.modifiedPower - Calc.Range(Calc.Random, 0, 100);
            particles[i].Speed = Calc.AngleToVector(speedAngle, speed);
        }
    }
    public override void Update()
    {
        for (int i = 0; i < particles.Length; i++)
        {
            particles[i].Position += particles[i].Speed * Engine.DeltaTime;
            // Horizontal speed bleeds off at 40 per second while vertical speed approaches 10 at
            // 250 per second, so particles arc over and settle into a slow fall.
            particles[i].Speed.X = Calc.Approach(particles[i].Speed.X, 0f, 40f * Engine.DeltaTime);
            particles[i].Speed.Y = Calc.Approach(particles[i].Speed.Y, 10f, 250f * Engine.DeltaTime);
            particles[i].Timer += Engine.DeltaTime;
            particles[i].Percent += Engine.DeltaTime / particles[i].Duration;
            // Percent reaches 1 after Duration seconds; alpha stays 1 until 0.9, then fades to 0,
            // so a Duration of 0.5 fades between 0.45 s and 0.5 s.
            particles[i].Alpha = Calc.ClampedMap(particles[i].Percent, 0.9f, 1f, 1f, 0f);
            if (particles[i].Speed.Y > 0f)
            {
                particles[i].Approach = Calc.Approach(particles[i].Approach, 5f, Engine.DeltaTime * 16f);
            }
        }
        // Once every point has faded out, the burst is done.
        if (Array.TrueForAll(particles, p => p.Percent >= 1f))
        {
            RemoveSelf();
        }
    }

    public override void Render()
    {
        for (int i = 0; i < particles.Length; i++)
        {
            Draw.Point(particles[i].Position, particles[i].Color * particles[i].Alpha);
        }
    }
}
