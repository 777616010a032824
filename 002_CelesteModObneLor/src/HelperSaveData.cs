/*
 * Empty session, save-data and settings types that the module registers with Everest.
 */
namespace Celeste.Mod.ObneLor {
    public class ObneLorModuleSession : EverestModuleSession {
    }

    public class ObneLorModuleSaveData : EverestModuleSaveData {
    }

    public class ObneLorModuleSettings : EverestModuleSettings {
    }
}
