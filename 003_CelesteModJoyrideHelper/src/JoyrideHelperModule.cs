/*
 * Sets itself as the static instance and builds the cutscene's three smoke particle types on
 * content load. Load subscribes two Everest events, which Unload removes. One event starts the
 * wallplosion cutscene for its event ID. The other adds a lobby return button to the pause menu in
 * the two gameplay levels; that button slows time to a stop, wipes the screen and moves the same
 * player into the lobby level.
 */
using System;
using System.Runtime.CompilerServices;
using Celeste.Mod.JoyrideHelper.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.JoyrideHelper;

public class JoyrideHelperModule : EverestModule {
	public const string LOBBY_ID = "a-00";
	public const string GAMEPLAY_ID0 = "b-00";
	public const string GAMEPLAY_ID1 = "b-01";

	public static JoyrideHelperModule Instance { get; private set; }

	public override Type SettingsType => typeof(JoyrideHelperModuleSettings);
	/// <summary>
	/// These casts read Instance, so they only work after the constructor has run.
	/// </summary>
	public static JoyrideHelperModuleSettings Settings => (JoyrideHelperModuleSettings)Instance._Settings;

	public override Type SessionType => typeof(JoyrideHelperModuleSession);
	public static JoyrideHelperModuleSession Session => (JoyrideHelperModuleSession)Instance._Session;

	public override Type SaveDataType => typeof(JoyrideHelperModuleSaveData);
	public static JoyrideHelperModuleSaveData SaveData => (JoyrideHelperModuleSaveData)Instance._SaveData;

	public JoyrideHelperModule() {
		Instance = this;
		Logger.SetLogLevel(nameof(JoyrideHelperModule), LogLevel.Verbose);
	}

	public override void LoadContent(bool loadfirst)
	{
		base.LoadContent(loadfirst);
		// The null-coalescing assignments keep the existing particle types if content loads again.
		JB00_Wallplosion.p_DebrisSmoke ??= new ParticleType {
			Source = GFX.Game["particles/SelsaVan/TellaLio/JoyrideHelper/HazardDebris/idle00"], 
			Color = Color.WhiteSmoke * 0.5f, 
			Color2 = Color.Transparent, 
			ColorMode = ParticleType.ColorModes.Fade,
			Acceleration = new Vector2(0, -40),
			Friction = 0.2f,
			ScaleOut = true,
			Direction = MathHelper.Pi/2f,
			RotationMode = ParticleType.RotationModes.Random,
			Size = 0.25f,
			LifeMin = 0.3f,
			LifeMax = 0.4f,
			SizeRange = .1f,
			DirectionRange = 0.1f,
			SpeedMin = 4f,
			SpeedMax = 12f,
			SpinMin = -5,
			SpinMax = 5,
		};
		JB00_Wallplosion.p_CoverSmoke ??= new ParticleType
		{
			Source = GFX.Game["particles/SelsaVan/TellaLio/JoyrideHelper/HazardDebris/idle00"],
			Color = Color.WhiteSmoke * 0.8f,
			Color2 = Color.Transparent,
			ColorMode = ParticleType.ColorModes.Fade,
			Acceleration = new Vector2(0, -40),
			Friction = 0.1f,
			ScaleOut = true,
			RotationMode = ParticleType.RotationModes.Random,
			Size = 0.66f,
			SizeRange = .33f,
			LifeMin = 1,
			LifeMax = 3,
			DirectionRange = 0.39f,
			SpeedMin = 10,
			SpeedMax = 200,
			SpinMin = -1,
			SpinMax = 1,
		};
		JB00_Wallplosion.p_CoverSmoke2 ??= new ParticleType
		{
			Source = GFX.Game["particles/SelsaVan/TellaLio/JoyrideHelper/HazardDebris/idle00"],
			Color = Color.WhiteSmoke * 0.8f,
			Color2 = Color.Transparent,
			ColorMode = ParticleType.ColorModes.Fade,
			Acceleration = new Vector2(0, -2.5f),
			Friction = 0.3f,
			ScaleOut = true,
			RotationMode = ParticleType.RotationModes.Random,
			Size = 0.8f,
			SizeRange = 0.4f,
			LifeMin = 4,
			LifeMax = 7f,
			DirectionRange = 0.39f,
			SpeedMin = 10f,
			SpeedMax = 60,
			SpinMin = -1,
			SpinMax = 1,
		};
	}

