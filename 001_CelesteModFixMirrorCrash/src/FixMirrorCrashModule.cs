using Mono.Cecil.Cil;
using MonoMod.Cil;

namespace Celeste.Mod.FixMirrorCrash;

public class FixMirrorCrashModule : EverestModule
{
    public static FixMirrorCrashModule Instance { get; private set; }

    public FixMirrorCrashModule()
    {
        Instance = this;
        Logger.SetLogLevel(nameof(FixMirrorCrashModule), LogLevel.Info);
    }

    public override void Load()
    {
        // Hooks the IL edit; Unload removes the same static method, restoring the original body.
        IL.Celeste.ResortMirror.BeforeRender += PatchBeforeRender;
    }

    public override void Unload()
    {
        IL.Celeste.ResortMirror.BeforeRender -= PatchBeforeRender;
    }

    private static void PatchBeforeRender(ILContext il)
    {
        ILCursor cursor = new ILCursor(il);
        ILLabel npcIsNull = null;

        // Places the cursor just after the first false-branch on local 1 and captures its target;
        // if absent, nothing is inserted.
        if (!cursor.TryGotoNext(MoveType.After,
            instr => instr.MatchLdloc1(),
            instr => instr.MatchBrfalse(out npcIsNull)))
        {
            Logger.Error("FixMirrorCrash", "Could not find if (NPC != null) check in ResortMirror.BeforeRender.");
            return;
        }

        // A Sprite check already branching to that target means the edit exists; a failed search
        // leaves the cursor where it was.
        if (cursor.TryGotoNext(
            instr => instr.MatchLdloc1(),
            instr => instr.MatchLdfld<NPC>("Sprite"),
            instr => instr.MatchBrfalse(out ILLabel label) && label.Target == npcIsNull.Target))
        {
            Logger.Debug("FixMirrorCrash", "Found NPC.Sprite != null - the patch has probably already been applied by Everest.");
            return;
        }

        Logger.Debug("FixMirrorCrash", "Applying ResortMirror.BeforeRender patch.");
        // Emitted after the existing check, so the guarded block also needs a non-null Sprite,
        // skipping to the same label otherwise.
        cursor.EmitLdloc1();
        cursor.EmitLdfld(typeof(NPC).GetField("Sprite"));
        cursor.EmitBrfalse(npcIsNull);
    }
}
