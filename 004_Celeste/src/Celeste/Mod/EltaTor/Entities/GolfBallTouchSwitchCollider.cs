/*
 * Touch-switch component: Check passes the owning TouchSwitch to the ball's OnTouchSwitch while
 * the ball overlaps that entity.
 */
using Celeste;
using Monocle;

namespace Celeste.Mod.EltaTor.Entities;

[Tracked(false)]
public class GolfBallTouchSwitchCollider : Component
{
    public GolfBallTouchSwitchCollider() : base(false, false)
	{
	}
    public void Check(GolfBall ball)
    {
        if (ball.CollideCheck(Entity))
        {
            ball.OnTouchSwitch((TouchSwitch)Entity);
        }
    }
}
