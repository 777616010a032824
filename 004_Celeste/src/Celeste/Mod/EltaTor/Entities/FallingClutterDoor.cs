/*
 * Defines a clutter door that falls like a falling block once triggered. A dash into it rebounds
 * the player, tries a refill and sets Triggered, as does a static mover trigger, and a player
 * standing or climbing on it also starts the fall. The Sequence coroutine, started in the
 * constructor, reads that flag, counts down FallDelay, shakes, then drops until it lands or passes
 * below the level. After a landing it either settles on tiles or waits and falls again once the
 * platform beneath it is gone.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Monocle;
using Celeste;
using Celeste.Mod.Helpers;


namespace Celeste.Mod.EltaTor.Entities
{
    [CustomEntity("EltaTor/FallingClutterDoor")]
    public class FallingClutterDoor : ClutterDoor
    {
        public bool Triggered;
        public float FallDelay;
        public bool HasStartedFalling { get; private set; }
        private bool doubleDash = true;
        private bool climbFall = true;
        private string shakeSfx = "event:/game/general/fallblock_shake";
        private string impactSfx = "event:/game/general/fallblock_impact";
        /// <summary>
        /// Resolves the session from the current scene, including while a level is loading or
        /// assets are reloading; any other scene throws.
        /// </summary>
        private static Session GetSession()
        {
            return Engine.Scene switch
            {
                Level level => level.Session,
                LevelLoader levelLoader => levelLoader.Level.Session,
                not null when Engine.Scene is AssetReloadHelper => ((Level)AssetReloadHelper.ReturnToScene).Session,
                _ => throw new Exception("RefillClutterDoor: GetSession called outside of a level... how did you manage that?"),
            };
        }

        public static ParticleType P_FallDustA;

        public static ParticleType P_FallDustB;

        public static ParticleType P_LandDust;

        public FallingClutterDoor(EntityData data, Vector2 offset)
            : base(data, offset, GetSession())
        {
            // Lets the entity keep updating during screen transitions, so its coroutine is not
            // paused then.
            Tag = Tags.TransitionUpdate;
            Add(sprite = GFX.SpriteBank.Create("ghost_door"));
            // Centres the sprite on the hitbox, so the wiggler scales it around its middle.
            sprite.Position = new Vector2(Width, Height) / 2;
            sprite.Play("idle");
            sprite.Color = data.HexColor("TwoDashColor", Player.TwoDashesHairColor);
            Add(new Coroutine(Sequence(), true));
            SurfaceSoundIndex = 20;
            OnDashCollide = OnDashCollision;

            // On a bump the sprite shrinks by up to 20% and springs back.
            Add(wiggler = Wiggler.Create(0.6f, 3f, f =>
            {
                sprite.Scale = Vector2.One * (1f - f * 0.2f);
            }));
        }


        private DashCollisionResults OnDashCollision(Player player, Vector2 direction)
        {
            wiggler.Start();
            Audio.Play("event:/game/03_resort/forcefield_bump", this.Position);

            // The refill sound and rumble play only when UseRefill reports a refill; the bump
            // sound, rumble, trigger and rebound happen on every dash.
            if (player.UseRefill(doubleDash))
            {
                Audio.Play(doubleDash ? "event:/new_content/game/10_farewell/pinkdiamond_touch" : "event:/game/general/diamond_touch", this.Position);
                Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            }

            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            this.Triggered = true;
            return DashCollisionResults.Rebound;
        }

        public override void OnShake(Vector2 amount)
        {
            base.OnShake(amount);
            this.sprite.Position += amount;
        }

        public override void OnStaticMoverTrigger(StaticMover sm)
        {
            this.Triggered = true;
        }

        private bool PlayerFallCheck()
        {
            // With climbFall, HasPlayerRider also counts a player climbing the sides, not just one
            // standing on top.
            return this.climbFall ? this.HasPlayerRider() : this.HasPlayerOnTop();
        }

        /// <summary>
        /// Decides whether the pause before falling goes on: it holds while triggered, ridden, or
        /// (with climbFall) while a player touches either side one pixel away; without climbFall it
        /// always holds.
        /// </summary>
        private bool PlayerWaitCheck()
        {
            if (this.Triggered)
                return true;
            else if (this.PlayerFallCheck())
                return true;
            else if (this.climbFall)
                return CollideCheck<Player>(this.Position - Vector2.UnitX) || CollideCheck<Player>(this.Position + Vector2.UnitX);
            else
                return true;
        }
        private IEnumerator Sequence()
        {
            while (!Triggered && !PlayerFallCheck())
            {
                yield return null;
            }

            // FallDelay is decremented in place, so a delay is only spent once.
            while (this.FallDelay > 0.0f)
            {
                this.FallDelay -= Engine.DeltaTime;
                yield return null;
            }

            this.HasStartedFalling = true;

            while (true)
            {
                Audio.Play(this.shakeSfx, this.Position);
                this.StartShaking();
                Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
                yield return 0.2f;

                float timer = 0.4f;
                // Waits at most 0.4 s after the 0.2 s shake, ending early if PlayerWaitCheck
                // fails.
                while (timer > 0 && this.PlayerWaitCheck())
                {
                    yield return null;
                    timer -= Engine.DeltaTime;
                }

                this.StopShaking();
                float speed = 0.0f;
                float maxSpeed = 160f;
                while (true)
                {
                    Level level = this.SceneAs<Level>();
                    // Accelerates by 500 per second toward 160; at 60 fps the first frame adds
                    // about 8.3, and the cap is reached after 0.32 s.
                    speed = Calc.Approach(speed, maxSpeed, 500f * Engine.DeltaTime);

                    // A true result means a solid was hit, which ends this fall.
                    if (MoveVCollideSolids(speed * Engine.DeltaTime, true))
                    {
                        break;
                    }

                    // Leaving the level below, or sitting on its bottom edge over a solid, removes
                    // the block rather than landing it.
                    if (this.Top > level.Bounds.Bottom + 16 || (this.Top > level.Bounds.Bottom - 1 && CollideCheck<Solid>(this.Position + new Vector2(0.0f, 1f))))
                    {
                        this.Collidable = this.Visible = false;
                        yield return 0.2f;
                        // The level only shakes when there is a room below the block to transition
                        // to.
                        if (level.Session.MapData.CanTransitionTo(level, new Vector2(this.Center.X, this.Bottom + 12f)))
                        {

                            yield return 0.2f;
                            this.SceneAs<Level>().Shake();
                            Input.Rumble(RumbleStrength.Strong, RumbleLength.Medium);
                        }

                        this.RemoveSelf();
                        this.DestroyStaticMovers();
                        yield break;
                    }

                    yield return null;
                }

                Audio.Play(this.impactSfx, this.Position);
                Input.Rumble(RumbleStrength.Strong, RumbleLength.Medium);


                this.SceneAs<Level>().DirectionalShake(Vector2.UnitY);
                StartShaking();
                yield return 0.2f;
                StopShaking();

                // Resting on tiles ends the loop and marks the door Safe; on any other platform it
                // waits until that platform is gone, then the outer loop shakes and drops again.
                if (this.CollideCheck<SolidTiles>(this.Position + new Vector2(0.0f, 1f)))
                    break;
                while (this.CollideCheck<Platform>(this.Position + new Vector2(0.0f, 1f)))
                    yield return 0.1f;
            }
            Safe = true;
        }
    }
}
