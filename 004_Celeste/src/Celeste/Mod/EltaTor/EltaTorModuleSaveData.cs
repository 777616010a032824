/*
 * Per-save golf data: three course best scores, each starting at 99, and a ball colour starting
 * white.
 */
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor;

public class EltaTorModuleSaveData : EverestModuleSaveData
{

    // scores
    public int CourseOneBestScore {get; set; } = 99;
    public int CourseTwoBestScore {get; set; } = 99;
    public int CourseThreeBestScore {get; set; } = 99;

    // golfball skins
    public Color ballColour {get; set; } = new Color(255,255,255);

}
