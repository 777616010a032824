/*
 * Screen-space golf overlay that reads the tracked GolfBall on every Render. It shows the stroke
 * count outside four named rooms. Once the ball's out-of-bounds timer goes negative it shows a
 * "FORE!" banner with its image. When the hole is complete outside the tutorial, it shows a rating
 * from strokes against the GolfHoleController's par. Positions are given in 320×180 game pixels
 * and multiplied by 6 to reach HUD pixels.
 */
using System;
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.EltaTor.Entities;

public class GolfHUD : Entity
{
    private float par;
    private float strokes;

    private string result;

    private Color colour;
    private Color strokeColour;

    private Image texture;

    public GolfHUD()
    {
        Tag = TagsExt.SubHUD;

        texture = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/fore"]);
    }
    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        // Hidden until the out-of-bounds banner appears; (160, 60) * 6 centres it at (960, 360),
        // above the banner at (960, 540).
        Add(texture);
        texture.CenterOrigin();
        texture.Position = new Vector2(160f, 60f) * 6f;
        texture.Visible = false;
    }
    public override void Render()
    {
        // base.Render draws the image first, so all text drawn below lands on top of it.
        base.Render();
        Level level = SceneAs<Level>();
        GolfBall ball = level.Tracker.GetEntity<GolfBall>();

        if (ball == null)
        {
            return;
        }

        strokes = ball.currentStroke;

        if (level.Session.Level != "Tutorial" && level.Session.Level != "HeartRoom" && level.Session.Level != "HUB" && level.Session.Level != "Buffy")
        {
            // (252, 164) * 6 = (1512, 984), on the same row as the par readout the hole controller
            // draws at (24, 984).
            ActiveFont.DrawOutline($"Stroke: {strokes}", new Vector2(252f, 164f) * 6f, Vector2.Zero, new Vector2(1.5f, 1.5f), Color.White, 2.5f, Color.Black);
        }

        if (ball.outOfBoundsTimer < 0f)
        {
            ActiveFont.DrawOutline("FORE!", new Vector2(320f, 180f) / 2f * 6f, new Vector2(0.5f, 0.5f), new Vector2(2f, 2f), Color.Orange, 4f, Color.Red);
            texture.Visible = true;
        }

        if (ball.holeComplete && level.Session.Level != "Tutorial")
        {
            GolfHoleController controller = level.Tracker.GetEntity<GolfHoleController>();

            par = controller.par;

            // A one-stroke finish takes priority over the par table, so par 3 in one shows "Hole
            // in One!!!" rather than "Eagle!".
            if (strokes == 1f)
            {
                result = "Hole in One!!!";
                colour = Color.Yellow;
                strokeColour = Color.Orange;
            }
            else
            {
                // Rated by strokes minus par: 5 strokes on par 4 gives 1, a Bogey; any difference
                // outside -4 to 3 falls to "Hole Complete".
                switch (strokes - par)
                {
                    case -4:
                        result = "Condor!";
                        colour = Color.SkyBlue;
                        strokeColour = Color.SlateBlue;
                        break;
                    case -3:
                        result = "Albatross!";
                        colour = Color.SkyBlue;
                        strokeColour = Color.SlateBlue;
                        break;
                    case -2:
                        result = "Eagle!";
                        colour = Color.SkyBlue;
                        strokeColour = Color.SlateBlue;
                        break;
                    case -1:
                        result = "Birdie!";
                        colour = Color.SkyBlue;
                        strokeColour = Color.SlateBlue;
                        break;
                    case 0:
                        result = "Par";
                        colour = Color.LightGreen;
                        strokeColour = Color.ForestGreen;
                        break;
                    case 1:
                        result = "Bogey";
                        colour = Color.LightPink;
                        strokeColour = Color.Maroon;
                        break;
                    case 2:
                        result = "Double Bogey";
                        colour = Color.LightPink;
                        strokeColour = Color.Maroon;
                        break;
                    case 3:
                        result = "Triple Bogey";
                        colour = Color.LightPink;
                        strokeColour = Color.Maroon;
                        break;
                    default:
                        result = "Hole Complete";
                        colour = Color.DarkGray;
                        strokeColour = Color.DarkSlateGray;
                        break;
                }
            }
            // Centred at (960, 540), the same spot as the FORE! banner, at a smaller scale.
            ActiveFont.DrawOutline(result, new Vector2(320f, 180f) / 2f * 6f, new Vector2(0.5f, 0.5f), new Vector2(1.5f, 1.5f), colour, 3f, strokeColour);
        }
    }
}
