/*
 * Runs a one-shot cutscene, spawned by the module's event trigger handler. The cutscene turns the
 * player right and waits one frame. It then sends a shockwave from 64 pixels behind the player,
 * flashes the screen, throws 20 smoking debris pieces from 64 pixels ahead and shakes the camera.
 * It ends immediately, and OnEnd hands control back with a rightward launch. The smoke and shake
 * coroutines and their alarms are added to the player instead of this entity, which ties their
 * lifetime to the player.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using MonoMod.Utils;
using Monocle;

namespace Celeste.Mod.JoyrideHelper.Entities;


[CustomEvent("JoyrideHelper/JB00_Wallplosion")]
public class JB00_Wallplosion : CutsceneEntity
{
	public static ParticleType p_CoverSmoke;
	public static ParticleType p_CoverSmoke2;
	public static ParticleType p_DebrisSmoke;
	
	private Player player;
	public JB00_Wallplosion(Player player) : base()
	{
		this.player = player;
	}

	public override void OnBegin(Level level) {
		Add(new Coroutine(Cutscene(level)));
	}
	
	private IEnumerator Cutscene(Level level)
	{
		player.Facing = Facings.Right;
		yield return null;
		
		Scene.Add(Engine.Pooler.Create<FastShockwave>().Init(player.Position - new Vector2(64, 0)));
		
		level.Flash(new Color(1, 1, 1, 0.75f));
		// Debris wallplosion!
		Vector2 pos = player.Position + new Vector2(64, 0);
		for (int i = 0; i < 20; i++) {
			// The Y offsets accumulate, so the spawn point drifts in a random walk rather than
			// scattering around one height.
			pos.Y += Calc.Range(Calc.Random, -16, 16);
			Debris e = Engine.Pooler.Create<Debris>().Init(pos, '1');
			Scene.Add(e);
			player.Add(new Coroutine(SpawnSmoke(level, p_DebrisSmoke, e, 1.2f, .01f, 0)));
			e.lifeTimer = 5;
			e.rotateSign = -1;
			// Direction points from the player to the spawn point; for example, an offset of (64,
			// 0) normalizes to (1, 0).
			e.speed = pos - player.Position;
			e.speed.Normalize();
			
			e.collideV += data => {
				e.speed *= 0.5f;
			};
			// Each axis is scaled by its own random factor from 100 to 400, so the final direction
			// is skewed away from the normalized one.
			e.speed *= new Vector2(Calc.Range(Calc.Random, 100, 400), Calc.Range(Calc.Random, 100, 400));
		}
		
		player.Add(new Coroutine(HorizontalShake(level, 0.3f, 2)));
		for (int i = 0; i < 20; i++) level.ParticlesFG.Emit(p_CoverSmoke, player.Position + new Vector2(64, Calc.Range(Calc.Random, -24, 24)));
		for (int i = 0; i < 20; i++) level.ParticlesFG.Emit(p_CoverSmoke2, player.Position + new Vector2(64, Calc.Range(Calc.Random, -24, 24)));
		
		EndCutscene(level);
	}
	
	private IEnumerator HorizontalShake(Level level, float time, float dx) {
		// Only X is toggled below; this Y offset is applied once.
		level.Camera.position.Y += dx;
		float d2 = 2f * dx;
		bool @continue = true;
		player.Add(Alarm.Set(this, time, () => { @continue = false; }));
		
		// Continue is checked only after both the plus and minus steps, so each cycle leaves X
		// where it started; a 0.3-second alarm allows about three 0.1-second cycles.
		while (@continue) {
			level.Camera.position.X += d2;
			yield return 0.05f;
			level.Camera.position.X -= d2;
			yield return 0.05f;
		}
	}
	
	private IEnumerator SpawnSmoke(Level level, ParticleType particle, Entity e, float duration = 3, float period = 0.02f, int layer = 1) {
		bool @continue = true;
		// With the 1.2 passed in for debris, the trail lasts a random 0.7 to 2.2 seconds.
		duration += Calc.Range(Calc.Random, -0.5f, 1);

		player.Add(Alarm.Set(this, duration, () => { @continue = false; }));
		
		while (@continue)
		{
			// Layer 0 emits to the background system, 1 to the foreground and 2 to the main
			// system; any other value emits nothing.
			switch(layer) {
				case 0:
					level.ParticlesBG.Emit(particle, e.Position);
					break;
				case 1:
					level.ParticlesFG.Emit(particle, e.Position);
					break;
				case 2:
					level.Particles.Emit(particle, e.Position);
					break;
			}
			yield return period;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void OnEnd(Level level)
	{
		player.StateMachine.Locked = false;
		player.StateMachine.State = Player.StNormal;
		player.Depth = 0;
		// Gives the player a 400 pixels-per-second rightward launch as normal control returns.
		player.Speed.X = 400;
		
	}
}
