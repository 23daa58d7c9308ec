// Stand-in for the hot-update interpreter's (CLRSharp) delegate binding: which tool turns a method the interpreter
// holds into a delegate of a given system type. RegBind keeps the latest tool for a type (it may be called twice).
using System;
using System.Collections.Generic;

namespace CLRSharp
{
    public interface IDelegate_BindTool
    {
        Delegate CreateDele(Type deleType, ThreadContext context, object _this, IMethod method);
    }

    public static class Delegate_Binder
    {
        static readonly Dictionary<Type, IDelegate_BindTool> binds = new Dictionary<Type, IDelegate_BindTool>();

        public static void RegBind(Type deleType, IDelegate_BindTool tool)
        {
            lock (binds) binds[deleType] = tool;
        }

        /// <summary>A delegate of deleType that calls method on _this with the delegate's arguments.</summary>
        public static Delegate MakeDelegate(Type deleType, ThreadContext context, object _this, IMethod method)
        {
            IDelegate_BindTool tool;
            lock (binds)
                if (!binds.TryGetValue(deleType, out tool))
                    throw new NotSupportedException("no delegate bind registered for " + deleType.FullName);
            return tool.CreateDele(deleType, context, _this, method);
        }

        internal static Delegate As(Type deleType, Delegate d)
        {
            return Delegate.CreateDelegate(deleType, d.Target, d.Method);
        }
    }

    public class Delegate_BindTool : IDelegate_BindTool
    {
        public Delegate CreateDele(Type deleType, ThreadContext context, object _this, IMethod method)
        {
            Action a = () => method.Invoke(context, _this, new object[0]);
            return Delegate_Binder.As(deleType, a);
        }
    }

    public class Delegate_BindTool<T1> : IDelegate_BindTool
    {
        public Delegate CreateDele(Type deleType, ThreadContext context, object _this, IMethod method)
        {
            Action<T1> a = p1 => method.Invoke(context, _this, new object[] { p1 });
            return Delegate_Binder.As(deleType, a);
        }
    }

    public class Delegate_BindTool<T1, T2> : IDelegate_BindTool
    {
        public Delegate CreateDele(Type deleType, ThreadContext context, object _this, IMethod method)
        {
            Action<T1, T2> a = (p1, p2) => method.Invoke(context, _this, new object[] { p1, p2 });
            return Delegate_Binder.As(deleType, a);
        }
    }
}
