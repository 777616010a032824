/*
 * SubHUD entity that tracks the GolfBall in screen space each update: for example, ball (100, 50)
 * with camera (80, 40) gives (18.5, 8.5) * 6 = (111, 51).
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

public class GolfUIArrow : Entity
{
    public GolfUIArrow()
    {
        AddTag(TagsExt.SubHUD);
    }
    public override void Update()
    {
        base.Update();

        Level level = Scene as Level;

        GolfBall ball = level.Tracker.GetEntity<GolfBall>();

        if (ball == null)
        {
            return;
        }

        Vector2 cameraOffset = Calc.Floor(level.Camera.Position);
        Position = (ball.Position - cameraOffset + new Vector2(-1.5f, -1.5f)) * 6f;
    }
}
