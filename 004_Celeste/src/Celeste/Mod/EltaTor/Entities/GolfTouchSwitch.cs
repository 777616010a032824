/*
 * Touch switch recoloured and driven by the golf ball instead of the player: it adds the ball
 * collider and removes the PlayerCollider the base switch added.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

[CustomEntity("EltaTor/GolfTouchSwitch"), Tracked(false)]
public class GolfTouchSwitch : TouchSwitch
{
    public GolfTouchSwitch(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Add(new GolfBallTouchSwitchCollider());
        Remove(Get<PlayerCollider>());
        inactiveColor = Calc.HexToColor("5fe478");
        finishColor = Calc.HexToColor("f141df");
        activeColor = Color.White;
    }
}
