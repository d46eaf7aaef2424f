/*
 * Loads the hot-fix module from a resource, records its MD5 as GameModelVersion, loads it as an
 * assembly and calls GameModel.GameMain.Start. Each opcode is resolved once to a public static
 * method of GameModel.CommandHandle and cached as a MethodCache. GetProtoObject turns a frame's
 * payload into a ProtoMessage and parses the parameter up front. InvokeScriptMethod later calls
 * the handler, choosing the arguments by its parameter count. Until Start has finished loading,
 * assembly is null and none of the lookups can run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameModel.Net;
using UnityEngine;

/// <summary>
/// Runs the hot-fix module on the CLR by reflection and serves opcodes the way HotFixILRunTime does.
/// </summary>
public class HotFixReflector : MonoBehaviour, IHotFixMain
{
    private Assembly assembly;
    private Type commandType;
    private string _gameModelVersion = "";
    /// <summary>
    /// Only resolved opcodes are cached; an unknown opcode is searched for and logged again each
    /// time.
    /// </summary>
    private Dictionary<short, MethodCache> methods = new Dictionary<short, MethodCache>();

    public string GameModelVersion
    {
        get { return _gameModelVersion; }
    }

    async void Start()
    {
        TextAsset bytes = await ResourceManager.Load<TextAsset>(ResourceConstant.gameResourceName, ResourceConstant.gameResourceName, UnloadLevel.UnloadIfNotUsed, true);
        _gameModelVersion = CryptoHelp.MD5(bytes.bytes, 0, bytes.bytes.Length);
        assembly = Assembly.Load(bytes.bytes);
        commandType = assembly.GetType("GameModel.CommandHandle");
        DoStaticMethod("GameModel.GameMain", "Start");
    }

    /// <summary>
    /// The constant of Proto.GameModel.ClientMethod equal to the opcode names the handler; only found ones are kept.
    /// </summary>
    MethodCache GetMethod(short opcode)
    {
        MethodCache mc;
        if (!methods.TryGetValue(opcode, out mc))
        {
            FieldInfo field = assembly.GetType("Proto.GameModel.ClientMethod").GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.IsLiteral && (short)f.GetRawConstantValue() == opcode && commandType.GetMethod(f.Name) != null);
            if (field == null)
            {
                // Logged at level 1, so it is hidden at the default debugLevel 0.
                GameUtility.Debugger.LogError(() => { return "Can't find method of Opcode " + opcode; }, 1);
                return null;
            }
            mc = methods[opcode] = new MethodCache(commandType.GetMethod(field.Name));
        }
        return mc;
    }

    public void InvokeScriptMethod(ProtoMessage pm)
    {
        MethodCache mc = GetMethod(pm.Opcode);
        if (mc != null)
        {
            mc.Invoke(pm);
        }
    }

    public ProtoMessage GetProtoObject(int id, short opcode, byte[] data, int startIndex, int length)
    {
        MethodCache mc = GetMethod(opcode);
        if (mc == null)
        {
            // Unlike InvokeScriptMethod, an unknown opcode here is an error the caller has to
            // handle.
            throw new Exception("GetProtoObject method not found " + opcode);
        }

        // Only three-parameter handlers take the bytes themselves.
        bool keepsBytes = mc.ParametersCount == 3;
        // Time is the local time of decoding. Data keeps the whole frame array, not a copy,
        // together with the payload's offset and length.
        return new ProtoMessage()
        {
            Opcode = opcode,
            ID = id,
            Time = DateTime.Now,
            ParamObject = mc.GetProtoObject(data, startIndex, length),
            Data = keepsBytes ? data : null,
            StartIndex = keepsBytes ? startIndex : 0,
            Length = keepsBytes ? length : 0
        };
    }

    public object DoStaticMethod(string type, string method)
    {
        // Finds only a public parameterless method, called as static with no arguments.
        return assembly.GetType(type).GetMethod(method, Type.EmptyTypes).Invoke(null, null);
    }

    private class MethodCache : IHotFixMethodCache
    {
        MethodInfo method;
        MethodInfo readMethod;

        public int ParametersCount
        {
            get { return method.GetParameters().Length; }
        }

        /// <summary>
        /// A one-parameter handler's parameter fills itself by ReadFrom(byte[], int, int), declared on its type or a base type.
        /// </summary>
        public MethodCache(MethodInfo _method)
        {
            method = _method;
            if (ParametersCount == 1)
            {
                // readMethod stays null when no public ReadFrom(byte[], int, int) exists; the
                // Invoke below then fails inside the try.
                readMethod = method.GetParameters()[0].ParameterType.GetMethod("ReadFrom", new Type[] { typeof(byte[]), typeof(int), typeof(int) });
            }
        }

        public object GetProtoObject(byte[] data, int startIndex, int length)
        {
            object paramObject = null;
            if (ParametersCount == 1)
            {
                Type parameterType = method.GetParameters()[0].ParameterType;
                try
                {
                    paramObject = Activator.CreateInstance(parameterType);
                    // The instance is assigned before ReadFrom runs, so when ReadFrom fails the
                    // warning is logged and an unfilled instance is still returned; only a failed
                    // construction leaves null.
                    readMethod.Invoke(paramObject, new object[] { data, startIndex, length });
                }
                catch (Exception exception)
                {
                    GameUtility.Debugger.LogWarning(() => { return "ReadFrom of " + parameterType.FullName + " failed: " + exception; }, 0);
                }
            }
            return paramObject;
        }

        public void Invoke(ProtoMessage pm)
        {
            // Handlers with any other parameter count are not called.
            switch (ParametersCount)
            {
                case 0:
                    method.Invoke(null, null);
                    break;
                case 1:
                    method.Invoke(null, new object[] { pm.ParamObject });
                    break;
                case 3:
                    method.Invoke(null, new object[] { pm.Data, pm.StartIndex, pm.Length });
                    break;
            }
        }
    }
}
