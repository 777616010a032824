// Stand-in for CommunalHelper's CommunalHelperGFX: the helper's shared textures.
using Monocle;

namespace Celeste.Mod.CommunalHelper;

public static class CommunalHelperGFX
{
    /// <summary>A plain 1x1 texture, for shapes drawn by vertex colour alone.</summary>
    public static readonly MTexture Blank = new MTexture(1, 1);
}
