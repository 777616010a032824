/*
 * A map trigger that carries a ball colour and a random-colour flag; a missing Colour attribute
 * gives default(Color), with all channels zero.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.EltaTor.Triggers;

[CustomEntity("EltaTor/GolfBallColourTrigger")]
[Tracked(false)]
public class GolfBallColourTrigger : Trigger
{
    public Color ballColour;
    public bool isRandomColour;
    
    public GolfBallColourTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        ballColour = data.HexColor("Colour", default(Color));
        isRandomColour = data.Bool("Random");
    }

}
