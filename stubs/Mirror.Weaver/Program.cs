// Replacement for Mirror's weaver, run by the build on Assembly-CSharp right after it compiles: each
// [Command] and [ClientRpc] method's body moves into UserCode_<name>, and the method itself sends the
// call over the network (NetworkBehaviour.SendCommand / SendRPC); each [Server] and [Client] method first asks
// NetworkBehaviour.Guard and returns when its peer has not that role. A woven assembly is left as it is.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public static class Program
{
    public static int Main(string[] _args)
    {
        string path = _args[0];
        bool symbols = File.Exists(Path.ChangeExtension(path, ".pdb"));
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Path.GetDirectoryName(path));
        using var assembly = AssemblyDefinition.ReadAssembly(path, new ReaderParameters { ReadWrite = true, ReadSymbols = symbols, AssemblyResolver = resolver });
        ModuleDefinition module = assembly.MainModule;
        TypeReference behaviour = module.GetTypeReferences().FirstOrDefault(t => t.FullName == "Mirror.NetworkBehaviour");
        if (behaviour == null) { return 0; }

        int woven = 0;
        foreach (TypeDefinition type in module.Types.ToArray())
        {
            foreach (MethodDefinition method in type.Methods.ToArray())
            {
                bool? server = method.CustomAttributes.Any(a => a.AttributeType.FullName == "Mirror.ServerAttribute") ? true
                    : method.CustomAttributes.Any(a => a.AttributeType.FullName == "Mirror.ClientAttribute") ? false : null;
                if (server != null && !method.Body.Instructions.Any(i => i.Operand is MethodReference r && r.Name == "Guard" && r.DeclaringType.FullName == behaviour.FullName))
                {
                    AddGuard(module, behaviour, method, server.Value);
                    woven++;
                }
                string send = method.CustomAttributes.Any(a => a.AttributeType.FullName == "Mirror.CommandAttribute") ? "SendCommand"
                    : method.CustomAttributes.Any(a => a.AttributeType.FullName == "Mirror.ClientRpcAttribute") ? "SendRPC" : null;
                if (send == null || type.Methods.Any(m => m.Name == "UserCode_" + method.Name)) { continue; }
                Weave(module, behaviour, type, method, send);
                woven++;
            }
        }
        if (woven > 0) { assembly.Write(new WriterParameters { WriteSymbols = symbols }); }
        Console.WriteLine($"Mirror.Weaver: {woven} methods woven in {Path.GetFileName(path)}");
        return 0;
    }

    private static void AddGuard(ModuleDefinition _module, TypeReference _behaviour, MethodDefinition _method, bool _server)
    {
        var guardRef = new MethodReference("Guard", _module.TypeSystem.Boolean, _behaviour) { HasThis = true };
        guardRef.Parameters.Add(new ParameterDefinition(_module.TypeSystem.Boolean));
        guardRef.Parameters.Add(new ParameterDefinition(_module.TypeSystem.String));

        _method.Body.SimplifyMacros();
        ILProcessor il = _method.Body.GetILProcessor();
        Instruction first = _method.Body.Instructions[0];
        var guard = new[] { il.Create(OpCodes.Ldarg_0), il.Create(_server ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0), il.Create(OpCodes.Ldstr, _method.FullName),
            il.Create(OpCodes.Call, guardRef), il.Create(OpCodes.Brtrue, first) };
        foreach (Instruction i in guard) il.InsertBefore(first, i);
        if (_method.ReturnType.FullName != _module.TypeSystem.Void.FullName)
        {
            var result = new VariableDefinition(_method.ReturnType);
            _method.Body.Variables.Add(result);
            il.InsertBefore(first, il.Create(OpCodes.Ldloca, result));
            il.InsertBefore(first, il.Create(OpCodes.Initobj, _method.ReturnType));
            il.InsertBefore(first, il.Create(OpCodes.Ldloc, result));
        }
        il.InsertBefore(first, il.Create(OpCodes.Ret));
        _method.Body.OptimizeMacros();
    }

    private static void Weave(ModuleDefinition _module, TypeReference _behaviour, TypeDefinition _type, MethodDefinition _method, string _send)
    {
        var userCode = new MethodDefinition("UserCode_" + _method.Name, MethodAttributes.Private | MethodAttributes.HideBySig, _method.ReturnType);
        foreach (ParameterDefinition p in _method.Parameters) userCode.Parameters.Add(new ParameterDefinition(p.Name, p.Attributes, p.ParameterType));

        MethodBody body = _method.Body;
        userCode.Body.InitLocals = body.InitLocals;
        foreach (var v in body.Variables) userCode.Body.Variables.Add(v);
        foreach (var i in body.Instructions) userCode.Body.Instructions.Add(i);
        foreach (var h in body.ExceptionHandlers) userCode.Body.ExceptionHandlers.Add(h);
        foreach (var s in _method.DebugInformation.SequencePoints) userCode.DebugInformation.SequencePoints.Add(s);
        userCode.DebugInformation.Scope = _method.DebugInformation.Scope;
        _method.DebugInformation.SequencePoints.Clear();
        _method.DebugInformation.Scope = null;
        _type.Methods.Add(userCode);

        var sendRef = new MethodReference(_send, _module.TypeSystem.Void, _behaviour) { HasThis = true };
        sendRef.Parameters.Add(new ParameterDefinition(_module.TypeSystem.String));
        sendRef.Parameters.Add(new ParameterDefinition(new ArrayType(_module.TypeSystem.Object)));

        _method.Body = new MethodBody(_method);
        ILProcessor il = _method.Body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldstr, _method.Name);
        // Arguments go over as one boxed object array, whereas Mirror's weaver writes each
        // parameter with a NetworkWriter.
        il.Emit(OpCodes.Ldc_I4, _method.Parameters.Count);
        il.Emit(OpCodes.Newarr, _module.TypeSystem.Object);
        foreach (ParameterDefinition p in _method.Parameters)
        {
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Ldc_I4, p.Index);
            il.Emit(OpCodes.Ldarg, p);
            if (p.ParameterType.IsValueType) { il.Emit(OpCodes.Box, p.ParameterType); }
            il.Emit(OpCodes.Stelem_Ref);
        }
        il.Emit(OpCodes.Call, sendRef);
        il.Emit(OpCodes.Ret);
    }
}
