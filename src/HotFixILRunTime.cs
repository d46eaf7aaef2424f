/*
 * Hosts an ILRuntime interpreter for a game assembly loaded from a resource bundle, and routes
 * incoming protocol messages to that assembly's static handler methods. Start loads the assembly
 * bytes, with optional debug symbols, into the shared static appdomain. It then runs every
 * registration step and calls the script entry point GameModel.GameMain.Start. Opcodes are matched
 * to handlers by finding a constant field of the same value in Proto.GameModel.ClientMethod and a
 * CommandHandle method with that field's name; each match is cached in a MethodCache. The
 * MethodCache decodes the payload through the parameter type's ReadFrom and later invokes the
 * handler. Static stack-level redirections replace some Debug, Debugger and Activator calls made
 * from script code.
 */
using GameModel.Net;
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Reflection;
using UnityEngine;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using System.Collections.Generic;
using ILRuntime.CLR.TypeSystem;
using System.Json;
using Mono.Cecil.Mdb;
using Mono.Cecil.Pdb;
using Mono.Cecil;
using Mono.Cecil.Cil;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

public class HotFixILRunTime : MonoBehaviour, IHotFixMain
{
    /// <summary>
    /// Static so that the nested MethodCache and the static redirection methods can reach the same
    /// domain; it is null until Start runs and holds no assembly until LoadAssembly returns.
    /// </summary>
    public static AppDomain appdomain;

    /// <summary>
    /// Holds the result of CryptoHelp.MD5 over the loaded assembly bytes, so it changes whenever
    /// the hot-fix assembly changes; it stays empty until Start has read the resource.
    /// </summary>
    private string _gameModelVersion = "";

    public string GameModelVersion
    {
        get
        {
            return _gameModelVersion;
        }
    }

    /// <summary>
    /// Runs only from StartGame, after the assembly is loaded and before the first script method
    /// runs, so that every adaptor, binder, delegate, convertor and redirection is in place when
    /// script code first needs it.
    /// </summary>
    private void Initialize()
    {
        RegisterCrossBindingAdaptors();
        RegisterTypes();
        RegisterMethodDelegates();
        RegisterFunctionDelegates();
        RegisterDelegateConvertors();
        ExecuteAOTGenericMethod();
        RegisterCLRMethodRedirections();
    }

    /// <summary>
    /// Each GetType call makes the domain resolve and cache the CLR type ahead of first use;
    /// ILTypeInstance appears as a generic argument wherever a script-defined type stands inside a
    /// CLR collection.
    /// </summary>
    private void RegisterTypes()
    {
        appdomain.GetType(typeof(UnityEngine.ScreenOrientation));
        appdomain.GetType(typeof(Stack<WWWForm>));

        appdomain.GetType(typeof(List<int>));
        appdomain.GetType(typeof(List<long>));
        appdomain.GetType(typeof(List<Vector3>));
        appdomain.GetType(typeof(List<GameModel.IntVector2>));
        appdomain.GetType(typeof(List<DelayLoadGrid.GridItem>));
        appdomain.GetType(typeof(List<DateTime>));
        appdomain.GetType(typeof(List<ILRuntime.Runtime.Intepreter.ILTypeInstance>));

        appdomain.GetType(typeof(Dictionary<int, int>));
        appdomain.GetType(typeof(Dictionary<int, string>));
        appdomain.GetType(typeof(Dictionary<int, Color>));
        appdomain.GetType(typeof(Dictionary<int, Color32>));
        appdomain.GetType(typeof(Dictionary<int, ILRuntime.Runtime.Intepreter.ILTypeInstance>));
        appdomain.GetType(typeof(Dictionary<int, float>));
        appdomain.GetType(typeof(Dictionary<long, int>));
        appdomain.GetType(typeof(Dictionary<long, GameObject>));
        appdomain.GetType(typeof(Dictionary<long, ILRuntime.Runtime.Intepreter.ILTypeInstance>));
        appdomain.GetType(typeof(Dictionary<string, string>));
        appdomain.GetType(typeof(Dictionary<string, ILRuntime.Runtime.Intepreter.ILTypeInstance>));
        appdomain.GetType(typeof(Dictionary<ILRuntime.Runtime.Intepreter.ILTypeInstance, string>));
        appdomain.GetType(typeof(Dictionary<GameModel.IntVector2, ILRuntime.Runtime.Intepreter.ILTypeInstance>));
        appdomain.GetType(typeof(Dictionary<GridMap.IntVector3, ILRuntime.Runtime.Intepreter.ILTypeInstance>));
        appdomain.GetType(typeof(Dictionary<int, Dictionary<long, ILRuntime.Runtime.Intepreter.ILTypeInstance>>));
        appdomain.GetType(typeof(Dictionary<string, Dictionary<int, string>>));
        appdomain.GetType(typeof(Dictionary<GridMap.IntVector3, System.Collections.Generic.List<GameModel.IntVector2>>));

        appdomain.GetType(typeof(Queue<ILRuntime.Runtime.Intepreter.ILTypeInstance>));
        appdomain.GetType(typeof(Stack<ILRuntime.Runtime.Intepreter.ILTypeInstance>));
        appdomain.GetType(typeof(System.Linq.IOrderedEnumerable<ILRuntime.Runtime.Intepreter.ILTypeInstance>));
    }

