// Stand-in for the hot-update interpreter's (CLRSharp) type model: ICLRType, methods, fields, parameter lists,
// interpreted instances and VBox. System types are reflected and called for real; types from LoadModule are
// modelled from Mono.Cecil: their fields, and a parameterless .ctor giving default values (simple constants from
// its IL: ldc, ldstr, ldnull, or newobj without arguments, then stfld). Their other method bodies are not run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace CLRSharp
{
    public interface ICLRType
    {
        CLRSharp_Environment env { get; }
        string Name { get; }
        string FullName { get; }
        /// <summary>The system type values of this type have: CLRSharp_Instance for an interpreted class, and
        /// for lists, dictionaries and arrays of interpreted classes e.g. List&lt;CLRSharp_Instance&gt;.</summary>
        Type TypeForSystem { get; }
        /// <summary>Generic arguments in order, or an array's element type.</summary>
        ICLRType[] SubTypes { get; }
        IMethod GetMethod(string funcname, MethodParamList types);
        IField GetField(string name);
        string[] GetFieldNames();
    }

    public interface ICLRType_Sharp : ICLRType
    {
        TypeDefinition type_CLRSharp { get; }
    }

    public interface IMethod
    {
        object Invoke(ThreadContext context, object _this, object[] _params);
        /// <summary>With boxValueResult, a primitive result comes back in a VBox, as the interpreter's stack
        /// holds it.</summary>
        object Invoke(ThreadContext context, object _this, object[] _params, bool boxValueResult);
    }

    public interface IField
    {
        string Name { get; }
        ICLRType FieldType { get; }
        bool isStatic { get; }
    }

    /// <summary>Parameter types in order; an empty list selects the parameterless overload.</summary>
    public class MethodParamList : List<ICLRType>
    {
        MethodParamList(IEnumerable<ICLRType> types) : base(types) { }

        public static MethodParamList constEmpty() { return new MethodParamList(new ICLRType[0]); }

        public static MethodParamList Make(params ICLRType[] types) { return new MethodParamList(types ?? new ICLRType[0]); }
    }

    /// <summary>A value-type value as the interpreter keeps it.</summary>
    public class VBox
    {
        readonly object value;

        public VBox(object value) { this.value = value; }

        public object BoxDefine() { return value; }

        public override string ToString() { return Convert.ToString(value, CultureInfo.InvariantCulture); }
    }

    /// <summary>An object of an interpreted class: its type and its field values by name.</summary>
    public class CLRSharp_Instance
    {
        public readonly ICLRType_Sharp type;
        public readonly Dictionary<string, object> Fields = new Dictionary<string, object>();

        public CLRSharp_Instance(ICLRType_Sharp type) { this.type = type; }

        public override string ToString() { return type.FullName; }
    }

    /// <summary>A system type, reflected; composed types from a module carry their Cecil name and SubTypes.</summary>
    public class Type_Common_System : ICLRType
    {
        public CLRSharp_Environment env { get; private set; }
        public Type TypeForSystem { get; private set; }
        readonly string fullName;
        ICLRType[] subTypes;

        public Type_Common_System(CLRSharp_Environment env, Type type, string fullName, ICLRType[] subTypes)
        {
            this.env = env;
            TypeForSystem = type;
            this.fullName = fullName;
            this.subTypes = subTypes;
        }

        public string Name { get { return TypeForSystem.Name; } }
        public string FullName { get { return fullName ?? TypeForSystem.FullName; } }

        public ICLRType[] SubTypes
        {
            get
            {
                if (subTypes == null)
                {
                    Type[] args = TypeForSystem.HasElementType ? new[] { TypeForSystem.GetElementType() }
                        : TypeForSystem.IsGenericType ? TypeForSystem.GetGenericArguments() : new Type[0];
                    subTypes = Array.ConvertAll(args, t => env.GetType(t));
                }
                return subTypes;
            }
        }

        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
            | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        /// <summary>The overload whose parameter types are the list's, in order (else one they can be passed to);
        /// ".ctor" gives a constructor. Null when none fits.</summary>
        public IMethod GetMethod(string funcname, MethodParamList types)
        {
            types = types ?? MethodParamList.constEmpty();
            MethodBase[] candidates = funcname == ".ctor"
                ? (MethodBase[])TypeForSystem.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                : Array.FindAll(TypeForSystem.GetMethods(All), m => m.Name == funcname && !m.IsGenericMethodDefinition);
            for (int pass = 0; pass < 2; pass++)
                foreach (MethodBase m in candidates)
                    if (Fits(m.GetParameters(), types, pass == 1))
                        return new Method_System(this, m);
            if (funcname == ".ctor" && types.Count == 0 && TypeForSystem.IsValueType)
                return new Method_System(this, null);
            return null;
        }

        static bool Fits(ParameterInfo[] ps, MethodParamList types, bool assignable)
        {
            if (ps.Length != types.Count) return false;
            for (int i = 0; i < ps.Length; i++)
            {
                Type want = types[i] == null ? null : types[i].TypeForSystem;
                if (want == null) return false;
                if (ps[i].ParameterType != want && !(assignable && ps[i].ParameterType.IsAssignableFrom(want))) return false;
            }
            return true;
        }

        public IField GetField(string name)
        {
            FieldInfo f = TypeForSystem.GetField(name, All);
            return f == null ? null : new Field_System(this, f);
        }

        public string[] GetFieldNames()
        {
            return Array.ConvertAll(TypeForSystem.GetFields(All), f => f.Name);
        }

        public override string ToString() { return FullName; }
    }

    class Method_System : IMethod
    {
        readonly MethodBase method; // null: a value type's default constructor
        public ICLRType DeclaringType { get; private set; }

        public Method_System(ICLRType type, MethodBase method)
        {
            DeclaringType = type;
            this.method = method;
        }

        public object Invoke(ThreadContext context, object _this, object[] _params)
        {
            return Invoke(context, _this, _params, false);
        }

        public object Invoke(ThreadContext context, object _this, object[] _params, bool boxValueResult)
        {
            object[] args = _params == null ? new object[0] : Array.ConvertAll(_params, p => p is VBox ? ((VBox)p).BoxDefine() : p);
            object result;
            try
            {
                if (method == null) result = Activator.CreateInstance(DeclaringType.TypeForSystem);
                else if (method is ConstructorInfo && _this == null) result = ((ConstructorInfo)method).Invoke(args);
                else result = method.Invoke(method.IsStatic ? null : _this, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (boxValueResult && result != null && result.GetType().IsPrimitive) return new VBox(result);
            return result;
        }
    }

    class Field_System : IField
    {
        readonly ICLRType owner;
        readonly FieldInfo member;

        public Field_System(ICLRType owner, FieldInfo member)
        {
            this.owner = owner;
            this.member = member;
        }

        public string Name { get { return member.Name; } }
        public ICLRType FieldType { get { return owner.env.GetType(member.FieldType); } }
        public bool isStatic { get { return member.IsStatic; } }
    }

    /// <summary>A class from a module read by LoadModule.</summary>
    public class Type_Common_CLRSharp : ICLRType_Sharp
    {
        public CLRSharp_Environment env { get; private set; }
        public TypeDefinition type_CLRSharp { get; private set; }

        public Type_Common_CLRSharp(CLRSharp_Environment env, TypeDefinition def)
        {
            this.env = env;
            type_CLRSharp = def;
        }

        public string Name { get { return type_CLRSharp.Name; } }
        public string FullName { get { return type_CLRSharp.FullName; } }
        public Type TypeForSystem { get { return typeof(CLRSharp_Instance); } }
        public ICLRType[] SubTypes { get { return new ICLRType[0]; } }

        /// <summary>The interpreted base class, if any.</summary>
        public Type_Common_CLRSharp BaseType
        {
            get { return type_CLRSharp.BaseType == null ? null : env.GetType(type_CLRSharp.BaseType) as Type_Common_CLRSharp; }
        }

        /// <summary>Fields of this class and its interpreted bases, the bases' first.</summary>
        public string[] GetFieldNames()
        {
            var names = new List<string>();
            Type_Common_CLRSharp b = BaseType;
            if (b != null) names.AddRange(b.GetFieldNames());
            foreach (FieldDefinition f in type_CLRSharp.Fields)
                if (!names.Contains(f.Name)) names.Add(f.Name);
            return names.ToArray();
        }

        public IField GetField(string name)
        {
            foreach (FieldDefinition f in type_CLRSharp.Fields)
                if (f.Name == name) return new Field_CLRSharp(this, f);
            Type_Common_CLRSharp b = BaseType;
            return b == null ? null : b.GetField(name);
        }

        /// <summary>".ctor" with no parameters gives the constructor that sets default values; other methods
        /// are found but not run.</summary>
        public IMethod GetMethod(string funcname, MethodParamList types)
        {
            int count = types == null ? 0 : types.Count;
            // The arguments and boxValueResult are ignored here: the result is only default field
            // values, whereas CLRSharp executes the constructor's IL with its arguments.
            if (funcname == ".ctor" && count == 0) return new Method_CLRSharpCtor(this);
            foreach (MethodDefinition m in type_CLRSharp.Methods)
                if (m.Name == funcname && m.Parameters.Count == count) return new Method_CLRSharpBody(this, m);
            return null;
        }

        /// <summary>Sets every instance field to its type default, then the simple constants the parameterless
        /// constructors (the bases' first) store.</summary>
        internal void InitFields(CLRSharp_Instance inst, int depth)
        {
            Type_Common_CLRSharp b = BaseType;
            if (b != null) b.InitFields(inst, depth);
            foreach (FieldDefinition f in type_CLRSharp.Fields)
            {
                if (f.IsStatic) continue;
                ICLRType ft = env.GetType(f.FieldType);
                Type sys = ft == null ? null : ft.TypeForSystem;
                inst.Fields[f.Name] = sys != null && sys.IsValueType ? Activator.CreateInstance(sys) : null;
            }
            MethodDefinition ctor = null;
            foreach (MethodDefinition m in type_CLRSharp.Methods)
                if (m.IsConstructor && !m.IsStatic && !m.HasParameters) ctor = m;
            if (ctor == null || !ctor.HasBody) return;
            var code = ctor.Body.Instructions;
            for (int i = 0; i < code.Count; i++)
            {
                var fr = code[i].Operand as FieldReference;
                if (code[i].OpCode != OpCodes.Stfld || fr == null) continue;
                int j = i - 1;
                while (j > 0 && code[j].OpCode.Name.StartsWith("conv.")) j--;
                object value;
                // A constant is copied only when it directly follows ldarg.0, with any conv.*
                // skipped. For example, ldarg.0; ldc.i4.5; stfld count gives count = 5, but
                // ldarg.0; ldarg.1; stfld count leaves count at its default, where CLRSharp would
                // evaluate the full constructor.
                if (j < 1 || code[j - 1].OpCode != OpCodes.Ldarg_0 || !Constant(code[j], depth, out value)) continue;
                IField field = GetField(fr.Name);
                if (field == null || field.isStatic) continue;
                inst.Fields[fr.Name] = Coerce(value, field.FieldType == null ? null : field.FieldType.TypeForSystem);
            }
        }

        bool Constant(Instruction ins, int depth, out object value)
        {
            value = null;
            OpCode op = ins.OpCode;
            if (op == OpCodes.Ldnull) return true;
            if (op == OpCodes.Ldstr || op == OpCodes.Ldc_I4 || op == OpCodes.Ldc_I8 || op == OpCodes.Ldc_R4 || op == OpCodes.Ldc_R8)
                value = ins.Operand;
            else if (op == OpCodes.Ldc_I4_S) value = (int)(sbyte)ins.Operand;
            else if (op == OpCodes.Ldc_I4_M1) value = -1;
            else if (op.Code >= Code.Ldc_I4_0 && op.Code <= Code.Ldc_I4_8) value = op.Code - Code.Ldc_I4_0;
            else if (op == OpCodes.Newobj && ((MethodReference)ins.Operand).Parameters.Count == 0 && depth < 8)
            {
                ICLRType t = env.GetType(((MethodReference)ins.Operand).DeclaringType);
                var sharp = t as Type_Common_CLRSharp;
                if (sharp != null) value = new Method_CLRSharpCtor(sharp).Create(null, depth + 1);
                else if (t != null) value = Activator.CreateInstance(t.TypeForSystem, true);
                else return false;
            }
            else return false;
            return true;
        }

        static object Coerce(object value, Type target)
        {
            if (value == null || target == null || target.IsInstanceOfType(value)) return value;
            if (target == typeof(bool)) return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            if (target.IsPrimitive) return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            return value;
        }

        public override string ToString() { return FullName; }
    }

    class Field_CLRSharp : IField
    {
        readonly Type_Common_CLRSharp owner;
        readonly FieldDefinition member;

        public Field_CLRSharp(Type_Common_CLRSharp owner, FieldDefinition member)
        {
            this.owner = owner;
            this.member = member;
        }

        public string Name { get { return member.Name; } }
        public ICLRType FieldType { get { return owner.env.GetType(member.FieldType); } }
        public bool isStatic { get { return member.IsStatic; } }
    }

    /// <summary>An interpreted class's parameterless constructor: fills the given instance, or a new one when
    /// none is given, with the default field values.</summary>
    class Method_CLRSharpCtor : IMethod
    {
        readonly Type_Common_CLRSharp type;

        public Method_CLRSharpCtor(Type_Common_CLRSharp type) { this.type = type; }

        public object Invoke(ThreadContext context, object _this, object[] _params)
        {
            return Create(_this as CLRSharp_Instance, 0);
        }

        public object Invoke(ThreadContext context, object _this, object[] _params, bool boxValueResult)
        {
            return Create(_this as CLRSharp_Instance, 0);
        }

        internal CLRSharp_Instance Create(CLRSharp_Instance inst, int depth)
        {
            inst = inst ?? new CLRSharp_Instance(type);
            type.InitFields(inst, depth);
            return inst;
        }
    }

    /// <summary>Any other method of an interpreted class: found, but its body is not run.</summary>
    class Method_CLRSharpBody : IMethod
    {
        readonly Type_Common_CLRSharp type;
        readonly MethodDefinition method;

        public Method_CLRSharpBody(Type_Common_CLRSharp type, MethodDefinition method)
        {
            this.type = type;
            this.method = method;
        }

        public object Invoke(ThreadContext context, object _this, object[] _params)
        {
            return Invoke(context, _this, _params, false);
        }

        public object Invoke(ThreadContext context, object _this, object[] _params, bool boxValueResult)
        {
            // Unlike CLRSharp, which interprets the method's IL, every call here throws, so a
            // method GetMethod found fails only when it is invoked.
            throw new NotSupportedException(type.FullName + "::" + method.Name + ": interpreted method bodies are not run by this stand-in");
        }
    }
}
