namespace Celeste.Mod.ObneLor{
	using global::Celeste;
	using Microsoft.Xna.Framework;
	using Monocle;
	using global::Celeste.Mod.Entities;

	[Tracked(false)]
	[CustomEntity("ObneLor/ResetEverythingController")]
	public class ResetEverythingController : Entity {
		public ResetEverythingController(EntityData data, Vector2 offset) : base(data.Position + offset) { }

		/// <summary>
		/// Clearing sol_activated and resetting the color grade on each add returns the relic area
		/// to its inactive look.
		/// </summary>
		public override void Added(Scene scene) {
			base.Added(scene);
			(scene as Level).Session.SetFlag("sol_activated",false);
			(scene as Level).SnapColorGrade("none");
		}

		public static void Load() {
			On.Celeste.Player.Die += Player_Die;
		}

		/// <summary>
		/// While a controller is in the scene, every player death clears the goingback flag before
		/// the normal death runs.
		/// </summary>
		private static PlayerDeadBody Player_Die(On.Celeste.Player.orig_Die orig, Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats) {
			if (self.Scene.Tracker.GetEntity<ResetEverythingController>() != null) {
				self.SceneAs<Level>().Session.SetFlag("goingback",false);
			}
			return orig(self,direction, evenIfInvincible, registerDeathInStats);
		}

		public static void Unload() {
			On.Celeste.Player.Die -= Player_Die;
		}
	}
}
