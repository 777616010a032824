// Stand-in for MonoMod.Utils' DynamicMethodDefinition: reads a method with Cecil and emits its edited body as a DynamicMethod.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Mono.Cecil;
using Mono.Cecil.Cil;
using OpCode = System.Reflection.Emit.OpCode;
using OpCodes = System.Reflection.Emit.OpCodes;

namespace MonoMod.Utils;

public class DynamicMethodDefinition
{
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
    static readonly Dictionary<short, OpCode> Ops = typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

    readonly MethodBase method;
    readonly Type[] typeArgs, methodArgs;

    public MethodDefinition Definition { get; }

    public DynamicMethodDefinition(MethodBase method)
    {
        this.method = method;
        typeArgs = method.DeclaringType.GetGenericArguments();
        methodArgs = method.IsGenericMethod ? method.GetGenericArguments() : Type.EmptyTypes;
        var module = ModuleDefinition.ReadModule(method.Module.Assembly.Location);
        Definition = (MethodDefinition)module.LookupToken(method.MetadataToken);
    }

    public MethodInfo Generate()
    {
        var self = method.DeclaringType.IsValueType ? method.DeclaringType.MakeByRefType() : method.DeclaringType;
        var args = method.GetParameters().Select(p => p.ParameterType);
        var dm = new DynamicMethod(method.Name, (method as MethodInfo)?.ReturnType ?? typeof(void),
            (method.IsStatic ? args : args.Prepend(self)).ToArray(), method.DeclaringType, true);
        var g = dm.GetILGenerator();
        var body = Definition.Body;
        var instrs = body.Instructions;
        var handlers = body.ExceptionHandlers;
        var locals = body.Variables.Select(v => g.DeclareLocal(ToType(v.VariableType), v.IsPinned)).ToArray();
        var labels = instrs.ToDictionary(x => x, _ => g.DefineLabel());
        int Index(Instruction x) => x == null ? instrs.Count : instrs.IndexOf(x);

        for (int i = 0; i <= instrs.Count; i++)
        {
            var ins = i < instrs.Count ? instrs[i] : null;
            // A try block (with all its handlers) ends after its last handler; inner blocks first.
            foreach (var h in handlers.Where(h => h.HandlerEnd == ins && !handlers.Any(o => o.TryStart == h.TryStart
                && o.TryEnd == h.TryEnd && Index(o.HandlerEnd) > Index(h.HandlerEnd))).OrderByDescending(h => Index(h.TryStart)))
                g.EndExceptionBlock();
            if (ins == null)
                break;
            foreach (var h in handlers)
            {
                if (h.FilterStart == ins)
                    g.BeginExceptFilterBlock();
                if (h.HandlerStart != ins)
                    continue;
                if (h.HandlerType == ExceptionHandlerType.Finally)
                    g.BeginFinallyBlock();
                else if (h.HandlerType == ExceptionHandlerType.Fault)
                    g.BeginFaultBlock();
                else
                    g.BeginCatchBlock(h.CatchType == null ? null : ToType(h.CatchType));
            }
            // Nested try blocks starting here: the outer (longer) one first.
            foreach (var _ in handlers.Where(h => h.TryStart == ins).GroupBy(h => h.TryEnd).OrderByDescending(x => Index(x.Key)))
                g.BeginExceptionBlock();
            g.MarkLabel(labels[ins]);
            // ILGenerator emits endfilter itself when the filter's catch block begins.
            if (ins.OpCode.Code == Code.Endfilter)
                continue;

            var op = Ops[ins.OpCode.Value];
            switch (ins.Operand)
            {
                case null: g.Emit(op); break;
                case Instruction t:
                    var name = ins.OpCode.Name.Replace(".s", "");
                    g.Emit(Ops.Values.First(o => o.Name == name), labels[t]);
                    break;
                case Instruction[] ts: g.Emit(op, ts.Select(t => labels[t]).ToArray()); break;
                case VariableDefinition v: g.Emit(op, locals[v.Index]); break;
                case ParameterDefinition p:
                    int n = p.Index + (Definition.HasThis ? 1 : 0);
                    if (ins.OpCode.Name.EndsWith(".s"))
                        g.Emit(op, (byte)n);
                    else
                        g.Emit(op, (short)n);
                    break;
                case string s: g.Emit(op, s); break;
                case sbyte b: g.Emit(op, b); break;
                case byte b: g.Emit(op, b); break;
                case int x: g.Emit(op, x); break;
                case long x: g.Emit(op, x); break;
                case float x: g.Emit(op, x); break;
                case double x: g.Emit(op, x); break;
                case TypeReference t: g.Emit(op, ToType(t)); break;
                case FieldReference f: g.Emit(op, (FieldInfo)Resolve(f)); break;
                case MethodReference m:
                    var mb = Resolve(m);
                    if (mb is ConstructorInfo c)
                        g.Emit(op, c);
                    else
                        g.Emit(op, (MethodInfo)mb);
                    break;
                // Operands of any other kind throw here, including the call site of a calli;
                // MonoMod's generator emits calli call sites.
                default: throw new NotSupportedException($"{ins.OpCode} {ins.Operand}");
            }
        }
        return dm;
    }