    /// <summary>
    /// Caches resolved handlers by opcode; only successful lookups are stored, so an unknown opcode
    /// rescans the constant fields on every request.
    /// </summary>
    Dictionary<short, MethodCache> methods = new Dictionary<short, MethodCache>();

    //注册委托
    private void RegisterMethodDelegates()
    {
        //clittle
        appdomain.DelegateManager.RegisterMethodDelegate<bool>();
        // Each registration lets the interpreter build a CLR Action of that signature from a
        // script method, which it needs whenever script code hands a method to CLR code as a
        // delegate.
        appdomain.DelegateManager.RegisterMethodDelegate<Byte>();
        appdomain.DelegateManager.RegisterMethodDelegate<Int16>();
        appdomain.DelegateManager.RegisterMethodDelegate<Int32>();
        appdomain.DelegateManager.RegisterMethodDelegate<Int64>();
        appdomain.DelegateManager.RegisterMethodDelegate<Single>();
        appdomain.DelegateManager.RegisterMethodDelegate<Double>();
        appdomain.DelegateManager.RegisterMethodDelegate<string>();
        appdomain.DelegateManager.RegisterMethodDelegate<TMPro.TMP_FontAsset>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.TextAsset>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.Texture>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.Sprite>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.AudioClip>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.AnimationClip>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.Shader>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.AnimatorOverrideController>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.RuntimeAnimatorController>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.GameObject>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.Texture2D>();
        appdomain.DelegateManager.RegisterMethodDelegate<string, Action, Action>();
        appdomain.DelegateManager.RegisterMethodDelegate<Int32, String>();
        appdomain.DelegateManager.RegisterMethodDelegate<ILTypeInstance>();
        appdomain.DelegateManager.RegisterMethodDelegate<Int32, Int32>();
        appdomain.DelegateManager.RegisterMethodDelegate<Int32, UnityEngine.GameObject>();
        appdomain.DelegateManager.RegisterMethodDelegate<Int64, UnityEngine.GameObject>();
        appdomain.DelegateManager.RegisterMethodDelegate<Int64, Int32>();

        //clBindings
        appdomain.DelegateManager.RegisterMethodDelegate<float, bool>();
        // Signatures combining ILTypeInstance with CLR types cover callbacks whose arguments are
        // script objects, such as a script instance paired with a dictionary of script instances.
        appdomain.DelegateManager.RegisterMethodDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Collections.Generic.Dictionary<int, ILRuntime.Runtime.Intepreter.ILTypeInstance>>();
        appdomain.DelegateManager.RegisterMethodDelegate<GridMap.NodeBox>();
        appdomain.DelegateManager.RegisterMethodDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, InteractionWrap>();
        appdomain.DelegateManager.RegisterMethodDelegate<InteractionWrap, InteractionWrap.InteractionGroup>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.AnimatorOverrideController>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.EventSystems.BaseEventData>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.RuntimeAnimatorController>();
        appdomain.DelegateManager.RegisterMethodDelegate<System.IO.Stream>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.EventSystems.PointerEventData>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.Collider>();
        appdomain.DelegateManager.RegisterMethodDelegate<ProtoBuf.ProtoReader, int>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.Material>();
        appdomain.DelegateManager.RegisterMethodDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, bool>();
        appdomain.DelegateManager.RegisterMethodDelegate<Vector3>();
        appdomain.DelegateManager.RegisterMethodDelegate<string, Action, Action, string>();
        appdomain.DelegateManager.RegisterMethodDelegate<System.IAsyncResult>();
        appdomain.DelegateManager.RegisterMethodDelegate<string, Action, Action, string>();
        appdomain.DelegateManager.RegisterMethodDelegate<Transform>();
        appdomain.DelegateManager.RegisterMethodDelegate<Transform, float>();
        appdomain.DelegateManager.RegisterMethodDelegate<GameObject, object, object[]>();
        appdomain.DelegateManager.RegisterMethodDelegate<System.Action<string>>();
        appdomain.DelegateManager.RegisterMethodDelegate<System.Action<string>, int>();
    }

