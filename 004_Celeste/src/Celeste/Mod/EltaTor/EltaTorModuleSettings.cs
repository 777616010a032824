/*
 * Declares the mod's settings type, which defines no options.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.EltaTor;

public class EltaTorModuleSettings : EverestModuleSettings {


}
