/*
 * Mod entry point. It stores itself as the static Instance and exposes typed settings, session and
 * save data by casting the base fields. Load and Unload attach and detach the hooks of
 * SolEnergizer and ResetEverythingController in matching pairs.
 */
namespace Celeste.Mod.ObneLor;

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

public class ObneLorModule : EverestModule {
    /// <summary>
    /// Set in the constructor; the static accessors below read through it.
    /// </summary>
    public static ObneLorModule Instance { get; private set; }

    public override Type SettingsType => typeof(ObneLorModuleSettings);
    public static ObneLorModuleSettings Settings => (ObneLorModuleSettings)Instance._Settings;

    public override Type SessionType => typeof(ObneLorModuleSession);
    public static ObneLorModuleSession Session => (ObneLorModuleSession)Instance._Session;

    public override Type SaveDataType => typeof(ObneLorModuleSaveData);
    public static ObneLorModuleSaveData SaveData => (ObneLorModuleSaveData)Instance._SaveData;

    public ObneLorModule() {
        Instance = this;
        Logger.SetLogLevel(nameof(ObneLorModule), LogLevel.Info);
    }

    public override void Load() {
        SolEnergizer.Load();
        ResetEverythingController.Load();
    }

    public override void Unload() {
        SolEnergizer.Unload();
        ResetEverythingController.Unload();
    }
}
