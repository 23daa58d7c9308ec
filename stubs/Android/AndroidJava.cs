// Stand-in for the Unity engine's Android Java bridge. There is no Java side: each construction, CallStatic, Call and GetStatic
// is recorded in AndroidJavaObject.CallLog for the host to read; CallStatic<AndroidJavaObject> and GetStatic<AndroidJavaObject>
// give a new object of that class. The Java side's answers are the host's to send (GameObject.SendMessage).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One recorded call: the Java class, what was called ("new", a method or a static field) and its arguments.</summary>
    public class AndroidJavaCall
    {
        public AndroidJavaObject Target;
        public string ClassName;
        public string Member;
        public object[] Args;
        public override string ToString() { return ClassName + "." + Member + "(" + string.Join(", ", Args) + ")"; }
    }

    public class AndroidJavaObject
    {
        public static readonly List<AndroidJavaCall> CallLog = new List<AndroidJavaCall>();

        public string ClassName { get; private set; }

        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
            Record("new", args);
        }

        protected void Record(string member, object[] args)
        {
            lock (CallLog) CallLog.Add(new AndroidJavaCall { Target = this, ClassName = ClassName, Member = member, Args = args ?? new object[0] });
        }

        static T Result<T>(string className)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className);
            return default(T);
        }

        public void Call(string methodName, params object[] args) { Record(methodName, args); }

        public T Call<T>(string methodName, params object[] args) { Record(methodName, args); return Result<T>(ClassName); }

        public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args) { Record(methodName, args); return Result<T>(ClassName); }

        public T GetStatic<T>(string fieldName) { Record(fieldName, null); return Result<T>(ClassName); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
