/*
 * Provides the empty session type registered as SessionType and read through Session.
 */
namespace Celeste.Mod.JoyrideHelper;

public class JoyrideHelperModuleSession : EverestModuleSession
{
}
