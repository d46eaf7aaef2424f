// Stands in for ILRuntime's AppDomain: reads the module with Mono.Cecil and runs it on the CLR instead of interpreting it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ILRuntime.Runtime.Enviorment
{
    public unsafe delegate StackObject* CLRRedirectionDelegate(ILIntepreter intp, StackObject* esp, IList<object> mStack, CLRMethod method, bool isNewObj);

    public class AppDomain
    {
        private ModuleDefinition module;
        private Assembly assembly;
        private Dictionary<Type, IType> types = new Dictionary<Type, IType>();
        private Dictionary<Type, CrossBindingAdaptor> crossBindingAdaptors = new Dictionary<Type, CrossBindingAdaptor>();
        private Dictionary<Type, ValueTypeBinder> valueTypeBinders = new Dictionary<Type, ValueTypeBinder>();
        private Dictionary<MethodBase, CLRRedirectionDelegate> redirections = new Dictionary<MethodBase, CLRRedirectionDelegate>();

        public DelegateManager DelegateManager { get; } = new DelegateManager();

        public DebugService DebugService { get; } = new DebugService();

        /// <summary>
        /// Cecil reads the module's definitions (constants, static fields); the CLR loads the same bytes to run them.
        /// </summary>
        public void LoadAssembly(Stream stream, Stream symbol, ISymbolReaderProvider symbolReader)
        {
            MemoryStream bytes = new MemoryStream();
            stream.CopyTo(bytes);
            bytes.Position = 0;
            ReaderParameters parameters = new ReaderParameters();
            if (symbol != null)
            {
                parameters.ReadSymbols = true;
                parameters.SymbolStream = symbol;
                parameters.SymbolReaderProvider = symbolReader;
            }
            module = ModuleDefinition.ReadModule(bytes, parameters);
            assembly = Assembly.Load(bytes.ToArray());
        }

        public IType GetType(string fullName)
        {
            Type type = (assembly == null ? null : assembly.GetType(fullName)) ?? Type.GetType(fullName);
            return type == null ? null : GetType(type);
        }

        public IType GetType(Type type)
        {
            IType result;
            if (!types.TryGetValue(type, out result))
            {
                if (type.Assembly == assembly)
                    result = new ILType(type, module.GetType(type.FullName.Replace('+', '/')), this);
                else
                    result = new CLRType(type, this);
                types[type] = result;
            }
            return result;
        }

        public ILTypeInstance Instantiate(string type)
        {
            return ((ILType)GetType(type)).Instantiate();
        }

        /// <summary>
        /// Script objects are handed to the CLR method as the objects they wrap.
        /// </summary>
        public object Invoke(IMethod m, object instance, params object[] p)
        {
            object[] args = p == null ? null : p.Select(ILRuntime.CLR.Utils.Extensions.Unwrap).ToArray();
            return ((CLRMethod)m).MethodInfo.Invoke(ILRuntime.CLR.Utils.Extensions.Unwrap(instance), args);
        }

        /// <summary>
        /// Adaptors, binders and redirections are only stored and never read, so registering them
        /// changes nothing here; ILRuntime uses them for script subclasses of CLR types, value-type
        /// passing and replacing CLR calls.
        /// </summary>
        public void RegisterCrossBindingAdaptor(CrossBindingAdaptor adaptor)
        {
            crossBindingAdaptors[adaptor.BaseCLRType] = adaptor;
        }

        public void RegisterValueTypeBinder(Type t, ValueTypeBinder binder)
        {
            valueTypeBinders[t] = binder;
        }

        public void RegisterCLRMethodRedirection(MethodBase mi, CLRRedirectionDelegate func)
        {
            redirections[mi] = func;
        }
    }

    public class DelegateManager
    {
        /// <summary>
        /// Delegate types and convertors are only recorded; ILRuntime needs them to turn script
        /// methods into CLR delegates, while here the delegates are plain CLR ones.
        /// </summary>
        private List<Type> methodDelegates = new List<Type>();
        private List<Type> functionDelegates = new List<Type>();
        private Dictionary<Type, Func<Delegate, Delegate>> convertors = new Dictionary<Type, Func<Delegate, Delegate>>();

        public void RegisterMethodDelegate<T1>() { methodDelegates.Add(typeof(Action<T1>)); }
        public void RegisterMethodDelegate<T1, T2>() { methodDelegates.Add(typeof(Action<T1, T2>)); }
        public void RegisterMethodDelegate<T1, T2, T3>() { methodDelegates.Add(typeof(Action<T1, T2, T3>)); }
        public void RegisterMethodDelegate<T1, T2, T3, T4>() { methodDelegates.Add(typeof(Action<T1, T2, T3, T4>)); }
        public void RegisterFunctionDelegate<TResult>() { functionDelegates.Add(typeof(Func<TResult>)); }
        public void RegisterFunctionDelegate<T1, TResult>() { functionDelegates.Add(typeof(Func<T1, TResult>)); }
        public void RegisterFunctionDelegate<T1, T2, TResult>() { functionDelegates.Add(typeof(Func<T1, T2, TResult>)); }

        public void RegisterDelegateConvertor<T>(Func<Delegate, Delegate> action)
        {
            convertors[typeof(T)] = action;
        }
    }

    public abstract class CrossBindingAdaptor
    {
        public abstract Type BaseCLRType { get; }
    }

    public abstract class ValueTypeBinder
    {
    }

    /// <summary>
    /// The module runs on the CLR, so the trace of a call is the CLR's.
    /// </summary>
    public class DebugService
    {
        public string GetStackTrance(ILIntepreter intp)
        {
            // The intp argument is ignored, and skipping frame 1 leaves this method out of the
            // trace.
            return new System.Diagnostics.StackTrace(1, true).ToString();
        }
    }
}