    Type ToType(TypeReference t, Type[] ta = null, Type[] ma = null) => (Type)Resolve(t, ta, ma);

    // Reflection member for a Cecil reference: by metadata token when read from this module, else by name.
    // ta/ma are the generic arguments that a !n/!!n stands for (by default the read method's own).
    object Resolve(MemberReference r, Type[] ta = null, Type[] ma = null)
    {
        ta ??= typeArgs;
        ma ??= methodArgs;
        if (r is GenericParameter gp)
            return (gp.Type == GenericParameterType.Method ? ma : ta)[gp.Position];
        if (r.MetadataToken.RID != 0 && r.Module == Definition.Module)
        {
            int token = r.MetadataToken.ToInt32();
            var module = method.Module;
            return r is TypeReference ? module.ResolveType(token, typeArgs, methodArgs)
                : r is FieldReference ? module.ResolveField(token, typeArgs, methodArgs)
                : module.ResolveMethod(token, typeArgs, methodArgs);
        }
        if (r is TypeSpecification spec)
        {
            var e = ToType(spec.ElementType, ta, ma);
            return spec switch
            {
                GenericInstanceType git => e.MakeGenericType(git.GenericArguments.Select(a => ToType(a, ta, ma)).ToArray()),
                ArrayType a => a.IsVector ? e.MakeArrayType() : e.MakeArrayType(a.Rank),
                ByReferenceType => e.MakeByRefType(),
                PointerType => e.MakePointerType(),
                _ => e,
            };
        }
        if (r is GenericInstanceMethod gim)
            return ((MethodInfo)Resolve(gim.ElementMethod)).MakeGenericMethod(gim.GenericArguments.Select(a => ToType(a, ta, ma)).ToArray());
        if (r is TypeReference tr)
        {
            if (tr.DeclaringType != null)
                return ToType(tr.DeclaringType).GetNestedType(tr.Name, All);
            var asm = tr.Scope is ModuleDefinition md ? md.Assembly.Name : (AssemblyNameReference)tr.Scope;
            return (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == asm.Name)
                ?? Assembly.Load(asm.FullName)).GetType(tr.FullName, true);
        }
        var owner = ToType(r.DeclaringType);
        if (r is FieldReference)
            return owner.GetField(r.Name, All);
        var mr = (MethodReference)r;
        var ownerArgs = owner.GetGenericArguments();
        return owner.GetMember(r.Name, MemberTypes.Method | MemberTypes.Constructor, All).Cast<MethodBase>().First(c =>
        {
            var ps = c.GetParameters();
            var cma = c.IsGenericMethod ? c.GetGenericArguments() : Type.EmptyTypes;
            return cma.Length == mr.GenericParameters.Count && ps.Length == mr.Parameters.Count
                && mr.Parameters.All(p => ToType(p.ParameterType, ownerArgs, cma) == ps[p.Index].ParameterType);
        });
    }
}