	// Set up any hooks, event handlers and your mod in general here.
	// Load runs before Celeste itself has initialized properly.
	public override void Load() {
		Everest.Events.EventTrigger.OnEventTrigger += EventTrigger_OnEventTrigger;

		Everest.Events.Level.OnCreatePauseMenuButtons += Level_OnCreatePauseMenuButtons;
	}

	private void Level_OnCreatePauseMenuButtons(Level level, TextMenu menu, bool minimal) {
		// In any level other than the two gameplay IDs, the menu is left unchanged.
		if (level.Session.Level != GAMEPLAY_ID0 && level.Session.Level != GAMEPLAY_ID1) return;
		// Matches the Retry button by its localized label; if none is found, no button is added.
		int retryIndex = menu.Items.FindIndex(item => item.GetType() == typeof(TextMenu.Button) && ((TextMenu.Button) item).Label == Dialog.Clean("menu_pause_retry"));
		if (retryIndex < 0) return;
		// The player is looked up when the menu is built and captured for the button's action.
		Player player = level.Entities.FindFirst<Player>();
		menu.Insert(retryIndex + 1, new TextMenu.Button(Dialog.Clean("menu_return_to_lobby")) {
			OnPressed = () => {
				// Runs the menu's cancel action to close the pause menu before the slowdown
				// starts.
				menu.OnCancel.Invoke();

				player.Add(new Coroutine(Timestop_routine(level, player), true));
			}
		});
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static System.Collections.IEnumerator Timestop_routine(Level level, Player player) {
		// Each frame lowers the time rate by 20 times the frame delta, clamping at zero, until it
		// is at or below 0.02.
		while (Engine.TimeRate > 0.02f) {
			if (Engine.TimeRate - 20 * Engine.DeltaTime > 0f) Engine.TimeRate -= 20 * Engine.DeltaTime;
			else Engine.TimeRate = 0f;
			yield return null;
		}
		Engine.TimeRate = 0f;
		level.DoScreenWipe(false, () => {
			// Deferring to the end of the frame keeps the unload and reload out of the current
			// update.
			level.OnEndOfFrame += () => {
				Engine.TimeRate = 1f;
				// The player is removed before unloading and re-added after the lobby loads, so
				// the same instance carries over.
				level.Remove(player);
				level.UnloadLevel();
				level.Session.Level = LOBBY_ID;
				level.LoadLevel(Player.IntroTypes.Transition);
				level.Add(player);
				// Places the player at the spawn point nearest the lobby's top-left corner and
				// makes it the respawn point.
				player.Position = level.GetSpawnPoint(new Vector2(level.Bounds.Left, level.Bounds.Top));
				level.Session.RespawnPoint = player.Position;
				// Places the camera so the player sits 160 pixels right of and 152 pixels below
				// its top-left corner.
				level.Camera.Position = player.Position - new Vector2(160, 152);
				
				level.DoScreenWipe(true);
				player.Speed = Vector2.Zero;
			};
		});
		yield return 1;
	}

	/// <summary>
	/// Returns true only for the event ID handled here and false for any other ID.
	/// </summary>
	private bool EventTrigger_OnEventTrigger(EventTrigger trigger, Player player, string eventID) {
		Scene scene = trigger.Scene;
		bool handled = false;
		
		switch (eventID) {
			case "JB00_Wallplosion":
				handled = true;
				scene.Add(new JB00_Wallplosion(player));
				break;
		}

		return handled;
	}

	public override void Unload() {
		Everest.Events.EventTrigger.OnEventTrigger -= EventTrigger_OnEventTrigger;
		Everest.Events.Level.OnCreatePauseMenuButtons -= Level_OnCreatePauseMenuButtons;
	}
}
