/*
 * Spring component: Check passes the owning Spring to the ball's OnSpring while the ball overlaps
 * it.
 */
using Celeste;
using Monocle;

namespace Celeste.Mod.EltaTor.Entities;

[Tracked(false)]
public class GolfBallSpringCollider : Component
{
    public GolfBallSpringCollider() : base(false, false)
	{
	}
    public void Check(GolfBall ball)
    {
        if (ball.CollideCheck(Entity))
        {
            ball.OnSpring((Spring)Entity);
        }
    }
}
