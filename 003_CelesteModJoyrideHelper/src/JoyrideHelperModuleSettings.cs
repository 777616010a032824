/*
 * Provides the empty settings type registered as SettingsType; it defines no options.
 */
using Monocle;

namespace Celeste.Mod.JoyrideHelper;

public class JoyrideHelperModuleSettings : EverestModuleSettings
{
}
