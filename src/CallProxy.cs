/*
 * Calls a named method on a script type through CLRSharp: each ParamData type is resolved in
 * MonoManager.Ins.env, the resulting signature selects the overload on wantType, and it is invoked
 * on instance in the shared context. wantType must be set first; a VBox result is unboxed before
 * return.
 */
using System.Collections.Generic;
using CLRSharp;

public class CallProxy
{
    public object instance;
    public ICLRType wantType;

    private List<ICLRType> paramTypes;

    private List<object> datas;

    private MethodParamList list;

    private IMethod method;

    private object result;

    public object CallFunc(string funName, params ParamData[] paramDatas)
    {
        paramTypes = new List<ICLRType>();
        datas = new List<object>();
        // Without arguments, this empty signature selects a parameterless overload.
        list = MethodParamList.constEmpty();
        if (paramDatas != null && paramDatas.Length > 0)
        {
            for (int i = 0; i < paramDatas.Length; i++)
            {
                paramTypes.Add(MonoManager.Ins.env.GetType(paramDatas[i].type));
                datas.Add(paramDatas[i].val);
            }

            list = MethodParamList.Make(paramTypes.ToArray());
        }

        method = wantType.GetMethod(funName, list);
        result = method.Invoke(MonoManager.Ins.context, instance, datas.ToArray(), true);

        if (result != null && result.GetType() == typeof (VBox))
        {
            result = ((VBox) result).BoxDefine();

            return result;
        }

        return result;
    }
}
