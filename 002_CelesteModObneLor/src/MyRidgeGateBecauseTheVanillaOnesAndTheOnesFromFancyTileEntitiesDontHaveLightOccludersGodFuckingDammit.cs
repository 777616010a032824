/*
 * A solid gate built from generated foreground tiles with a light occluder. The first time it
 * wakes in a session, it sets a flag, appears after a short delay and slides from its placed
 * position to its first node. On later wakes the flag is already set, so it starts visible at the
 * node. It is hidden and non-collidable until one of those paths shows it.
 */
namespace Celeste.Mod.ObneLor{
	using global::Celeste;
	using System.Collections;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Monocle;
	using global::Celeste.Mod.Entities;

	[Tracked(false)]
	[CustomEntity("ObneLor/MyRidgeGate")]
	public class MyRidgeGateBecauseTheVanillaOnesAndTheOnesFromFancyTileEntitiesDontHaveLightOccludersGodFuckingDammit : Solid
	{
		Vector2 endPoint;

		public MyRidgeGateBecauseTheVanillaOnesAndTheOnesFromFancyTileEntitiesDontHaveLightOccludersGodFuckingDammit(EntityData data, Vector2 offset)
			: base(data.Position + offset, data.Width, data.Height, false)
		{
			// The first node is the slide's end point, so the entity needs at least one node.
			endPoint = data.NodesOffset(offset)[0];
			Visible = Collidable = false;
		}

		public override void Awake(Scene scene)
		{
			base.Awake(scene);
			// The box is measured in 8-pixel tiles; for example, a 32 by 16 gate gives a 4 by 2
			// tile box.
			TileGrid tiles = GFX.FGAutotiler.GenerateBox('ç', (int)Width / 8, (int)Height / 8).TileGrid;
			Add(new LightOcclude());
			Add(tiles);
			Add(new TileInterceptor(tiles, true));
			if (CollideCheck<Player>())
			{
				RemoveSelf();
			}
			if (SceneAs<Level>().Session.GetFlag("blockisslid"))
			{
				MoveTo(endPoint);
				Visible = Collidable = true;
			}
			else
			{
				Add(new Coroutine(Sequence()));
			}
		}

		public IEnumerator Sequence()
		{
			// The flag is set before the slide, so the next wake goes straight to the end point.
			SceneAs<Level>().Session.SetFlag("blockisslid", true);
			yield return 0.25f;
			Visible = Collidable = true;
			Audio.Play("event:/game/04_cliffside/stone_blockade", Position);
			yield return 0.25f;
			Vector2 start = Position;
			// The gate slides over one second with a cubic ease-out, lerping from start to
			// endPoint.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 1f, start: true);
			tween.OnUpdate = delegate (Tween t)
			{
				MoveTo(Vector2.Lerp(start, endPoint, t.Eased));
			};
			Add(tween);
		}

	}
}
