// Stand-in for MonoMod.Cil's ILPatternMatchingExt: tests a Cecil instruction against an opcode and operand.
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil;

public static class ILPatternMatchingExt
{
    public static bool MatchLdloc1(this Instruction instr) =>
        instr.OpCode == OpCodes.Ldloc_1
        || (instr.OpCode == OpCodes.Ldloc || instr.OpCode == OpCodes.Ldloc_S) && ((VariableDefinition)instr.Operand).Index == 1;

    public static bool MatchBrfalse(this Instruction instr, out ILLabel label)
    {
        bool match = instr.OpCode == OpCodes.Brfalse || instr.OpCode == OpCodes.Brfalse_S;
        // Each match wraps the target in a new ILLabel here; in MonoMod the branch operand already
        // is the ILLabel, and that same object is handed back.
        label = match ? new ILLabel((Instruction)instr.Operand) : null;
        return match;
    }

    public static bool MatchLdfld<T>(this Instruction instr, string name) =>
        instr.OpCode == OpCodes.Ldfld && instr.Operand is FieldReference f && f.Name == name
        && f.DeclaringType.FullName == typeof(T).FullName.Replace('+', '/');
}
