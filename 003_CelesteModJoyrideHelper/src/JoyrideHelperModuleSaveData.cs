/*
 * Provides the empty save data type exposed through SaveDataType and SaveData.
 */
namespace Celeste.Mod.JoyrideHelper;

public class JoyrideHelperModuleSaveData : EverestModuleSaveData {
}