    /// <summary>
    /// Registers the Func signatures script methods may be wrapped in; the last type argument is
    /// the return type, so the Int64, Int64, int entry is a two-argument comparer returning int.
    /// </summary>
    private void RegisterFunctionDelegates()
    {
        appdomain.DelegateManager.RegisterFunctionDelegate<GameObject>();
        appdomain.DelegateManager.RegisterFunctionDelegate<GameObject, GameObject>();
        appdomain.DelegateManager.RegisterFunctionDelegate<InteractionWrap, InteractionWrap.InteractionGroup, float>();
        appdomain.DelegateManager.RegisterFunctionDelegate<ProtoBuf.ProtoReader, int>();
        appdomain.DelegateManager.RegisterFunctionDelegate<string>();

        //clBindings
        appdomain.DelegateManager.RegisterFunctionDelegate<Int64, Int64, int>();
        // The Func signatures ending in IOrderedEnumerable and the KeyValuePair ones serve as LINQ
        // key selectors and comparers over collections of script objects.
        appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, ILRuntime.Runtime.Intepreter.ILTypeInstance, int>();
        appdomain.DelegateManager.RegisterFunctionDelegate<System.Int64, System.Int64, System.Int32>();
        appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, ILRuntime.Runtime.Intepreter.ILTypeInstance, int>();
        appdomain.DelegateManager.RegisterFunctionDelegate<System.Collections.Generic.KeyValuePair<long, ILRuntime.Runtime.Intepreter.ILTypeInstance>, long>();
        appdomain.DelegateManager.RegisterFunctionDelegate<System.Collections.Generic.KeyValuePair<long, ILRuntime.Runtime.Intepreter.ILTypeInstance>, int>();
        appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, int>();
        appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, long>();
        appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, long, System.Linq.IOrderedEnumerable<ILRuntime.Runtime.Intepreter.ILTypeInstance>>();
        appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, int, System.Linq.IOrderedEnumerable<ILRuntime.Runtime.Intepreter.ILTypeInstance>>();
        appdomain.DelegateManager.RegisterFunctionDelegate<bool>();
        appdomain.DelegateManager.RegisterFunctionDelegate<System.Text.RegularExpressions.Match, string>();
    }

    /// <summary>
    /// Cross-binding adaptors let script classes inherit from CLR types and be used where those
    /// types are expected; they must be registered before such a script class is instantiated.
    /// </summary>
    private void RegisterCrossBindingAdaptors()
    {
        appdomain.RegisterCrossBindingAdaptor(new MonoBehaviourAdapter());
        appdomain.RegisterCrossBindingAdaptor(new CoroutineAdapter());
        // Value-type binders let the interpreter handle Vector3, Quaternion and Vector2 values
        // through these binder classes instead of treating them as ordinary CLR objects.
        appdomain.RegisterValueTypeBinder(typeof(Vector3), new Vector3Binder());
        appdomain.RegisterValueTypeBinder(typeof(Quaternion), new QuaternionBinder());
        appdomain.RegisterValueTypeBinder(typeof(Vector2), new Vector2Binder());
    }

    /// <summary>
    /// Redirections replace the named CLR methods whenever interpreted code calls them, and the
    /// replacement works directly on the interpreter's stack; calls made from compiled code are not
    /// affected.
    /// </summary>
    unsafe private void RegisterCLRMethodRedirections()
    {
        // 初始化的委托方法
        foreach (MethodInfo i in typeof(Activator).GetMethods())
        {
            // Only the generic definition is redirected, so CreateInstance<T>() is handled by the
            // CreateInstance stack method below while the non-generic overloads keep their normal
            // behaviour.
            if (i.Name == "CreateInstance" && i.IsGenericMethodDefinition)
            {
                appdomain.RegisterCLRMethodRedirection(i, CreateInstance);
            }
        }
        // Only the single-string overloads of UnityEngine.Debug are redirected; calls with a
        // context object still go to Unity unchanged.
        appdomain.RegisterCLRMethodRedirection(typeof(UnityEngine.Debug).GetMethod("Log", new Type[] { typeof(string) }), DLog);
        appdomain.RegisterCLRMethodRedirection(typeof(UnityEngine.Debug).GetMethod("LogWarning", new Type[] { typeof(string) }), DLogWarning);
        appdomain.RegisterCLRMethodRedirection(typeof(UnityEngine.Debug).GetMethod("LogError", new Type[] { typeof(string) }), DLogError);

        // Matches the Debugger overloads taking a lazily built message and an int, which script
        // code uses to defer building the message string.
        appdomain.RegisterCLRMethodRedirection(typeof(GameUtility.Debugger).GetMethod("Log", new Type[] { typeof(Func<string>), typeof(int) }), DHLog);
        appdomain.RegisterCLRMethodRedirection(typeof(GameUtility.Debugger).GetMethod("LogWarning", new Type[] { typeof(Func<string>), typeof(int) }), DHWarning);
        appdomain.RegisterCLRMethodRedirection(typeof(GameUtility.Debugger).GetMethod("LogError", new Type[] { typeof(Func<string>), typeof(int) }), DHError);
    }

