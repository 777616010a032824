/*
 * Hooks three game methods while the mod is loaded: springs and touch switches each gain a
 * golf-ball collider, and golf player animations are merged into player sprites. Load and Unload
 * must add and remove the same three handlers. The constructor publishes the instance, so the
 * static Settings, Session and SaveData accessors can cast the objects built from the Type
 * overrides.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.EltaTor;

public class EltaTorModule : EverestModule {
    public static EltaTorModule Instance { get; private set; }

    public override Type SettingsType => typeof(EltaTorModuleSettings);
    public static EltaTorModuleSettings Settings => (EltaTorModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(EltaTorModuleSession);
    public static EltaTorModuleSession Session => (EltaTorModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(EltaTorModuleSaveData);
    public static EltaTorModuleSaveData SaveData => (EltaTorModuleSaveData) Instance._SaveData;

    /// <summary>
    /// Instance is set here, before Load runs, because every static accessor reads through it.
    /// </summary>
    public EltaTorModule() {
        Instance = this;
        Logger.SetLogLevel("EltaTorModule", LogLevel.Verbose);
    }

    public override void Load()
    {
        On.Celeste.Spring.ctor_Vector2_Orientations_bool += onSpringCtor;
        On.Celeste.TouchSwitch.ctor_Vector2 += onTouchSwitchCtor;
        On.Celeste.PlayerSprite.CreateFramesMetadata += on_PlayerSprite_CreateFramesMetadata;
    }
    public override void Unload()
    {
        On.Celeste.Spring.ctor_Vector2_Orientations_bool -= onSpringCtor;
        On.Celeste.TouchSwitch.ctor_Vector2 -= onTouchSwitchCtor;
        On.Celeste.PlayerSprite.CreateFramesMetadata -= on_PlayerSprite_CreateFramesMetadata;
    }

    private static void onSpringCtor(On.Celeste.Spring.orig_ctor_Vector2_Orientations_bool orig, Spring self, Vector2 position, Spring.Orientations orientation, bool playerCanUse)
    {
        // The original constructor runs first, so the golf collider is added to an already built
        // spring; the touch switch hook keeps the same order.
        orig(self, position, orientation, playerCanUse);
        self.Add(new Entities.GolfBallSpringCollider());
    }

    private static void onTouchSwitchCtor(On.Celeste.TouchSwitch.orig_ctor_Vector2 orig, TouchSwitch self, Vector2 position)
    {
        orig(self, position);
        self.Add(new Entities.GolfBallTouchSwitchCollider());
    }

    private static void on_PlayerSprite_CreateFramesMetadata(On.Celeste.PlayerSprite.orig_CreateFramesMetadata orig, string id) {
        orig(id);
        // The nested call re-enters this hook with the golf id, where every key already exists, so
        // that pass copies nothing.
        if (id == "player_no_backpack")
            PlayerSprite.CreateFramesMetadata("Alnetix_playerGolf");

        // late-injected our sprites into the normal player sprite animations.
        Dictionary<string, Sprite.Animation> animations = GFX.SpriteBank.SpriteData[id].Sprite.Animations;
        foreach (KeyValuePair<string, Sprite.Animation> item in GFX.SpriteBank.SpriteData["Alnetix_playerGolf"].Sprite.Animations) {
            // Keys the vanilla sprite already defines keep their vanilla animation; only missing
            // names are taken from the golf sprite.
            if (!animations.ContainsKey(item.Key))
                animations[item.Key] = item.Value;
        }
    }
}
