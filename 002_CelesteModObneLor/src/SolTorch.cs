/*
 * A torch that stays dark until it is lit, either at once in Awake when sol_activated is already
 * set or after a delay through ActivateWithDistance. LightOn starts the flame loop sound,
 * animation, light and bloom; Update then flickers the light radius at random intervals.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.ObneLor;

[CustomEntity("ObneLor/SolTorch")]
[Tracked(false)]
public class SolTorch : Entity
{
    private Sprite sprite;
    private SoundSource sound;
    public VertexLight light;
    public bool lit = false;
    public float interval = 0.2f;

    public SolTorch(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Depth = 914;

        Add(sprite = new Sprite(GFX.Game, "objects/BreezeContest2024/calsanor/SolTorch/torch"));

        sprite.AddLoop("idle", "", 0f, 0);
        // Idle is the single frame 0, while lit loops frames 1–6; each frame change rerolls the
        // delay to 0.06–0.1 s, so the flame flickers unevenly.
        sprite.AddLoop("lit", "", 0.08f, 1, 2, 3, 4, 5, 6);
        sprite.OnFrameChange += delegate (string path)
        {
            sprite.animations[path].Delay = Calc.Range(Calc.Random, 0.06f, 0.1f);
        };

        sprite.Play("idle");
        // The entity position marks the point 32 px right and 64 px down from the frame's top-left
        // corner.
        sprite.Origin = new Vector2(32, 64);

        Add(sound = new SoundSource());
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        if ((scene as Level).Session.GetFlag("sol_activated"))
        {
            LightOn();
        }
    }

    public override void DebugRender(Camera camera)
    {
        base.DebugRender(camera);

        Draw.HollowRect(Position - Vector2.One * 2, 4, 4, Color.Purple);
    }

    public IEnumerator ActivateWithDistance(float distance)
    {
        // Waits the given number of seconds before lighting.
        yield return distance;

        Audio.Play("event:/modded/sunset_breeze/torch_lit", Center);

        LightOn();
    }

    public override void Update()
    {
        base.Update();

        // The light stays null until LightOn, so unlit torches skip this. Each tick picks an end
        // radius of 44–52 and a next interval of 0.05–0.25 s.
        if (Scene.OnInterval(interval) && light != null)
        {
            light.endRadius = Calc.Range(Calc.Random, 44, 52);
            light.HandleGraphicsReset();

            interval = Calc.Range(Calc.Random, 0.05f, 0.25f);
        }
    }

    public void LightOn()
    {
        // Repeated calls do nothing, so one loop sound, light and bloom point are added at most.
        if (lit)
            return;

        sound.Play("event:/modded/sunset_breeze/torch_loop");
        lit = true;

        sprite.Play("lit");
        // A random start frame keeps neighbouring torches out of sync.
        sprite.SetAnimationFrame(Calc.Random.Next(sprite.CurrentAnimationTotalFrames));

        Add(light = new VertexLight(Color.Goldenrod, 1, 12, 48));
        Add(new BloomPoint(0.6f, 16));
    }
}
