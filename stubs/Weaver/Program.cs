// Stand-in for Mirror's weaver, run on Assembly-CSharp after it is compiled: the body of each
// [Command], [ClientRpc] and [TargetRpc] method moves to UserCode_<name>, and the method itself
// only hands its name and arguments to NetworkBehaviour.Send. A woven assembly is left as it is.
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

string[] attributes = { "Mirror.CommandAttribute", "Mirror.ClientRpcAttribute", "Mirror.TargetRpcAttribute" };
using ModuleDefinition module = ModuleDefinition.ReadModule(args[0], new ReaderParameters { ReadWrite = true });
if (module.Types.Any(t => t.Methods.Any(m => m.Name.StartsWith("UserCode_")))) return;

foreach (TypeDefinition type in module.Types)
{
    foreach (MethodDefinition method in type.Methods.Where(m => m.CustomAttributes.Any(a => attributes.Contains(a.AttributeType.FullName))).ToList())
    {
        MethodDefinition userCode = new MethodDefinition("UserCode_" + method.Name, method.Attributes, method.ReturnType);
        foreach (ParameterDefinition parameter in method.Parameters)
            userCode.Parameters.Add(new ParameterDefinition(parameter.Name, ParameterAttributes.None, parameter.ParameterType));
        foreach (VariableDefinition variable in method.Body.Variables) userCode.Body.Variables.Add(variable);
        foreach (Instruction instruction in method.Body.Instructions)
        {
            if (instruction.Operand is ParameterDefinition parameter) instruction.Operand = userCode.Parameters[parameter.Index];
            userCode.Body.Instructions.Add(instruction);
        }
        foreach (ExceptionHandler handler in method.Body.ExceptionHandlers) userCode.Body.ExceptionHandlers.Add(handler);
        userCode.Body.InitLocals = method.Body.InitLocals;
        type.Methods.Add(userCode);

        MethodReference send = new MethodReference("Send", module.TypeSystem.Void, type.BaseType) { HasThis = true };
        send.Parameters.Add(new ParameterDefinition(module.TypeSystem.String));
        send.Parameters.Add(new ParameterDefinition(new ArrayType(module.TypeSystem.Object)));
        method.Body = new MethodBody(method);
        ILProcessor il = method.Body.GetILProcessor();
        // The woven method only packs its arguments into an object array for Send. Mirror's own
        // weaver instead writes each argument with a NetworkWriter and calls its internal command
        // and RPC send methods.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldstr, method.Name);
        il.Emit(OpCodes.Ldc_I4, method.Parameters.Count);
        il.Emit(OpCodes.Newarr, module.TypeSystem.Object);
        foreach (ParameterDefinition parameter in method.Parameters)
        {
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Ldc_I4, parameter.Index);
            il.Emit(OpCodes.Ldarg, parameter);
            if (parameter.ParameterType.IsValueType) il.Emit(OpCodes.Box, parameter.ParameterType);
            il.Emit(OpCodes.Stelem_Ref);
        }
        il.Emit(OpCodes.Call, send);
        il.Emit(OpCodes.Ret);
    }
}
module.Write();
