/*
 * Per-room hole settings read from map data: par, hole and course numbers, the next hole's name
 * and a final-hole flag. They are public and the entity is tracked, so other entities such as
 * GolfHUD can look them up. It also draws "Par: N" at HUD position (24, 984).
 */
using System;
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

[CustomEntity("EltaTor/GolfHoleController")]
[Tracked(false)]
public class GolfHoleController : Entity
{
    public int par;
    public int holeNumber;
    public int courseNumber;
    public string nextHole;
    public bool isFinal;

    public GolfHoleController(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Tag = TagsExt.SubHUD;
        par = data.Int("Par");
        holeNumber = data.Int("HoleNumber");
        courseNumber = data.Int("CourseNumber");
        nextHole = data.Attr("NextHole");
        isFinal = data.Bool("FinalHole");
    }
    public override void Render()
    {
        ActiveFont.DrawOutline("Par: " + Convert.ToString(par), new Vector2(4f, 164f) * 6f, Vector2.Zero, new Vector2(1.5f, 1.5f), Color.White, 2.5f, Color.Black);
    }
}
