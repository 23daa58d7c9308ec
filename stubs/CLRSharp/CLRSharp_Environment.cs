// Stand-in for the hot-update interpreter's environment (CLRSharp): the logger, the thread context and the
// type lookup the scripts use. No interpreter is rebuilt: assemblies added with AddSerachAssembly run for real
// through reflection, and LoadModule models a module's classes with Mono.Cecil (fields and default values only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace CLRSharp
{
    public interface ICLRSharp_Logger
    {
        void Log(string str);
        void Log_Warning(string str);
        void Log_Error(string str);
    }

    /// <summary>The per-thread state the interpreter's calls run with.</summary>
    public class ThreadContext
    {
        [ThreadStatic] static ThreadContext active;
        public static ThreadContext activeContext { get { return active; } }
        public CLRSharp_Environment environment { get; private set; }

        /// <summary>
        /// Only records the environment and makes this the calling thread's active context;
        /// CLRSharp's ThreadContext also holds the stack of frames that interpreted code runs on,
        /// which this stub lacks.
        /// </summary>
        public ThreadContext(CLRSharp_Environment env)
        {
            environment = env;
            active = this;
        }
    }

    public class CLRSharp_Environment
    {
        public ICLRSharp_Logger logger { get; private set; }
        readonly List<Assembly> searchAssemblies = new List<Assembly>();
        readonly Dictionary<Type, ICLRType> systemTypes = new Dictionary<Type, ICLRType>();
        readonly Dictionary<string, Type_Common_CLRSharp> sharpTypes = new Dictionary<string, Type_Common_CLRSharp>();
        readonly Dictionary<string, ICLRType> composedTypes = new Dictionary<string, ICLRType>();

        public CLRSharp_Environment(ICLRSharp_Logger logger)
        {
            this.logger = logger;
        }

        /// <summary>Adds an assembly whose types are called for real; the latest added is searched first.</summary>
        public void AddSerachAssembly(Assembly assembly)
        {
            lock (searchAssemblies)
            {
                searchAssemblies.Remove(assembly);
                searchAssemblies.Add(assembly);
            }
            if (logger != null) logger.Log("search assembly added: " + assembly.FullName);
        }

        public ICLRType GetType(Type type)
        {
            if (type == null) return null;
            lock (systemTypes)
            {
                ICLRType t;
                if (!systemTypes.TryGetValue(type, out t))
                    systemTypes[type] = t = new Type_Common_System(this, type, null, null);
                return t;
            }
        }

        /// <summary>By full name ("Ns.Outer+Inner" or "Ns.Outer/Inner"): added assemblies (latest first), then the
        /// modules' interpreted types, then the assemblies loaded in the AppDomain. Null when none has it.</summary>
        public ICLRType GetType(string fullname)
        {
            if (string.IsNullOrEmpty(fullname)) return null;
            string sysName = fullname.Replace('/', '+');
            Assembly[] added;
            lock (searchAssemblies) added = searchAssemblies.ToArray();
            for (int i = added.Length - 1; i >= 0; i--)
            {
                Type t = added[i].GetType(sysName, false);
                if (t != null) return GetType(t);
            }
            Type_Common_CLRSharp sharp;
            lock (sharpTypes)
                if (sharpTypes.TryGetValue(fullname.Replace('+', '/'), out sharp)) return sharp;
            Type found = FindLoadedType(sysName);
            if (found != null) return GetType(found);
            if (logger != null) logger.Log_Warning("type not found: " + fullname);
            return null;
        }

        static Type FindLoadedType(string sysName)
        {
            Type t = Type.GetType(sysName, false);
            if (t != null) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(sysName, false);
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>Reads a module with Mono.Cecil (its symbols too when a provider and a stream are given) and
        /// makes its classes interpreted types.</summary>
        public void LoadModule(Stream dllStream, Stream pdbStream, ISymbolReaderProvider debugInfoLoader)
        {
            var parameters = new ReaderParameters();
            if (debugInfoLoader != null && pdbStream != null)
            {
                parameters.ReadSymbols = true;
                parameters.SymbolReaderProvider = debugInfoLoader;
                parameters.SymbolStream = pdbStream;
            }
            ModuleDefinition module = ModuleDefinition.ReadModule(dllStream, parameters);
            int count = 0;
            lock (sharpTypes)
            {
                foreach (TypeDefinition def in module.GetTypes())
                {
                    if (def.Name == "<Module>" || def.Name.StartsWith("<")) continue;
                    sharpTypes[def.FullName] = new Type_Common_CLRSharp(this, def);
                    count++;
                }
            }
            if (logger != null)
                logger.Log("module loaded: " + module.Name + ", " + count + " types" + (module.HasSymbols ? ", with symbols" : ""));
        }

        /// <summary>The type a Cecil reference names: interpreted classes as they are, interpreted enums as their
        /// underlying type, generic instances and arrays as system types over CLRSharp_Instance with SubTypes.</summary>
        internal ICLRType GetType(TypeReference reference)
        {
            if (reference == null) return null;
            if (reference is GenericParameter) return GetType(typeof(object));
            if (reference is ByReferenceType || reference is RequiredModifierType || reference is OptionalModifierType)
                return GetType(((TypeSpecification)reference).ElementType);
            var array = reference as ArrayType;
            var generic = reference as GenericInstanceType;
            if (array == null && generic == null)
            {
                Type_Common_CLRSharp sharp;
                lock (sharpTypes) sharpTypes.TryGetValue(reference.FullName, out sharp);
                if (sharp == null) return GetType(FindSystemType(reference.FullName));
                if (!sharp.type_CLRSharp.IsEnum) return sharp;
                foreach (FieldDefinition f in sharp.type_CLRSharp.Fields)
                    if (!f.IsStatic) return GetType(f.FieldType);
                return GetType(typeof(int));
            }
            lock (composedTypes)
            {
                ICLRType known;
                if (composedTypes.TryGetValue(reference.FullName, out known)) return known;
            }
            ICLRType result = null;
            if (array != null)
            {
                ICLRType element = GetType(array.ElementType);
                if (element != null)
                {
                    Type sys = array.Rank == 1 ? element.TypeForSystem.MakeArrayType() : element.TypeForSystem.MakeArrayType(array.Rank);
                    result = new Type_Common_System(this, sys, reference.FullName, new[] { element });
                }
            }
            else
            {
                Type open = FindSystemType(generic.ElementType.FullName);
                var args = new ICLRType[generic.GenericArguments.Count];
                var sysArgs = new Type[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = GetType(generic.GenericArguments[i]);
                    if (args[i] == null) return null;
                    sysArgs[i] = args[i].TypeForSystem;
                }
                if (open != null)
                    result = new Type_Common_System(this, open.MakeGenericType(sysArgs), reference.FullName, args);
            }
            if (result != null)
                lock (composedTypes) composedTypes[reference.FullName] = result;
            return result;
        }

        Type FindSystemType(string cecilName)
        {
            string sysName = cecilName.Replace('/', '+');
            Assembly[] added;
            lock (searchAssemblies) added = searchAssemblies.ToArray();
            foreach (Assembly a in added)
            {
                Type t = a.GetType(sysName, false);
                if (t != null) return t;
            }
            return FindLoadedType(sysName);
        }
    }
}