    /// <summary>
    /// The interpreter first wraps a script method as a registered Action or Func, and then
    /// converts it to the target delegate type here; each convertor casts to that Action or Func
    /// and forwards its arguments, so the matching signature must also be registered above.
    /// </summary>
    private void RegisterDelegateConvertors()
    {
        appdomain.DelegateManager.RegisterDelegateConvertor<System.AsyncCallback>((act) =>
        {
            return new System.AsyncCallback((ar) =>
            {
                ((Action<System.IAsyncResult>)act)(ar);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction>((action) =>
        {
            return new UnityEngine.Events.UnityAction(() =>
            {
                ((Action)action)();
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<bool>>((action) =>
        {
            return new UnityEngine.Events.UnityAction<bool>((b) =>
            {
                ((Action<bool>)action)(b);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<int>>((action) =>
        {
            return new UnityEngine.Events.UnityAction<int>((i) =>
            {
                ((Action<int>)action)(i);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<long>>((action) =>
        {
            return new UnityEngine.Events.UnityAction<long>((i) =>
            {
                ((Action<long>)action)(i);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<float>>((action) =>
        {
            return new UnityEngine.Events.UnityAction<float>((f) =>
            {
                ((Action<float>)action)(f);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<string>>((action) =>
        {
            return new UnityEngine.Events.UnityAction<string>((str) =>
            {
                ((Action<string>)action)(str);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.BaseEventData>>((action) =>
        {
            return new UnityEngine.Events.UnityAction<UnityEngine.EventSystems.BaseEventData>((arg) =>
            {
                ((Action<UnityEngine.EventSystems.BaseEventData>)action)(arg);
            });
        });

        // Uses the Func<long, long, int> registered in RegisterFunctionDelegates, so a script
        // comparer can be passed to List<long>.Sort.
        appdomain.DelegateManager.RegisterDelegateConvertor<System.Comparison<long>>((act) =>
        {
            return new System.Comparison<long>((x, y) =>
            {
                return ((Func<long, long, int>)act)(x, y);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<System.Comparison<ILRuntime.Runtime.Intepreter.ILTypeInstance>>((act) =>
        {
            return new System.Comparison<ILRuntime.Runtime.Intepreter.ILTypeInstance>((x, y) =>
            {
                return ((Func<ILRuntime.Runtime.Intepreter.ILTypeInstance, ILRuntime.Runtime.Intepreter.ILTypeInstance, int>)act)(x, y);
            });
        });

        // Adapts a three-argument script callback to OnTouchEventHandle through the
        // Action<GameObject, object, object[]> registration.
        appdomain.DelegateManager.RegisterDelegateConvertor<OnTouchEventHandle>((act) =>
        {
            return new OnTouchEventHandle((_listener, _args, _params) =>
            {
                ((Action<GameObject, object, object[]>)act)(_listener, _args, _params);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>>((act) =>
        {
            return new UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData>((arg0) =>
            {
                ((Action<UnityEngine.EventSystems.PointerEventData>)act)(arg0);
            });
        });

        // This relies on the Func<ILTypeInstance, bool> registration in ExecuteAOTGenericMethod.
        appdomain.DelegateManager.RegisterDelegateConvertor<System.Predicate<ILRuntime.Runtime.Intepreter.ILTypeInstance>>((act) =>
        {
            return new System.Predicate<ILRuntime.Runtime.Intepreter.ILTypeInstance>((obj) =>
            {
                return ((Func<ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Boolean>)act)(obj);
            });
        });

        // Lets script code pass a method to Regex.Replace; it needs the Func<Match, string>
        // registered in RegisterFunctionDelegates.
        appdomain.DelegateManager.RegisterDelegateConvertor<System.Text.RegularExpressions.MatchEvaluator>((act) =>
        {
            return new System.Text.RegularExpressions.MatchEvaluator((match) =>
            {
                return ((Func<System.Text.RegularExpressions.Match, System.String>)act)(match);
            });
        });
    }

    /// <summary>
    /// Adds a few more delegate signatures, some already registered earlier; it runs inside
    /// Initialize after the convertors but still before any script code runs.
    /// </summary>
    public void ExecuteAOTGenericMethod()
    {
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.AnimatorOverrideController>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.RuntimeAnimatorController>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.GameObject>();
        appdomain.DelegateManager.RegisterMethodDelegate<GameModel.TapGestureEventData>();
        appdomain.DelegateManager.RegisterMethodDelegate<GameModel.DragGestureEventData>();
        appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Boolean>();
    }

    /// <summary>
    /// Marked async void so that Unity can start it as a coroutine-free entry point; the awaits
    /// load resources without blocking, and StartGame runs only after both loads finish.
    /// </summary>
    async void Start()
    {
        appdomain = new AppDomain();

        // Loads the hot-fix assembly as a TextAsset whose bytes are the raw assembly image.
        TextAsset bytes = await ResourceManager.Load<TextAsset>(ResourceConstant.gameResourceName, ResourceConstant.gameResourceName, UnloadLevel.UnloadIfNotUsed, true);

        MemoryStream fs = new MemoryStream(bytes.bytes);
        Debug.Log("LoadAssetAsyn gameResource Over");

        // The hash covers the whole byte array, from offset 0 for its full length, so any change
        // to the assembly yields a different GameModelVersion.
        _gameModelVersion = CryptoHelp.MD5(bytes.bytes, 0, bytes.bytes.Length);

        // With UsePDB set, a second asset is loaded and passed as the symbol stream so that the
        // interpreter can give source positions in stack traces.
        if (GameApplication.Instance.UsePDB)
        {
            TextAsset symbolBytes = await ResourceManager.Load<TextAsset>(ResourceConstant.gameSymbolName, ResourceConstant.gameSymbolName, UnloadLevel.UnloadIfNotUsed, true);
            MemoryStream p = new MemoryStream(symbolBytes.bytes);
            // The MdbReaderProvider is given in both branches; in the else branch the symbol
            // stream is null and only the assembly is read.
            appdomain.LoadAssembly(fs, p, new MdbReaderProvider());
            StartGame();
        }
        else
        {
            appdomain.LoadAssembly(fs, null, new MdbReaderProvider());
            StartGame();
        }
    }


    /// <summary>
    /// Runs once the assembly is in the domain; InvokeScriptMethod and GetProtoObject depend on the
    /// commandType it sets, so they must not be called before it completes.
    /// </summary>
    void StartGame()
    {
        Initialize();
        GameUtility.Debugger.Log(() =>
        {
            return "LoadModule HotFixILRunTime.dll done.";
        }, 1);
        // The cast yields null if GameModel.CommandHandle is not a script type, and every later
        // GetMethod call would then fail on commandType.
        commandType = appdomain.GetType("GameModel.CommandHandle") as ILType;
        // Calls the parameterless static GameMain.Start, which hands control to script code.
        DoStaticMethod("GameModel.GameMain", "Start");
    }

    ILType commandType;

    /// <summary>
    /// Resolves an opcode to a handler: on a cache miss it scans the static fields of
    /// Proto.GameModel.ClientMethod for a constant equal to the opcode and uses that field's name
    /// as the CommandHandle method name. For example, a constant of value 5 named Foo maps opcode 5
    /// to CommandHandle.Foo.
    /// </summary>
    MethodCache GetMethod(short opcode)
    {
        if (!methods.ContainsKey(opcode))
        {
            ILType messageInfo = appdomain.GetType("Proto.GameModel.ClientMethod") as ILType;
            foreach (var field in messageInfo.StaticFieldDefinitions)
            {
                // Fields without a constant are skipped; the constant is unboxed as short, so it
                // is compared by its numeric value.
                if (field.HasConstant && (short)field.Constant == opcode)
                {
                    // A constant with no method of the same name is passed over, and the scan goes
                    // on to later constants of the same value.
                    ILRuntime.CLR.Method.IMethod m = commandType.GetMethod(field.Name);
                    if (m != null)
                    {
                        methods[opcode] = new MethodCache(m)
                        {
                            methodName = field.Name,
                        };
                        // The first field whose name resolves to a method wins; later fields with
                        // the same value are ignored.
                        break;
                    }
                }
            }
        }

        // Checked again because the scan may have found nothing; in that case an error is logged
        // and the caller gets null.
        if (!methods.ContainsKey(opcode))
        {
            GameUtility.Debugger.LogError(() => { return "Can't find method of Opcode " + opcode; }, 1);
            return null;
        }

        return methods[opcode];
    }

    /// <summary>
    /// Runs the handler for an already decoded message; an unknown opcode is logged inside
    /// GetMethod and the message is then dropped without an exception.
    /// </summary>
    public void InvokeScriptMethod(ProtoMessage pm)
    {
        MethodCache mc = GetMethod(pm.Opcode);
        if (mc != null)
        {
            GameUtility.Debugger.Log(() =>
            {
                return "Starting Invoking command: " + pm.Opcode;
            }, 6);

            mc.Invoke(pm);

            GameUtility.Debugger.Log(() =>
            {
                return "End invoking command: " + pm.Opcode;
            }, 6);
        }
    }

    /// <summary>
    /// Builds a ProtoMessage from a raw buffer slice, decoding its payload with the handler's
    /// parameter type; unlike InvokeScriptMethod, an unknown opcode throws here.
    /// </summary>
    public ProtoMessage GetProtoObject(int id, short opcode, byte[] data, int startIndex, int length)
    {
        GameUtility.Debugger.Log(() => { return "Start GetProtoObject " + opcode + " " + DateTime.Now.TimeOfDay; }, 6);

        var mc = GetMethod(opcode);
        if (mc == null)
        {
            throw new Exception("GetProtoObject method not found " + opcode);
        }

        // Time is taken around the decode only, so the warning below reports just the time spent
        // in ReadFrom.
        System.DateTime st = DateTime.Now;
        object paramObject = mc.GetProtoObject(data, startIndex, length);
        // The size check uses the length of the whole buffer, not the length argument, so a short
        // slice of a buffer over 1024 bytes also logs its cost.
        if (data != null && data.Length > 1024)
        {
            GameUtility.Debugger.LogWarning(() =>
            {
                return "GetProtoObject " + mc.methodName + " cost " + (DateTime.Now - st).TotalMilliseconds + " ms l:" + length;
            }, 3);
        }

        GameUtility.Debugger.Log(() => { return "End GetProtoObject " + opcode + " " + DateTime.Now.TimeOfDay; }, 6);

        ProtoMessage protoMessage = new ProtoMessage()
        {
            Opcode = opcode,
            ID = id,
            Time = DateTime.Now,
            ParamObject = paramObject
        };

        // A three-parameter handler reads the raw bytes itself, so the buffer, start index and
        // length are stored on the message for MethodCache.Invoke to pass on; for other handlers
        // the decoded ParamObject is what Invoke uses.
        if (mc.ParametersCount == 3)
        {
            protoMessage.Data = data;
            protoMessage.StartIndex = startIndex;
            protoMessage.Length = length;
        }
        return protoMessage;
    }

    /// <summary>
    /// Holds one resolved handler and, for single-parameter handlers, the ReadFrom method of the
    /// parameter type used to decode payloads. Handlers with 0, 1 or 3 parameters are dispatched;
    /// with any other count Invoke does nothing.
    /// </summary>
    private class MethodCache : IHotFixMethodCache
    {
        ILRuntime.CLR.Method.IMethod method;
        /// <summary>
        /// Argument array for single-parameter handlers, allocated once and refilled on each
        /// Invoke.
        /// </summary>
        object[] paramArray;
        /// <summary>
        /// Argument array for ReadFrom, holding buffer, start index and length, reused on every
        /// decode of this cache instance.
        /// </summary>
        object[] readParamArray;
        public string methodName;

        /// <summary>
        /// ReadFrom(byte[], int, int) found on the parameter type or the nearest base type that
        /// declares it; it stays null when no type in the chain has it.
        /// </summary>
        ILRuntime.CLR.Method.IMethod readMethod;
        ILRuntime.CLR.TypeSystem.IType parameterType;

        public int ParametersCount
        {
            get { return method.ParameterCount; }
        }

        /// <summary>
        /// Prepares argument arrays for the handler's parameter count and, for single-parameter
        /// handlers, looks up ReadFrom with the byte[], int, int signature.
        /// </summary>
        public MethodCache(ILRuntime.CLR.Method.IMethod _method)
        {
            method = _method;
            if (method.ParameterCount == 1)
            {
                paramArray = new object[1];
                readParamArray = new object[3];

                parameterType = method.Parameters[0];
                List<ILRuntime.CLR.TypeSystem.IType> readMethodparameterTypes = new List<ILRuntime.CLR.TypeSystem.IType>();
                readMethodparameterTypes.Add(appdomain.GetType(typeof(Byte[]).FullName));
                readMethodparameterTypes.Add(appdomain.GetType(typeof(int).FullName));
                readMethodparameterTypes.Add(appdomain.GetType(typeof(int).FullName));

                // The first lookup is on the parameter type itself; if it fails, CheckReadMethod
                // retries along the base-type chain.
                readMethod = parameterType.GetMethod("ReadFrom", readMethodparameterTypes, null);
                CheckReadMethod(parameterType, "ReadFrom", readMethodparameterTypes);
            }
            else if (method.ParameterCount == 3)
            {
                // Allocated here, but Invoke builds a fresh local array for three-parameter
                // handlers.
                paramArray = new object[3];
            }
        }

        /// <summary>
        /// Walks from the given type up through BaseType until a method matches or the chain ends;
        /// it does nothing once readMethod is already set, so a direct hit in the constructor stops
        /// it at once.
        /// </summary>
        void CheckReadMethod(ILRuntime.CLR.TypeSystem.IType type, string name, List<ILRuntime.CLR.TypeSystem.IType> readMethodparameterTypes)
        {
            while (type != null && readMethod == null)
            {
                readMethod = type.GetMethod(name, readMethodparameterTypes, null);
                type = type.BaseType;
            }
        }

        /// <summary>
        /// For single-parameter handlers it creates a fresh script instance of the parameter type
        /// and fills it by invoking ReadFrom on it with the buffer slice; for every other parameter
        /// count it returns null.
        /// </summary>
        public object GetProtoObject(byte[] data, int startIndex, int length)
        {
            object paramObject = null;
            if (method.ParameterCount == 1)
            {
                try
                {
                    var paramType = method.Parameters[0];
                    // Instantiated by full name, so each call yields a new object that the handler
                    // later receives as ParamObject.
                    paramObject = appdomain.Instantiate(paramType.FullName);


                    readParamArray[0] = data;
                    readParamArray[1] = startIndex;
                    readParamArray[2] = length;
                    // ReadFrom is invoked as an instance method on the new object, and any return
                    // value is ignored; the object itself carries the decoded data.
                    appdomain.Invoke(readMethod, paramObject, readParamArray);
                    return paramObject;
                }
                catch (Exception exception)
                {
                    // On failure the exception is logged with the type and slice bounds, and the
                    // method returns whatever paramObject holds: null if instantiation failed, or
                    // a partly filled object if ReadFrom threw.
                    GameUtility.Debugger.LogWarning(() =>
                    {
                        return "parameterType: " + parameterType.FullName + " data:" + data.Length + " si:" + startIndex + " l:" + length + "    exception: " + exception;
                    }, 0);
                }

            }
            return paramObject;
        }

        /// <summary>
        /// Handlers are always invoked as static methods with a null instance; the argument source
        /// depends on the parameter count fixed when the cache was built.
        /// </summary>
        public void Invoke(ProtoMessage pm)
        {
            if (method.ParameterCount == 0)
            {
                appdomain.Invoke(method, null, null);
            }
            else if (method.ParameterCount == 1)
            {
                // The decoded object from GetProtoObject is placed into the reused array before
                // each call.
                paramArray[0] = pm.ParamObject;
                appdomain.Invoke(method, null, paramArray);
            }
            else if (method.ParameterCount == 3)
            {
                // This local array shadows the field, so each three-parameter call gets its own
                // array filled from the message's buffer, start index and length.
                object[] paramArray = new object[3];
                paramArray[0] = pm.Data;
                paramArray[1] = pm.StartIndex;
                paramArray[2] = pm.Length;

                appdomain.Invoke(method, null, paramArray);
            }
        }
    }

    /// <summary>
    /// Invokes a static script method with no parameters; the 0 passed to GetMethod selects the
    /// overload with zero parameters, and the method's return value is passed back.
    /// </summary>
    public object DoStaticMethod(string type, string method)
    {
        var methodInfo = appdomain.GetType(type).GetMethod(method, 0);

        return appdomain.Invoke(methodInfo, null, null);
    }

    /// <summary>
    /// Replaces Debug.Log(string) for interpreted code: it pops the one argument, frees its slot,
    /// and forwards the message with the interpreter's current stack trace to Debugger.Log at level
    /// 0.
    /// </summary>
    unsafe public static StackObject* DLog(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
    {
        AppDomain __domain = __intp.AppDomain;
        StackObject* ptr_of_this_method;
        // The return pointer is one slot below the stack top because the single argument is
        // consumed and nothing is pushed for the void result.
        StackObject* __ret = ILIntepreter.Minus(__esp, 1);

        ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
        object message = StackObject.ToObject(ptr_of_this_method, __domain, __mStack);
        // The argument slot is freed after its value is read, so the object reference is no longer
        // held on the managed stack.
        __intp.Free(ptr_of_this_method);

        // The trace comes from the interpreter's debug service, so it shows script frames rather
        // than the native call stack.
        string stackTrace = __domain.DebugService.GetStackTrance(__intp);

        GameUtility.Debugger.Log(() =>
        {
            return message + "\n" + stackTrace;
        }, 0);

        return __ret;
    }

    /// <summary>
    /// Same stack handling as DLog, forwarding to Debugger.LogWarning.
    /// </summary>
    unsafe public static StackObject* DLogWarning(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
    {
        AppDomain __domain = __intp.AppDomain;
        StackObject* ptr_of_this_method;
        StackObject* __ret = ILIntepreter.Minus(__esp, 1);

        ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
        object message = StackObject.ToObject(ptr_of_this_method, __domain, __mStack);
        __intp.Free(ptr_of_this_method);

        string stackTrace = __domain.DebugService.GetStackTrance(__intp);

        GameUtility.Debugger.LogWarning(() =>
        {
            return message + "\n" + stackTrace;
        }, 0);

        return __ret;
    }

    /// <summary>
    /// Same stack handling as DLog, forwarding to Debugger.LogError.
    /// </summary>
    unsafe public static StackObject* DLogError(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
    {
        AppDomain __domain = __intp.AppDomain;
        StackObject* ptr_of_this_method;
        StackObject* __ret = ILIntepreter.Minus(__esp, 1);

        ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
        object message = StackObject.ToObject(ptr_of_this_method, __domain, __mStack);
        __intp.Free(ptr_of_this_method);

        string stackTrace = __domain.DebugService.GetStackTrance(__intp);

        GameUtility.Debugger.LogError(() =>
        {
            return message + "\n" + stackTrace;
        }, 0);

        return __ret;
    }

    /// <summary>
    /// Replaces Debugger.Log(Func&lt;string&gt;, int) for interpreted code; it pops two arguments,
    /// so the returned pointer is two slots below the stack top.
    /// </summary>
    unsafe public static StackObject* DHLog(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
    {
        AppDomain __domain = __intp.AppDomain;
        StackObject* __ret = ILIntepreter.Minus(__esp, 2);
        StackObject* ptr_of_this_method;

        // Arguments are pushed in order, so the last one, the int, is at the top slot and the Func
        // is one slot below it.
        ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
        int index = ptr_of_this_method->Value;

        // CheckCLRTypes turns the stack value into a CLR Func<string> the native code can call,
        // for example a script lambda converted through the registered delegates.
        ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
        System.Func<System.String> a = (System.Func<System.String>)typeof(System.Func<System.String>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
        __intp.Free(ptr_of_this_method);

        // The message is built at once and passed to the single-string Log overload together with
        // the stack trace; the popped int is read but not passed on.
        GameUtility.Debugger.Log(a() + "\n" + __domain.DebugService.GetStackTrance(__intp));

        return __ret;
    }

    /// <summary>
    /// Same two-argument stack handling as DHLog, but the message stays lazy and the popped int is
    /// passed on to LogWarning.
    /// </summary>
    unsafe public static StackObject* DHWarning(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
    {
        AppDomain __domain = __intp.AppDomain;
        StackObject* __ret = ILIntepreter.Minus(__esp, 2);
        StackObject* ptr_of_this_method;

        ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
        int index = ptr_of_this_method->Value;

        ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
        System.Func<System.String> a = (System.Func<System.String>)typeof(System.Func<System.String>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
        __intp.Free(ptr_of_this_method);

        GameUtility.Debugger.LogWarning(WrapStackTrace(a, __domain, __intp), index);

        return __ret;
    }

    /// <summary>
    /// Wraps a message func so that the stack trace is appended only when the logger calls it; the
    /// trace is read at that moment, not when the redirect ran.
    /// </summary>
    private static System.Func<String> WrapStackTrace(Func<string> f, AppDomain __domain, ILIntepreter __intp)
    {
        return new System.Func<String>(() =>
        {
            return f() + "\n" + __domain.DebugService.GetStackTrance(__intp);
        });
    }

    /// <summary>
    /// Same as DHWarning, forwarding to Debugger.LogError with the popped int.
    /// </summary>
    unsafe public static StackObject* DHError(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
    {
        AppDomain __domain = __intp.AppDomain;
        StackObject* __ret = ILIntepreter.Minus(__esp, 2);
        StackObject* ptr_of_this_method;

        ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
        int index = ptr_of_this_method->Value;

        ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
        System.Func<System.String> a = (System.Func<System.String>)typeof(System.Func<System.String>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
        __intp.Free(ptr_of_this_method);

        GameUtility.Debugger.LogError(WrapStackTrace(a, __domain, __intp), index);

        return __ret;
    }

    /// <summary>
    /// Replaces Activator.CreateInstance&lt;T&gt;() for interpreted code; it takes no arguments, so
    /// the new object is pushed at esp and the pointer after it is returned.
    /// </summary>
    unsafe public static StackObject* CreateInstance(ILIntepreter intp, StackObject* esp, IList<object> mStack, CLRMethod method, bool isNewObj)
    {
        ILRuntime.CLR.TypeSystem.IType[] genericArguments = method.GenericArguments;
        if (genericArguments != null && genericArguments.Length == 1)
        {
            ILRuntime.CLR.TypeSystem.IType type = genericArguments[0];

            // A script type must be created through the interpreter, since Activator cannot build
            // it; a CLR type is created with its parameterless constructor through TypeForCLR.
            if (type is ILRuntime.CLR.TypeSystem.ILType)
            {
                return ILIntepreter.PushObject(esp, mStack, ((ILRuntime.CLR.TypeSystem.ILType)type).Instantiate());
            }
            else
            {
                return ILIntepreter.PushObject(esp, mStack, System.Activator.CreateInstance(type.TypeForCLR));
            }
        }

        // Reached when the call has no generic arguments or more than one, which CreateInstance<T>
        // never supplies.
        throw new EntryPointNotFoundException();
    }

    /// <summary>
    /// Creates a script object by full type name; any failure, such as an unknown name, yields null
    /// instead of an exception.
    /// </summary>
    public object CreateInstance(string fullName)
    {
        try
        {
            return appdomain.Instantiate(fullName);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Copies the values of a flat JSON object onto the fields of a script instance by name; o must
    /// be an ILTypeInstance, and keys with no matching instance field are skipped.
    /// </summary>
    public void DeserializeObject(JsonObject jo, object o)
    {
        // ReflectionType exposes the script type through System.Reflection, so FieldInfo.SetValue
        // can write the instance's fields.
        Type t = ((ILTypeInstance)o).Type.ReflectionType;
        foreach (var key in jo)
        {
            FieldInfo f = t.GetField(key.Key, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (f != null)
            {
                // The cast sits outside the try, so a nested object or array value makes the
                // method throw at that key.
                object val = ((JsonPrimitive)(key.Value)).Value;
                // 类型跟CSharp不一致的一些特殊处理
                try
                {
                    // Enum, bool, int and string fields take the primitive value unchanged; null
                    // values are assigned unconverted; every other field type is converted first.
                    if (val != null && !(f.FieldType.IsEnum ||
                        f.FieldType == typeof(bool) ||
                        f.FieldType == typeof(int) ||
                        f.FieldType == typeof(string)))
                    {
                        // Double and float get dedicated conversions; for example a JSON 3
                        // assigned to a float field becomes 3f through Convert.ToSingle.
                        if (f.FieldType == typeof(double))
                        {
                            val = Convert.ToDouble(val);
                        }
                        else if (f.FieldType == typeof(float))
                        {
                            val = Convert.ToSingle(val);
                        }
                        else
                        {
                            val = Convert.ChangeType(val, f.FieldType);
                        }
                    }
                    // Fields before a failing key keep the values already set, since each field is
                    // written as soon as it is converted.
                    f.SetValue(o, val);
                }
                catch
                {
                    // If conversion or assignment failed, the raw value is tried once more; an
                    // exception here leaves the method.
                    f.SetValue(o, val);
                }
            }
        }
    }
}
