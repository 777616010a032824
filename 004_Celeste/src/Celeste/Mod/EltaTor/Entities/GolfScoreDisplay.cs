/*
 * Course scorecard drawn on the HUD at a map-placed spot. On Awake it uses course number 1–3 to
 * choose the session's per-hole score dictionary, the saved best total and a session flag name,
 * then sums the entries. When nine holes are recorded, it marks the course complete and sets that
 * flag for a negative total unless in best-only mode. It also stores a lower total as the new
 * best. Render shows either just the personal best or every hole with its score plus the total,
 * mapping world position to HUD pixels as (Position - floored camera) * 6.
 */
using System;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

[CustomEntity("EltaTor/GolfScoreDisplay")]
[Tracked(false)]
public class GolfScoreDisplay : Entity
{
    /// <summary>
    /// Row index advanced for each drawn hole during Render and reset to 0 afterwards, so every
    /// frame starts again at the top row.
    /// </summary>
    private int rowPaddingCount;
    private int totalScore;
    private int bestScore;
    private int holeCount;
    private int courseNumber;
    private Dictionary<int, int> courseScores;
    /// <summary>
    /// Vertical spacing between rows in world pixels, which becomes 60 HUD pixels after the * 6
    /// scaling.
    /// </summary>
    private int rowPadding = 10;
    private float scale = 1f;

    private string berryFlag;

    private bool bestScoreOnly;

    public GolfScoreDisplay(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Tag = TagsExt.SubHUD;
        courseNumber = data.Int("CourseNumber");
        bestScoreOnly = data.Bool("DisplayBestScoreOnly");
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        Level level = SceneAs<Level>();

        totalScore = 0;
        holeCount = 0;
        switch (courseNumber)
        {
            case 1:
                courseScores = EltaTorModule.Session.CourseOneScores;
                bestScore = EltaTorModule.SaveData.CourseOneBestScore;
                berryFlag = "Alnetix_Course1UnderPar";
                break;
            case 2:
                courseScores = EltaTorModule.Session.CourseTwoScores;
                bestScore = EltaTorModule.SaveData.CourseTwoBestScore;
                berryFlag = "Alnetix_Course2UnderPar";
                break;
            case 3:
                courseScores = EltaTorModule.Session.CourseThreeScores;
                bestScore = EltaTorModule.SaveData.CourseThreeBestScore;
                berryFlag = "Alnetix_Course3UnderPar";
                break;
        }

        foreach (var (_, score) in courseScores)
        {
            totalScore += score;
            holeCount++;
        }

        // Completion is recorded only when exactly nine holes are in the dictionary; fewer entries
        // just produce a partial card.
        if (holeCount == 9)
        {
            switch (courseNumber)
            {
                case 1:
                    level.Session.SetFlag("Alnetix_Course1Complete", true);
                    break;
                case 2:
                    level.Session.SetFlag("Alnetix_Course2Complete", true);
                    break;
                case 3:
                    level.Session.SetFlag("Alnetix_Course3Complete", true);
                    break;
            }
            if (totalScore < 0 && !level.Session.GetFlag(berryFlag) && !bestScoreOnly)
            {
                level.Session.SetFlag(berryFlag, true);
            }

            // Lower is better: a total of -3 against a stored best of -1 replaces it in both the
            // save data and the local copy used by Render.
            if (totalScore < bestScore)
            {
                switch (courseNumber)
                {
                    case 1:
                        EltaTorModule.SaveData.CourseOneBestScore = totalScore;
                        break;
                    case 2:
                        EltaTorModule.SaveData.CourseTwoBestScore = totalScore;
                        break;
                    case 3:
                        EltaTorModule.SaveData.CourseThreeBestScore = totalScore;
                        break;
                }
                bestScore = totalScore;
            }
        }
    }

    public override void Render()
    {
        base.Render();
        Level level = SceneAs<Level>();

        if (bestScoreOnly)
        {
            if (bestScore == 99)
            {
                return;
            }

            ActiveFont.DrawOutline("Personal Best:", (Position - Calc.Floor(level.Camera.Position)) * 6f, new Vector2(.5f, 0f), new Vector2(scale), Color.White, 2f, Color.Black);
            // Non-negative values get an explicit plus sign, since negatives already carry a
            // minus; positive is pink, negative green and zero white.
            ActiveFont.DrawOutline(Math.Sign(bestScore) >= 0 ? $"+{bestScore}" : $"{bestScore}", (Position - Calc.Floor(level.Camera.Position) + new Vector2(0, rowPadding)) * 6f, new Vector2(.5f, 0f), new Vector2(scale), Math.Sign(bestScore) > 0 ? Color.LightPink : Math.Sign(bestScore) < 0 ? Color.LightGreen : Color.White, 2f, Color.Black);
        }
        else
        {
            foreach (var (hole, score) in courseScores)
            {
                // Hole labels are left-aligned at x offset 0 and scores centred at x offset 40;
                // with three holes the rows sit at y 0, 10 and 20 and the total at 30.
                ActiveFont.DrawOutline($"Hole {hole} ", (Position - Calc.Floor(level.Camera.Position) + new Vector2(0f, rowPadding * rowPaddingCount)) * 6f, Vector2.Zero, new Vector2(scale), Color.White, 2f, Color.Black);
                ActiveFont.DrawOutline(Math.Sign(score) >= 0 ? $"+{score}" : $"{score}", (Position - Calc.Floor(level.Camera.Position) + new Vector2(40, rowPadding * rowPaddingCount)) * 6f, new Vector2(.5f, 0f), new Vector2(scale), Math.Sign(score) > 0 ? Color.LightPink : Math.Sign(score) < 0 ? Color.LightGreen : Color.White, 2f, Color.Black);
                rowPaddingCount++;
            }
            ActiveFont.DrawOutline("Total Score: ", (Position - Calc.Floor(level.Camera.Position) + new Vector2(10, rowPadding * rowPaddingCount)) * 6f, new Vector2(.5f, 0f), new Vector2(scale), Color.White, 2f, Color.Black);
            ActiveFont.DrawOutline(Math.Sign(totalScore) >= 0 ? $"+{totalScore}" : $"{totalScore}", (Position - Calc.Floor(level.Camera.Position) + new Vector2(40, rowPadding * rowPaddingCount)) * 6f, new Vector2(.5f, 0f), new Vector2(scale), Math.Sign(totalScore) > 0 ? Color.LightPink : Math.Sign(totalScore) < 0 ? Color.LightGreen : Color.White, 2f, Color.Black);

            rowPaddingCount = 0;
        }
    }
}
