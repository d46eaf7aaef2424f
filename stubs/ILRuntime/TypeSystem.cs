// Stands in for ILRuntime's type system (IType, ILType, IMethod, CLRMethod, ILTypeInstance) over CLR reflection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Intepreter;
using Mono.Cecil;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace ILRuntime.CLR.TypeSystem
{
    public interface IType
    {
        string FullName { get; }
        Type TypeForCLR { get; }
        IType BaseType { get; }
        IMethod GetMethod(string name, int paramCount = -1);
        IMethod GetMethod(string name, List<IType> param, IType[] genericArguments);
    }

    public class CLRType : IType
    {
        protected const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        protected AppDomain domain;

        public CLRType(Type type, AppDomain domain)
        {
            TypeForCLR = type;
            this.domain = domain;
        }

        public Type TypeForCLR { get; }

        public string FullName
        {
            get { return TypeForCLR.FullName; }
        }

        public IType BaseType
        {
            get { return TypeForCLR.BaseType == null ? null : domain.GetType(TypeForCLR.BaseType); }
        }

        public IMethod GetMethod(string name, int paramCount = -1)
        {
            MethodInfo m = TypeForCLR.GetMethods(All).FirstOrDefault(i => i.Name == name && (paramCount < 0 || i.GetParameters().Length == paramCount));
            // Methods of module types also come back as CLRMethod wrapping the running MethodInfo,
            // where ILRuntime returns an ILMethod for script types.
            return m == null ? null : new CLRMethod(m, domain);
        }

        public IMethod GetMethod(string name, List<IType> param, IType[] genericArguments)
        {
            // genericArguments is ignored, so a generic method is not closed over them as
            // ILRuntime does.
            MethodInfo m = TypeForCLR.GetMethod(name, All, null, param.Select(p => p.TypeForCLR).ToArray(), null);
            return m == null ? null : new CLRMethod(m, domain);
        }
    }

    /// <summary>
    /// A type of the loaded module: its Cecil definition beside the CLR type that runs it.
    /// </summary>
    public class ILType : CLRType
    {
        private TypeDefinition definition;

        public ILType(Type type, TypeDefinition definition, AppDomain domain) : base(type, domain)
        {
            this.definition = definition;
        }

        public List<FieldDefinition> StaticFieldDefinitions
        {
            get { return definition.Fields.Where(f => f.IsStatic).ToList(); }
        }

        public Type ReflectionType
        {
            get { return new ILRuntimeType(TypeForCLR); }
        }

        public ILTypeInstance Instantiate()
        {
            return new ILTypeInstance(this, Activator.CreateInstance(TypeForCLR, true));
        }
    }

    /// <summary>
    /// Its fields get and set the object that an ILTypeInstance wraps.
    /// </summary>
    public class ILRuntimeType : TypeDelegator
    {
        public ILRuntimeType(Type type) : base(type)
        {
        }

        /// <summary>
        /// Only GetField is redirected; GetMethod, GetProperty and GetFields give the inner type's
        /// raw members, which don't unwrap an ILTypeInstance as ILRuntime's members do.
        /// </summary>
        public override FieldInfo GetField(string name, BindingFlags bindingAttr)
        {
            FieldInfo field = typeImpl.GetField(name, bindingAttr);
            return field == null ? null : new ILRuntimeFieldInfo(field);
        }
    }

    public class ILRuntimeFieldInfo : FieldInfo
    {
        private FieldInfo inner;

        public ILRuntimeFieldInfo(FieldInfo field)
        {
            inner = field;
        }

        public override System.Reflection.FieldAttributes Attributes { get { return inner.Attributes; } }
        public override RuntimeFieldHandle FieldHandle { get { return inner.FieldHandle; } }
        public override Type FieldType { get { return inner.FieldType; } }
        public override Type DeclaringType { get { return inner.DeclaringType; } }
        public override string Name { get { return inner.Name; } }
        public override Type ReflectedType { get { return inner.ReflectedType; } }
        public override object[] GetCustomAttributes(bool inherit) { return inner.GetCustomAttributes(inherit); }
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return inner.GetCustomAttributes(attributeType, inherit); }
        public override bool IsDefined(Type attributeType, bool inherit) { return inner.IsDefined(attributeType, inherit); }

        public override object GetValue(object obj)
        {
            return inner.GetValue(Utils.Extensions.Unwrap(obj));
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, CultureInfo culture)
        {
            inner.SetValue(Utils.Extensions.Unwrap(obj), value, invokeAttr, binder, culture);
        }
    }
}

namespace ILRuntime.CLR.Method
{
    public interface IMethod
    {
        int ParameterCount { get; }
        List<TypeSystem.IType> Parameters { get; }
    }

    public class CLRMethod : IMethod
    {
        public CLRMethod(MethodInfo method, AppDomain domain)
        {
            MethodInfo = method;
            Parameters = method.GetParameters().Select(p => domain.GetType(p.ParameterType)).ToList();
            GenericArguments = method.GetGenericArguments().Select(domain.GetType).ToArray();
        }

        public MethodInfo MethodInfo { get; }

        public List<TypeSystem.IType> Parameters { get; }

        public TypeSystem.IType[] GenericArguments { get; }

        public int ParameterCount
        {
            get { return Parameters.Count; }
        }
    }
}

namespace ILRuntime.Runtime.Intepreter
{
    public class ILTypeInstance
    {
        public ILTypeInstance(CLR.TypeSystem.ILType type, object instance)
        {
            Type = type;
            // Holds a real CLR object of the module type, where ILRuntime's instance stores the
            // field values itself.
            CLRInstance = instance;
        }

        public CLR.TypeSystem.ILType Type { get; }

        public object CLRInstance { get; }
    }
}
