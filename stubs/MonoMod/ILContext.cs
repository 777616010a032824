// Stand-in for MonoMod.Cil's ILContext: a Cecil method body that IL manipulators edit.
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;

namespace MonoMod.Cil;

public class ILContext
{
    public delegate void Manipulator(ILContext il);

    public MethodDefinition Method { get; }
    public MethodBody Body => Method.Body;
    public Collection<Instruction> Instrs => Body.Instructions;
    public ILProcessor IL { get; }

    public ILContext(MethodDefinition method)
    {
        Method = method;
        IL = method.Body.GetILProcessor();
    }

    public void Invoke(Manipulator manipulator) => manipulator(this);
}
