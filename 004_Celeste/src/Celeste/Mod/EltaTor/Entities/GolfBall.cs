/*
 * A golf ball actor that the player walks up to and strikes, which then runs its own bouncing,
 * rolling and hazard physics every frame. Talking to a resting ball runs PopUpRoutine, which holds
 * the player in a dummy state and attaches the power bar and aim arrow. Update then reads Dash and
 * vertical input to charge the bar and turn the arrow, and either Finished turns bar width and
 * angle into hSpeed and vSpeed or Cancelled drops the shot, both through ResetUI. Update also
 * handles water, bunkers, springs, switches, hearts, colour triggers and level bounds. Staying in
 * a hole trigger calls HoleComplete, which records strokes against par and moves the player to the
 * next room.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.EltaTor.Triggers;
using Celeste.Mod.CollabUtils2.Entities;
using Celeste.Mod.EltaTor.Entities;
using Monocle;
using System.Collections;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace Celeste.Mod.EltaTor.Entities;

/// <summary>
/// Loaded from map data under the EltaTor/GolfBall name and registered with the tracker so other
/// entities can look it up by type.
/// </summary>
[CustomEntity("EltaTor/GolfBall"), Tracked(false)]

public class GolfBall : Actor {
    private TalkComponent talkIndicator;
    private Sprite sprite;
    private Image golfUI_main;
    private Image golfUI_back;
    private Image golfUI_bar;
    private Image arrow;
    private Image offTopArrow;
    private Entity golfUIEntity;
    private Entity golfUIArrowEntity;
    private Entity golfHUDEntity;
    private Entity sandParticles;
    public SoundSource windUpSfx;
    /// <summary>
    /// Player X coordinate the player is snapped to while lining up a shot, chosen in PopUpRoutine
    /// from the hit side.
    /// </summary>
    private float swingPosition;
    /// <summary>
    /// basePower and powerFloor shape the launch-speed curve in Finished; radius is the aim arrow's
    /// distance in pixels from the UI origin; barSpeed is the bar width change per frame while
    /// charging.
    /// </summary>
    private float basePower = 120f;
    private float powerFloor = 50f;
    private float radius = 144f;
    private float barSpeed = 0.4f;
    /// <summary>
    /// Set to 0.3 s when a swing starts; charging begins only once it reaches zero, and Jump
    /// cancels only once it is below 0.2.
    /// </summary>
    private float golfCooldownTimer = 0f;
    private bool golfing;
    /// <summary>
    /// True while the bar grows; it flips to false once the bar passes 43 and is only reset in
    /// PopUpRoutine, so an overheld charge shrinks until it goes negative and the swing cancels.
    /// </summary>
    private bool powerIncreasing;
    private bool dead;
    /// <summary>
    /// holeTimerState is true while the ball sits in a hole trigger; holeComplete blocks any
    /// further scoring by this ball.
    /// </summary>
    private bool holeTimerState;
    public bool holeComplete;
    private bool inWater;
    private bool switchesFinished;
    private bool inBunker;
    /// <summary>
    /// Set by a spring so horizontal drag aims for a drift of 10 in the current direction instead
    /// of stopping; cleared by any wall hit or by landing on a platform.
    /// </summary>
    private bool justHitSpring;
    private bool soundPlaying;
    /// <summary>
    /// +1 when the ball is to the player's right, -1 otherwise; picks the aim range and the stance.
    /// </summary>
    private int hitDirection;
    /// <summary>
    /// Shots taken on this hole, incremented in Finished and compared with par when the hole is
    /// done.
    /// </summary>
    public int currentStroke;
    /// <summary>
    /// Velocities in pixels per second with positive Y pointing down, integrated in Update.
    /// </summary>
    private float vSpeed;
    private float hSpeed;
    /// <summary>
    /// Multipliers refreshed every Update: 0.5 in water and 0.8 in a bunker, 1 otherwise; both stay
    /// zero until the first Update runs.
    /// </summary>
    private float waterSpeedMod;
    private float bunkerSpeedMod;
    private float power;
    public float modifiedPower;
    /// <summary>
    /// Aim angle in radians in screen space, where -π/2 points straight up.
    /// </summary>
    public float angle;
    /// <summary>
    /// Seconds spent continuously in a hole trigger; leaving the trigger resets it.
    /// </summary>
    private float holeTimer;
    /// <summary>
    /// Held at 0.1 while the ball moves and counted down once it stops; the talk prompt appears
    /// only at zero.
    /// </summary>
    private float restingTimer;
    /// <summary>
    /// Seconds left before a ball outside the level bounds is destroyed; refilled to 2 whenever the
    /// ball is inside.
    /// </summary>
    public float outOfBoundsTimer;
    /// <summary>
    /// Session flag cleared on Awake and set once all touch switches of a group are finished.
    /// </summary>
    private string flag;
    /// <summary>
    /// Room the player is sent to after the hole; HeartRoom when the controller marks the hole as
    /// final.
    /// </summary>
    public string nextHole;
    private Vector2 arrowOffset;
    public Collision onCollideV;
    public Collision onCollideH;
    /// <summary>
    /// Mini hearts collected at Awake; a ball touching one breaks it as if the player had.
    /// </summary>
    List<MiniHeart> CU2Hearts;
    /// <summary>
    /// Per-course table from hole number to strokes relative to par, picked in SpotlightRoutine.
    /// </summary>
    Dictionary<int, int> courseScores;
    Color ballColour;
    /// <summary>
    /// Palette drawn from when a colour trigger or PaintBall asks for a random colour.
    /// </summary>
    public static Color[] ballColours = {
        Color.Aqua,
        Color.Black,
        Color.Chartreuse,
        Color.Coral,
        Color.CornflowerBlue,
        Color.Crimson,
        Color.Gold,
        Color.HotPink,
        Color.Lavender,
        Color.LightGreen,
        Color.LightPink,
        Color.LightSalmon,
        Color.MediumPurple,
        Color.MediumSpringGreen,
        Color.Orange,
        Color.Plum,
        Calc.HexToColor("ff3c46"),
        Calc.HexToColor("32ff46"),
        Calc.HexToColor("55afff")
    };

    /// <summary>
    /// Builds the sprite, hitbox and every UI image once; each swing reattaches the same images to
    /// the UI entities instead of recreating them. The 5 by 5 hitbox spans X-4 to X+1 and Y-4 to
    /// Y+1, so the ball's bottom edge lies one pixel below Position.Y.
    /// </summary>
    public GolfBall(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Add(sprite = GFX.SpriteBank.Create("Alnetix_GolfBall"));
        Depth = -100;
        Collider = new Hitbox(5f, 5f, -4f, -4f);
        golfUI_back = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/PowerUI_back"]);
        golfUI_bar = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/PowerUI_bar"]);
        arrow = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/PowerUI_arrow"]);
        offTopArrow = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/offScreenArrow"]);
        golfUIEntity = new GolfUI();
        golfUIArrowEntity = new GolfUIArrow();
        golfHUDEntity = new GolfHUD();
        flag = "Alnetix_GolfTouchSwitch";
        Add(windUpSfx = new SoundSource());
        currentStroke = 0;
        // The colour lives in save data, so it carries over between sessions; it is applied to the
        // sprite in Added.
        ballColour = EltaTorModule.SaveData.ballColour;
    }
    public override void Added(Scene scene) {
        // The talk zone sits at the ball's base and the player need not face it; Update hides and
        // disables it whenever the ball is moving.
        Add(talkIndicator = new TalkComponent(new Rectangle(-9, -4, 15, 4), new Vector2(-1.5f, -8f), OnEnter));
        talkIndicator.Enabled = true;
        talkIndicator.Visible = true;
        talkIndicator.PlayerMustBeFacing = false;
        base.Added(scene);
        sprite.Color = ballColour;
    }
    /// <summary>
    /// Clears the switch flag so each load starts with the switches unsolved, adds the HUD, and
    /// picks the power bar frame by course: courses 2 and 3 get their own art, while any other
    /// number or a missing controller falls back to the first.
    /// </summary>
    public override void Awake(Scene scene) {
        base.Awake(scene);
        Level level = SceneAs<Level>();
        GolfHoleController gc = level.Tracker.GetEntity<GolfHoleController>();
        level.Session.SetFlag(flag, false);
        Scene.Add(golfHUDEntity);
        CU2Hearts = Scene.Entities.FindAll<MiniHeart>();
        if (gc != null) {
            switch (gc.courseNumber) {
                case 1:
                    golfUI_main = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/PowerUI_mainA"]);
                    break;
                case 2:
                    golfUI_main = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/PowerUI_mainB"]);
                    break;
                case 3:
                    golfUI_main = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/PowerUI_mainC"]);
                    break;
                default:
                    golfUI_main = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/PowerUI_mainA"]);
                    break;
            }
        } else {
            golfUI_main = new Image(GFX.Game["objects/Golf/BreezeContest2024/Alnetix/PowerUI_mainA"]);
        }
    }
        
    private void OnEnter(Player player) {
        Add(new Coroutine(PopUpRoutine(player)));
    }
    private IEnumerator PopUpRoutine(Player player) {
        Level level = SceneAs<Level>();
        player.StateMachine.State = Player.StDummy;
        player.DummyAutoAnimate = false;
        // The player's side sets the hit direction: a player left of the ball gives +1 and a shot
        // to the right, and an exact tie counts as -1.
        if (Math.Sign(Position.X - player.Position.X) == 0) {
            hitDirection = -1;
        } else
        hitDirection = Math.Sign(Position.X - player.Position.X);
        // Snaps the player beside the ball: for a ball at X=100 hit rightward the player stands at
        // 96, hit leftward at 101.
        if (hitDirection < 0) {
            swingPosition = Position.X + 1f;
        } else {
            swingPosition = Position.X - 4f;
        }
        arrowOffset = new Vector2(hitDirection * 7 * 6, -18f);
        player.Position.X = swingPosition;
        player.Speed = new Vector2(0f, 0f);
        player.Facing = (Facings)hitDirection;
        Audio.Play("event:/ui/game/textbox_madeline_in");
        player.Sprite.Play("golf_lift", false, false);
        Scene.Add(golfUIEntity);
        Scene.Add(golfUIArrowEntity);
        golfUIEntity.Add(golfUI_back);
        golfUIEntity.Add(golfUI_bar);
        golfUIEntity.Add(golfUI_main);
        // The bar goes below the player when they are within 56 px of the room's top and above
        // them otherwise. Near a side edge the offset slides it inward: with the player 10 px from
        // the left edge the offset is 22 and the back panel sits at -10 instead of -32, while near
        // the right edge the clamp stops it at -48.
        if (player.Position.Y < level.Bounds.Top + 56) {
            float offset;
            if (player.Position.X < level.Bounds.Left + 32)
                offset = level.Bounds.Left + 32 - player.Position.X;
            else if (player.Position.X > level.Bounds.Right - 32)
                offset = level.Bounds.Right - 32 - player.Position.X;
            else
                offset = 0f;
            golfUI_back.Position = new Vector2(Calc.Clamp(offset - 32, -48f, -8f), 8f);
            golfUI_bar.Position = new Vector2(Calc.Clamp(offset - 22, -38, 2f), 13f);
            golfUI_main.Position = new Vector2(Calc.Clamp(offset - 32f, -48f, -8f), 8f);
        } else {
            float offset;
            if (player.Position.X < level.Bounds.Left + 32)
                offset = level.Bounds.Left + 32 - player.Position.X;
            else if (player.Position.X > level.Bounds.Right - 32)
                offset = level.Bounds.Right - 32 - player.Position.X;
            else
                offset = 0f;
            golfUI_back.Position = new Vector2(Calc.Clamp(offset - 32, -48f, -8f), -56f);
            golfUI_bar.Position = new Vector2(Calc.Clamp(offset - 22, -38, 2f), -51f);
            golfUI_main.Position = new Vector2(Calc.Clamp(offset - 32f, -48f, -8f), -56f);
        }
        // The arrow starts 45 degrees above horizontal toward the hit side, placed radius pixels
        // from the UI origin along the angle and rotated to match; at -π/4 that is about (102,
        // -102).
        golfUIArrowEntity.Add(arrow);
        arrow.CenterOrigin();
        if (hitDirection > 0) {
            angle = -MathF.PI / 4f;
            arrow.Position = Calc.AngleToVector(angle, radius);
        } else {
            angle = -3 * MathF.PI / 4f;
            arrow.Position = Calc.AngleToVector(angle, radius);
        }
        arrow.Rotation = angle;
        // The off-screen arrow is attached to the ball itself so Update can move it to the top
        // edge while the ball is above the room.
        Add(offTopArrow);
        offTopArrow.CenterOrigin();
        offTopArrow.Position.X = -1;
        // Swing state is set last; from the next frame Update reads aiming and charging input, and
        // charging waits until the 0.3 s cooldown has run out.
        golfCooldownTimer = 0.3f;
        golfing = true;
        powerIncreasing = true;
        yield return 0f;
    }

        /// <summary>
        /// Called from Update when Dash is released after the bar has started growing.
        /// </summary>
        public void Finished() {
        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
        if (player == null)
            return;
        // Briefly blocks dashing right after the shot.
        player.dashCooldownTimer = 0.1f;
        player.Sprite.Play("golf_swing", false, false);

        // Bar width maps to power p in roughly 0 to 1. The curve -p²+2p·basePower+powerFloor gives
        // 289 at width 43 and about 58 at the first step of width 1.4; in a bunker it is
        // multiplied by 0.8, so a full shot from sand launches at 231.2.
        power = golfUI_bar.Scale.X / 43f;
        modifiedPower = (-1f * power * power + 2f * power * basePower + powerFloor) * bunkerSpeedMod;

        // Splits the launch speed along the aim angle; at -π/4 and 289 each part is about 204, the
        // vertical part negative, meaning upward.
        vSpeed = Calc.AngleToVector(angle, modifiedPower).Y;
        hSpeed = Calc.AngleToVector(angle, modifiedPower).X;

        Audio.Play("event:/Golf/BreezeContest2024_Alnetix_GolfHit");
        // A shot from a bunker also spawns sand particles at the ball.
        if (inBunker) {
            Scene.Add(sandParticles = new SandRenderer(Position));
            Audio.Play("event:/Golf/BreezeContest2024_Alnetix_SandCollide");
        }
        currentStroke++;
        ResetUI();
        // Control returns when the swing animation ends; this assignment replaces any earlier
        // last-frame handler on the player sprite.
        player.Sprite.OnLastFrame = (animationID) => {
            if (animationID == "golf_swing") {
                player.DummyAutoAnimate = true;
                player.StateMachine.State = Player.StNormal;
            }
        };
    }

    /// <summary>
    /// Drops the swing without a hit and returns the player to normal movement unless they are
    /// already dashing, so a dash that caused the cancel goes on.
    /// </summary>
    public void Cancelled() {
        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
        if (player.StateMachine.State != Player.StDash) {
            player.StateMachine.State = Player.StNormal;
        }
        player.DummyAutoAnimate = true;
        ResetUI();
    }

    /// <summary>
    /// Shared by Finished and Cancelled: it stops Update's swing handling and removes the UI
    /// entities, leaving the images attached to them for the next swing.
    /// </summary>
    public void ResetUI() {
        golfing = false;
        golfUI_bar.Scale.X = 1f;
        golfUIEntity.RemoveSelf();
        golfUIArrowEntity.RemoveSelf();
    }

    /// <summary>
    /// Runs once per ball, because holeComplete is set here and checked first. In the room named
    /// Tutorial it only celebrates and the player stays free; elsewhere a hole in one adds
    /// confetti, and SpotlightRoutine takes the player to the next hole.
    /// </summary>
    public void HoleComplete() {
        Level level = SceneAs<Level>();
        Player player = level.Tracker.GetEntity<Player>();
        if (!holeComplete && player != null) {
            holeTimerState = false;
            if (level.Session.Level == "Tutorial") {
                Scene.Add(new SummitCheckpoint.ConfettiRenderer(Position));
                Audio.Play("event:/new_content/game/10_farewell/pico8_flag");
                Audio.Play("event:/game/07_summit/checkpoint_confetti", Position);
                holeComplete = true;
            } else {
                if (currentStroke == 1) {
                    Scene.Add(new SummitCheckpoint.ConfettiRenderer(Position));
                    Audio.Play("event:/game/07_summit/checkpoint_confetti", Position);
                }
                Audio.Play("event:/new_content/game/10_farewell/pico8_flag");
                Audio.Play("event:/Golf/BreezeContest2024_Alnetix_GolfClap");
                Add(new Coroutine(SpotlightRoutine(player)));
                holeComplete = true;
            }
        }
    }
    /// <summary>
    /// Holds the player in a pickup pose for 1.5 s, records the score, closes a spotlight wipe on
    /// the player and then starts Teleport.
    /// </summary>
    private IEnumerator SpotlightRoutine(Player player) {
        if (player == null) {
            yield break;
        }
        player.StateMachine.State = Player.StDummy;
        player.DummyAutoAnimate = false;
        player.Sprite.Play("pickUp", false, false);
        yield return 1.5f;
        Level level = SceneAs<Level>();
        Player entity = level.Tracker.GetEntity<Player>();
        GolfHoleController controller = level.Tracker.GetEntity<GolfHoleController>();
        // Courses 1 to 3 pick their score table, and course 4 records nothing.
        switch (controller.courseNumber) {
            case 1:
                courseScores = EltaTorModule.Session.CourseOneScores;
                break;
            case 2:
                courseScores = EltaTorModule.Session.CourseTwoScores;
                break;
            case 3:
                courseScores = EltaTorModule.Session.CourseThreeScores;
                break;
        }

        // Any earlier score for this hole is replaced, so a replay stores the latest result: 4
        // strokes on a par 3 stores 1.
        if (controller.courseNumber != 4) {
            if (courseScores.ContainsKey(controller.holeNumber)) {
                courseScores.Remove(controller.holeNumber);
            }
            courseScores.Add(controller.holeNumber, currentStroke - controller.par);
        }
        if (controller.isFinal) {
            nextHole = "HeartRoom";
        } else {
            nextHole = controller.nextHole;
        }

        if (entity != null) {
            // Centres the wipe on the player in camera space, 8 px above their feet.
            SpotlightWipe.FocusPoint = entity.Position - level.Camera.Position - new Vector2(0f, 8f);
        }
        yield return new SpotlightWipe(level, false);
        Add(new Coroutine(Teleport(player)));
    }
    /// <summary>
    /// After another 1.7 s, rooms are swapped at the end of the frame so the level does not change
    /// mid-update. Strawberries following the player are stored before the old player is removed
    /// and restored onto the player spawned in the new room.
    /// </summary>
    private IEnumerator Teleport(Player player) {
        yield return 1.7f;
        Level level = SceneAs<Level>();
        level.OnEndOfFrame += delegate {
            Leader.StoreStrawberries(player.Leader);
            level.Remove(player);
            level.UnloadLevel();
            level.Session.Level = nextHole;
            level.Session.RespawnPoint = level.GetSpawnPoint(new Vector2(0f, 0f));
            level.LoadLevel(Player.IntroTypes.None);
            Audio.SetMusicParam("fade", 1f);
            Leader.RestoreStrawberries(level.Tracker.GetEntity<Player>().Leader);
        };
    }
    /// <summary>
    /// A vertical hit under 1 px/s stops the ball, and anything faster bounces back at 60 percent:
    /// a landing at 100 rebounds at -60 and dies out over a few bounces. Resting on a platform ends
    /// the spring drift.
    /// </summary>
    public void OnCollideV(CollisionData data) {
        if (CollideCheck<Platform>(Position + Vector2.UnitY)) {
            justHitSpring = false;
        }
        if (Math.Abs(vSpeed) < 1f) {
            vSpeed = 0f;
        } else {
            Audio.Play("event:/game/general/bird_land_dirt");
            vSpeed *= -0.6f;
        }
        // Hitting a surface while overlapping water destroys the ball.
        if (CollideCheck<Water>()) {
            Die();
        }
    }

    /// <summary>
    /// Horizontal hits use the same 60 percent rebound and 1 px/s stop threshold, and any wall ends
    /// the spring drift.
    /// </summary>
    public void OnCollideH(CollisionData data) {
        justHitSpring = false;
        if (Math.Abs(hSpeed) < 1f) {
            hSpeed = 0f;
        } else {
            Audio.Play("event:/game/general/bird_land_dirt");
            hSpeed *= -0.6f;
        }
    }

    /// <summary>
    /// Floor springs launch the ball straight up at 200 and keep its horizontal speed; wall springs
    /// send it up at 150 and away from the wall at 150; any other orientation sends it down at 200.
    /// </summary>
    public void OnSpring(Spring spring) {
        justHitSpring = true;
        switch (spring.Orientation) {
            case Spring.Orientations.Floor:
                vSpeed = -200f;
                break;
            case Spring.Orientations.WallLeft:
                vSpeed = -150f;
                hSpeed = 150f;
                break;
            case Spring.Orientations.WallRight:
                vSpeed = -150f;
                hSpeed = -150f;
                break;
            default:
                vSpeed = 200f;
                break;
        }
        spring.BounceAnimate();
    }

    /// <summary>
    /// The session flag is set only once, the first time the switch group reports finished.
    /// </summary>
    public void OnTouchSwitch(TouchSwitch touchSwitch) {
        touchSwitch.TurnOn();
        if (touchSwitch.Switch.Finished && !switchesFinished) {
            (Scene as Level).Session.SetFlag(flag, true);
            switchesFinished = true;
        }
    }

    /// <summary>
    /// When crushed, the ball first tries to slip up to 3 px in each direction and is destroyed
    /// only if that fails.
    /// </summary>
    public override void OnSquish(CollisionData data) {
        if (!TrySquishWiggle(data, 3, 3)) {
            Die();
        }
    }
    /// <summary>
    /// Needs a live player: the ball vanishes, the player dies, and a burst in the saved ball
    /// colour plays centred on the ball.
    /// </summary>
    public void Die() {
        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
        if (player == null)
            return;
        if (!dead) {
            dead = true;
            hSpeed = 0f;
            vSpeed = 0f;
            sprite.Visible = false;
            offTopArrow.Visible = false;
            Audio.Play("event:/ui/main/savefile_delete", Position);
            player.Die(-Vector2.UnitX);
            Add(new DeathEffect(EltaTorModule.SaveData.ballColour, Center - Position));
        }
        dead = false;
    }

    /// <summary>
    /// Moving solids carry the ball only when it has no vertical speed; such a ball also counts as
    /// resting at once, so the talk prompt can appear on a moving platform.
    /// </summary>
    public override bool IsRiding(Solid solid) {
        if (vSpeed == 0f) {
            restingTimer = 0f;
            return base.IsRiding(solid);
        }
        return false;
    }

    /// <summary>
    /// Sets the saved colour from a name ("red", "green", "blue" or "random"; any other name keeps
    /// the current colour), then moves the ball to a fixed position with an upward pop of 100, as
    /// the colour trigger in Update does.
    /// </summary>
    public void PaintBall(string colour) {
        switch (colour) {
            case "red":
                EltaTorModule.SaveData.ballColour = new Color(255, 60, 70);
                break;
            case "green":
                EltaTorModule.SaveData.ballColour = new Color(50, 255, 70);
                break;
            case "blue":
                EltaTorModule.SaveData.ballColour = new Color(85, 175, 255);
                break;
            case "random":
                EltaTorModule.SaveData.ballColour = Calc.Choose(Calc.Random, ballColours);
                break;
        }
        sprite.Color = EltaTorModule.SaveData.ballColour;
        Position = new Vector2(-1203, -202);
        vSpeed = -100;
        hSpeed = 0;
        Audio.Play("event:/ui/main/savefile_delete");
        Audio.Play("event:/Golf/BreezeContest2024_Alnetix_Splash");
        Add(new DeathEffect(EltaTorModule.SaveData.ballColour, Center - Position));
    }
    public override void Update() {
        base.Update();
        Level level = SceneAs<Level>();
        Player player = level.Tracker.GetEntity<Player>();
        if (player == null)
            return;
        // Falling speed approaches 120 at 200 px/s² (100 in water) and settles to 0 on the ground.
        vSpeed = Calc.Approach(vSpeed, (!OnGround(1)) ? 120f : 0f, 200f * waterSpeedMod * Engine.DeltaTime);
        MoveV(vSpeed * Engine.DeltaTime, OnCollideV);
        // Drag is 5 px/s² in the air and 200 on the ground, scaled by water and sand, so 160 in a
        // bunker. After a spring the target is a drift of 10 in the current direction instead of
        // 0.
        hSpeed = Calc.Approach(hSpeed, (!justHitSpring) ? 0f : 10f * Math.Sign(hSpeed), (!OnGround(1) ? 5f : 200f * waterSpeedMod * bunkerSpeedMod) * Engine.DeltaTime);
        MoveH(hSpeed * Engine.DeltaTime, OnCollideH);
        // Ground nudges: with no floor 5 px to one side, the ball is pushed 5 toward that side so
        // it rolls off ledges; with a platform 5 px beside it at its own height, it is pushed 5
        // away. Each nudge applies only while speed in that direction is below 5.
        if (OnGround(1) && hSpeed < 5 && CollideCheck<Platform>(Position + Vector2.UnitY) && !CollideCheck<Platform>(Position + new Vector2(5, 1))) {
            hSpeed += 5;
        }
        if (OnGround(1) && hSpeed > -5 && CollideCheck<Platform>(Position + Vector2.UnitY) && !CollideCheck<Platform>(Position + new Vector2(-5, 1))) {
            hSpeed -= 5;
        }
        if (OnGround(1) && hSpeed > -5 && CollideCheck<Platform>(Position + Vector2.UnitY) && CollideCheck<Platform>(Position + new Vector2(5, 0))) {
            hSpeed -= 5;
        }
        if (OnGround(1) && hSpeed < 5 && CollideCheck<Platform>(Position + Vector2.UnitY) && CollideCheck<Platform>(Position + new Vector2(-5, 0))) {
            hSpeed += 5;
        }
        // A ball wedged between solids on both sides stops moving sideways.
        if (CollideCheck<Solid>(Position + Vector2.UnitX) && CollideCheck<Solid>(Position - Vector2.UnitX)) {
            hSpeed = 0;
        }
        // The ball must stay in a hole trigger for more than 0.7 s in a row; leaving the trigger
        // or finishing resets the timer, so a ball rolling over the cup does not score.
        if (CollideCheck<GolfHoleTrigger>() && !holeComplete) {
            holeTimerState = true;
        } else {
            holeTimerState = false;
            holeTimer = 0;
        }
        if (holeTimerState) {
            holeTimer += Engine.DeltaTime;
        }
        if (holeTimer > 0.7 && CollideCheck<GolfHoleTrigger>()) {
            HoleComplete();
        }
        // After a hole outside the tutorial, the player is kept in the dummy state until the room
        // changes.
        if (holeComplete && level.Session.Level != "Tutorial" && player.StateMachine.State != Player.StDummy) {
            player.StateMachine.State = Player.StDummy;
        }
        // During the swing animation, any jump, dash, horizontal or vertical input, or leaving the
        // ground ends it early and gives control back.
        if (player.Sprite.CurrentAnimationID == "golf_swing") {
            if (!(player.OnGround() && !Input.DashPressed && !Input.Jump && Input.MoveX == 0) || Input.MoveY != 0) {
                Cancelled();
            }
        }
        if (golfing) {
            if (golfCooldownTimer > 0) {
                golfCooldownTimer -= Engine.DeltaTime;
            }
            // The swing is dropped if the bar width has gone negative, if the player leaves the
            // ground, or if their feet are not exactly one pixel below Position.Y, which is the
            // ball's bottom edge; this means the player must stand on the ball's floor.
            if (!(!(golfUI_bar.Scale.X < 0) && player.Position.Y == Position.Y + 1) || !player.OnGround()) {
                Cancelled();
            }
            // Jump cancels only after the first 0.1 s of the swing, once the cooldown has dropped
            // below 0.2.
            if (Input.Jump.Pressed && golfCooldownTimer < 0.2) {
                Cancelled();
            }
            // Releasing Dash fires the shot once the bar has grown past its starting width of 1.
            if (golfUI_bar.Scale.X > 1 && !Input.Dash) {
                Finished();
            }
            // At 0.4 per frame the bar passes 43 after about 106 frames and then shrinks; held
            // about 109 frames more, it goes negative and the check above cancels.
            if (golfUI_bar.Scale.X > 43) {
                powerIncreasing = false;
            }
            if (Input.Dash && golfCooldownTimer <= 0) {
                // The bar tint blends between the two hex colours by fill and reaches the second
                // at width 43.
                golfUI_bar.Color = Color.Lerp(Calc.HexToColor("#f0e15d"), Calc.HexToColor("#f2461f"), golfUI_bar.Scale.X / 43);
                // The wind-up sound starts once per swing; soundPlaying is cleared when the swing
                // ends.
                if (!this.soundPlaying) {
                    this.windUpSfx.Play("event:/Golf/BreezeContest2024_Alnetix_WindUp", null, 0f);
                    this.soundPlaying = true;
                }
                if (powerIncreasing) {
                    golfUI_bar.Scale.X += barSpeed;
                } else {
                    golfUI_bar.Scale.X -= barSpeed;
                }
            }
            // Aiming turns at π/2 rad per second. Hitting right, down input flattens the angle
            // toward 0 and up input raises it toward -π/2; hitting left, the range runs from -π to
            // -π/2, with down moving toward -π. From the starting -π/4 either limit takes 0.5 s.
            if (hitDirection > 0) {
                if (Input.MoveY.Value == 1 && angle < 0) {
                    angle += Engine.DeltaTime * MathF.PI / 2f;
                    arrow.Position = Calc.AngleToVector(angle, radius);
                    arrow.Rotation = angle;
                } else if (Input.MoveY.Value == -1 && angle > -MathF.PI / 2) {
                    angle -= Engine.DeltaTime * MathF.PI / 2f;
                    arrow.Rotation = angle;
                    arrow.Position = Calc.AngleToVector(angle, radius);
                }
            } else {
                if (Input.MoveY.Value == 1 && angle > -MathF.PI) {
                    angle -= Engine.DeltaTime * MathF.PI / 2f;
                    arrow.Position = Calc.AngleToVector(angle, radius);
                    arrow.Rotation = angle;
                } else if (Input.MoveY.Value == -1 && angle < -MathF.PI / 2) {
                    angle += Engine.DeltaTime * MathF.PI / 2f;
                    arrow.Rotation = angle;
                    arrow.Position = Calc.AngleToVector(angle, radius);
                }
            }
        } else {
            // Outside a swing, every frame stops the wind-up sound and keeps the UI reset and
            // removed.
            windUpSfx.Stop();
            soundPlaying = false;
            golfUI_bar.Scale.X = 1f;
            golfUIEntity.RemoveSelf();
            golfUIArrowEntity.RemoveSelf();
        }
        // The talk prompt works only after the ball has been still for 0.1 s, so a moving ball
        // cannot be hit.
        if (vSpeed != 0f || hSpeed != 0f) {
            restingTimer = 0.1f;
        } else {
            restingTimer = Calc.Approach(restingTimer, 0f, Engine.DeltaTime);
        }
        if (restingTimer == 0f) {
            talkIndicator.Enabled = true;
            talkIndicator.Visible = true;
        } else {
            talkIndicator.Enabled = false;
            talkIndicator.Visible = false;
        }
        // Each tracked spring and touch switch collider is given the ball to test against.
        foreach (GolfBallSpringCollider collider in Scene.Tracker.GetComponents<GolfBallSpringCollider>()) {
            collider.Check(this);
        }
        foreach (GolfBallTouchSwitchCollider collider in Scene.Tracker.GetComponents<GolfBallTouchSwitchCollider>()) {
            collider.Check(this);
        }
        // Entering water plays a splash and cuts both speeds to 30 percent once; while inside,
        // gravity and ground drag act at half rate.
        if (CollideCheck<Water>()) {
            if (!inWater) {
                Audio.Play("event:/Golf/BreezeContest2024_Alnetix_Splash", Position);
                vSpeed *= 0.3f;
                hSpeed *= 0.3f;
                inWater = true;
            }
            waterSpeedMod = 0.5f;
        } else {
            inWater = false;
            waterSpeedMod = 1f;
        }
        // Sand catches only a ball that is falling or still, so one rising out of a bunker is not
        // slowed. Landing keeps 10 percent of vertical and 60 percent of horizontal speed.
        if (CollideCheck<GolfBunker>() && vSpeed >= 0) {
            if (!inBunker) {
                Audio.Play("event:/Golf/BreezeContest2024_Alnetix_SandCollide", Position);
                vSpeed *= 0.1f;
                hSpeed *= 0.6f;
                inBunker = true;
            }
            bunkerSpeedMod = 0.8f;
        } else {
            inBunker = false;
            bunkerSpeedMod = 1f;
        }
        // Golf touch switches are also turned on by direct overlap.
        GolfTouchSwitch golfTouchSwitch = CollideFirst<GolfTouchSwitch>();
        if (golfTouchSwitch != null) {
            golfTouchSwitch.TurnOn();
        }
        // A ball touching a mini heart breaks it on the player's behalf.
        foreach (MiniHeart heart in CU2Hearts) {
            if (!Collide.Check(this, heart)) continue;
            heart.heartBroken(player, null, level);
        }
        // A colour trigger recolours the ball, saves the colour, and moves the ball to a fixed
        // position with an upward pop of 100.
        GolfBallColourTrigger colourTrigger = CollideFirst<GolfBallColourTrigger>();
        if (colourTrigger != null) {
            if (colourTrigger.isRandomColour) {
                EltaTorModule.SaveData.ballColour = Calc.Choose(Calc.Random, ballColours);
                sprite.Color = EltaTorModule.SaveData.ballColour;
            } else {
                EltaTorModule.SaveData.ballColour = colourTrigger.ballColour;
                sprite.Color = EltaTorModule.SaveData.ballColour;
            }
            Position = new Vector2(-1203, -202);
            vSpeed = -100;
            hSpeed = 0;
            Audio.Play("event:/ui/main/savefile_delete");
            Audio.Play("event:/Golf/BreezeContest2024_Alnetix_Splash");
            Add(new DeathEffect(EltaTorModule.SaveData.ballColour, Center - Position));
        }
        // More than 32 px past a side edge the ball freezes; just outside an edge it gains 1 px/s
        // per frame away from the room.
        if (Right < level.Bounds.Left - 32) {
            hSpeed = 0f;
            vSpeed = 0f;
        } else if (Left > level.Bounds.Right + 32) {
            hSpeed = 0f;
            vSpeed = 0f;
        }
        if (Left < level.Bounds.Left) {
            hSpeed -= 1f;
        } else if (Right > level.Bounds.Right) {
            hSpeed += 1f;
        }
        // While the ball is above the room, the off-screen arrow is placed 8 px below the top
        // edge, relative to the ball.
        if (Top < level.Bounds.Top && !dead) {
            offTopArrow.Position.Y = level.Bounds.Top - Position.Y + 8f;
            offTopArrow.Visible = true;
        } else {
            offTopArrow.Visible = false;
        }
        // Falling 32 px below the room destroys the ball at once.
        if (Top > level.Bounds.Bottom + 32) {
            Die();
        }
        // Otherwise a ball outside the bounds on any side is destroyed after 2 s; coming back
        // inside refills the timer.
        if (Top < level.Bounds.Top || Top > level.Bounds.Bottom || Right < level.Bounds.Left || Left > level.Bounds.Right) {
            outOfBoundsTimer -= Engine.DeltaTime;
        } else {
            outOfBoundsTimer = 2;
        }
        if (outOfBoundsTimer < 0) {
            Die();
        }
    }
}
