// Stand-in for MonoMod.Cil's ILCursor, ILLabel and MoveType: searches and edits an ILContext's instructions.
using System;
using System.Reflection;
using Mono.Cecil.Cil;

namespace MonoMod.Cil;

/// <summary>
/// MonoMod's MoveType also has AfterLabel, which this stub lacks.
/// </summary>
public enum MoveType { Before, After }

public class ILLabel
{
    public Instruction Target { get; set; }
    public ILLabel(Instruction target) => Target = target;
}

public class ILCursor
{
    readonly ILContext context;
    int index;

    public ILCursor(ILContext context) => this.context = context;

    public bool TryGotoNext(params Func<Instruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);

    public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
    {
        var instrs = context.Instrs;
        for (int i = index; i + predicates.Length <= instrs.Count; i++)
        {
            int j = 0;
            while (j < predicates.Length && predicates[j](instrs[i + j]))
                j++;
            if (j < predicates.Length)
                continue;
            index = moveType == MoveType.After ? i + j : i;
            return true;
        }
        return false;
    }

    public void EmitLdloc1() => Emit(context.IL.Create(OpCodes.Ldloc_1));

    public void EmitLdfld(FieldInfo field) => Emit(context.IL.Create(OpCodes.Ldfld, context.Method.Module.ImportReference(field)));

    public void EmitBrfalse(ILLabel label) => Emit(context.IL.Create(OpCodes.Brfalse, label.Target));

    // Inserts at the cursor and moves past it.
    void Emit(Instruction instr) => context.Instrs.Insert(index++, instr);
}
